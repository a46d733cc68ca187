<%@ WebHandler Language="c#" Codebehind="ImageLoaderHandler.ashx.cs" Class="AjaxionTest.ImageLoaderHandler" %>
