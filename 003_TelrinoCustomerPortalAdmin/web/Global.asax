<%@ Application Language="C#" Inherits="Telrino.CustomerPortalAdmin.Global" %>
