<%@ Page Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.ErrorPage" %>
<div class="Content">
	<h2><asp:Literal id="errorHeaderLiteral" runat="server" /></h2>
	<p class="Error"><asp:Literal id="errorMessageLiteral" runat="server" Mode="Encode" /></p>
</div>
