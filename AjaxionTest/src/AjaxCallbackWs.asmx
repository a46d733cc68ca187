<%@ WebService Language="c#" Codebehind="AjaxCallbackWs.asmx.cs" Class="AjaxionTest.AjaxCallbackWs" %>
