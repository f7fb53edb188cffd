<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.FooterControl" %>
<div class="Footer">
	<asp:Literal id="footerLiteral" runat="server" />
</div>
