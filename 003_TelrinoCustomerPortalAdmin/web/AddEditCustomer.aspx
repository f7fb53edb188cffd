<%@ Page Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.AddEditCustomer" %>
<div class="Content">
	<h2><asp:Literal id="customerHeaderLiteral" runat="server" /></h2>
	<table class="Form">
		<tr><th colspan="3"><asp:Literal id="companyInfoLiteral" runat="server" /></th></tr>
		<tr>
			<td class="Label"><asp:Literal id="companyLiteral" runat="server" /></td>
			<td><asp:TextBox id="companyTextbox" runat="server" CssClass="TextBox" /></td>
			<td><asp:RequiredFieldValidator id="companyRequiredFieldValidator" runat="server" ControlToValidate="companyTextbox" Display="Dynamic" CssClass="Error" /></td>
		</tr>
		<tr>
			<td class="Label"><asp:Literal id="companyUrlLiteral" runat="server" /></td>
			<td><asp:TextBox id="companyUrlTextbox" runat="server" CssClass="TextBox" /></td>
			<td></td>
		</tr>
		<tr><th colspan="3"><asp:Literal id="contactInfoLiteral" runat="server" /></th></tr>
		<tr>
			<td class="Label"><asp:Literal id="firstNameLiteral" runat="server" /></td>
			<td><asp:TextBox id="firstNameTextbox" runat="server" CssClass="TextBox" /></td>
			<td><asp:RequiredFieldValidator id="firstNameRequiredFieldValidator" runat="server" ControlToValidate="firstNameTextbox" Display="Dynamic" CssClass="Error" /></td>
		</tr>
		<tr>
			<td class="Label"><asp:Literal id="lastNameLiteral" runat="server" /></td>
			<td><asp:TextBox id="lastNameTextbox" runat="server" CssClass="TextBox" /></td>
			<td><asp:RequiredFieldValidator id="lastNameRequiredFieldValidator" runat="server" ControlToValidate="lastNameTextbox" Display="Dynamic" CssClass="Error" /></td>
		</tr>
		<tr>
			<td class="Label"><asp:Literal id="emailLiteral" runat="server" /></td>
			<td><asp:TextBox id="emailTextbox" runat="server" CssClass="TextBox" /></td>
			<td><asp:RequiredFieldValidator id="emailRequiredFieldValidator" runat="server" ControlToValidate="emailTextbox" Display="Dynamic" CssClass="Error" /></td>
		</tr>
		<tr>
			<td class="Label"><asp:Literal id="phoneLiteral" runat="server" /></td>
			<td><asp:TextBox id="phoneTextbox" runat="server" CssClass="TextBox" /></td>
			<td></td>
		</tr>
		<tr>
			<td class="Label"><asp:Literal id="passwordLiteral" runat="server" /></td>
			<td><asp:TextBox id="passwordTextbox" runat="server" TextMode="Password" CssClass="TextBox" /></td>
			<td><asp:RequiredFieldValidator id="passwordRequiredFieldValidator" runat="server" ControlToValidate="passwordTextbox" Display="Dynamic" CssClass="Error" Enabled="false" /></td>
		</tr>
		<tr>
			<td class="Label"><asp:Literal id="confirmLiteral" runat="server" /></td>
			<td><asp:TextBox id="confirmTextbox" runat="server" TextMode="Password" CssClass="TextBox" /></td>
			<td>
				<asp:RequiredFieldValidator id="confirmRequiredFieldValidator" runat="server" ControlToValidate="confirmTextbox" Display="Dynamic" CssClass="Error" Enabled="false" />
				<asp:CompareValidator id="passwordCompareValidator" runat="server" ControlToValidate="confirmTextbox" ControlToCompare="passwordTextbox" Display="Dynamic" CssClass="Error" />
			</td>
		</tr>
		<tr>
			<td></td>
			<td colspan="2">
				<asp:Button id="updateButton" runat="server" CssClass="Button" />
				<asp:Button id="backButton" runat="server" CssClass="Button" CausesValidation="false" />
			</td>
		</tr>
	</table>
</div>
