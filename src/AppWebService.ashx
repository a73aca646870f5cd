<%@ WebHandler Language="C#" Class="AppWebService.AppWebService" %>
