<%-- Stand-in for the CRM 4.0 MetadataService web service (2007 endpoint) --%>
<%@ WebService Language="C#" Class="CrmServer.MetadataService" %>
