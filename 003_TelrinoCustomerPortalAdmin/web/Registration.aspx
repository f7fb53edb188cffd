<%@ Page Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.Registration" %>
<div class="Content">
	<h2><asp:Literal id="registrationHeaderLiteral" runat="server" /></h2>
	<p><asp:Literal id="registrationMessageLiteral" runat="server" /></p>
</div>
