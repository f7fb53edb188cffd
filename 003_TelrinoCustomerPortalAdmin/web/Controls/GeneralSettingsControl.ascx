<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.GeneralSettingsControl" %>
<div class="TabContent">
	<fieldset>
		<legend><asp:Literal id="registrationLiteral" runat="server" /></legend>
		<div><asp:CheckBox id="allowSelfRegistrationCheckBox" runat="server" /> <asp:Literal id="allowSelfRegistrationLiteral" runat="server" /></div>
		<div><asp:CheckBox id="requireApprovalCheckBox" runat="server" /> <asp:Literal id="requireApprovalLiteral" runat="server" /></div>
		<div><asp:CheckBox id="sendApprovalEmailCheckBox" runat="server" /> <asp:Literal id="sendApprovalEmailLiteral" runat="server" /></div>
		<div class="Label"><asp:Literal id="fromAddressLiteral" runat="server" /></div>
		<div><asp:TextBox id="fromAddressTextBox" runat="server" CssClass="WideTextBox" /></div>
		<div class="Label"><asp:Literal id="baseUrlLiteral" runat="server" /></div>
		<div><asp:TextBox id="baseUrlTextBox" runat="server" CssClass="WideTextBox" /></div>
		<div class="Label"><asp:Literal id="registrationApprovalEmailSubjectLiteral" runat="server" /></div>
		<div><asp:TextBox id="registrationApprovalEmailSubjectTextBox" runat="server" CssClass="WideTextBox" /></div>
		<div class="Label"><asp:Literal id="registrationApprovalEmailLiteral" runat="server" /></div>
		<div><asp:TextBox id="registrationApprovalEmailTextBox" runat="server" TextMode="MultiLine" Rows="6" CssClass="WideTextBox" /></div>
	</fieldset>
	<fieldset>
		<legend><asp:Literal id="forgottenPasswordLiteral" runat="server" /></legend>
		<div class="Label"><asp:Literal id="forgotPasswordSubjectLiteral" runat="server" /></div>
		<div><asp:TextBox id="forgotPasswordSubjectTextBox" runat="server" CssClass="WideTextBox" /></div>
		<div class="Label"><asp:Literal id="forgotPasswordEmailLiteral" runat="server" /></div>
		<div><asp:TextBox id="forgotPasswordEmailTextBox" runat="server" TextMode="MultiLine" Rows="6" CssClass="WideTextBox" /></div>
	</fieldset>
	<fieldset>
		<legend><asp:Literal id="notificationHeaderLiteral" runat="server" /></legend>
		<div class="Label"><asp:Literal id="notificationEmailSubjectLiteral" runat="server" /></div>
		<div><asp:TextBox id="notificationEmailSubjectTextBox" runat="server" CssClass="WideTextBox" /></div>
		<div class="Label"><asp:Literal id="notificationEmailMessageLiteral" runat="server" /></div>
		<div><asp:TextBox id="notificationEmailMessageTextBox" runat="server" TextMode="MultiLine" Rows="6" CssClass="WideTextBox" /></div>
	</fieldset>
	<asp:Button id="saveButton" runat="server" CssClass="Button" />
</div>
