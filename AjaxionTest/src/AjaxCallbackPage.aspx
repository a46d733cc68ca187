<%@ Page language="c#" Codebehind="AjaxCallbackPage.aspx.cs" AutoEventWireup="false" Inherits="AjaxionTest.AjaxCallbackPage" %>
