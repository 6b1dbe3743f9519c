<%@ Application Codebehind="Global.asax.cs" Inherits="CloudJourneyApi.WebApiApplication" Language="C#" %>
