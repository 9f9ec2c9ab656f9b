<%-- Stand-in for the CRM 4.0 discovery web service (2007 endpoint, AD) --%>
<%@ WebService Language="C#" Class="CrmServer.CrmDiscoveryService" %>
