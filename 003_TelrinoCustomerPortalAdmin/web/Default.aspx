<%@ Page Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.Default" %>
<div id="defaultDiv" runat="server"></div>
