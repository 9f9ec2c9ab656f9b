<%-- Stand-in for the CRM 4.0 discovery web service at the lower-case path the installer asks for --%>
<%@ WebService Language="C#" Class="CrmServer.CrmDiscoveryService" %>
