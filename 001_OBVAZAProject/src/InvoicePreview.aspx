<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="InvoicePreview.aspx.cs" Inherits="OBVAZA.Project.InvoicePreview" %>
