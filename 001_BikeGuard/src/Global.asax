<%@ Application Codebehind="Global.asax.cs" Inherits="BikeGuard.MvcApplication" Language="C#" %>
