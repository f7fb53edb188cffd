<%@ Page Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.Login" %>
<div class="LoginBox">
	<h2><asp:Literal id="loginLiteral" runat="server" /></h2>
	<div id="loginFormDiv" runat="server">
		<table>
			<tr>
				<td class="Label"><asp:Literal id="loginIdLiteral" runat="server" /></td>
				<td><asp:TextBox id="loginIdTextbox" runat="server" CssClass="TextBox" /></td>
			</tr>
			<tr>
				<td class="Label"><asp:Literal id="passwordLiteral" runat="server" /></td>
				<td><asp:TextBox id="passwordTextbox" runat="server" TextMode="Password" CssClass="TextBox" /></td>
			</tr>
			<tr>
				<td></td>
				<td><asp:Button id="loginButton" runat="server" CssClass="Button" /></td>
			</tr>
		</table>
	</div>
	<asp:Label id="invalidLoginLabel" runat="server" CssClass="Error" />
	<p><asp:LinkButton id="learnAuthLinkButton" runat="server" CausesValidation="false" /></p>
	<div id="learnAuthDiv" runat="server" visible="false" class="Information">
		<asp:Literal id="authInformationLiteral" runat="server" />
	</div>
</div>
