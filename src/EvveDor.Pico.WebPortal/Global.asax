<%@ Application Codebehind="Global.asax.cs" Inherits="EvveDor.Pico.WebPortal.MvcApplication" Language="C#" %>
