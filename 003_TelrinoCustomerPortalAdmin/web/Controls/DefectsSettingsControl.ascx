<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.DefectsSettingsControl" %>
<%@ Register TagPrefix="Telrino" Namespace="Telrino.WebControls" Assembly="Telrino.CustomerPortalAdmin" %>
<div class="TabContent">
	<fieldset>
		<legend><asp:Literal id="viewDefectsLiteral" runat="server" /></legend>
		<div><asp:CheckBox id="allowViewDefectsCheckBox" runat="server" /> <asp:Literal id="allowViewDefectsLiteral" runat="server" /></div>
		<div><asp:CheckBox id="requireViewDefectsAuthenticationCheckBox" runat="server" /> <asp:Literal id="requireViewDefectsAuthenticationLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowViewDefectAttachmentsCheckBox" runat="server" /> <asp:Literal id="allowViewDefectAttachmentsLiteral" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectViewDefectsFilterLiteral" runat="server" /></div>
		<div><asp:DropDownList id="defectFiltersDropDownList" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectViewDefectFieldsLiteral" runat="server" /></div>
		<asp:CheckBoxList id="viewDefectFieldsCheckBoxList" runat="server" RepeatColumns="3" CssClass="FieldList" />
		<asp:CustomValidator id="viewDefectFieldsValidator" runat="server" Display="Dynamic" CssClass="Error" />
	</fieldset>
	<fieldset>
		<legend><asp:Literal id="addDefectsLiteral" runat="server" /></legend>
		<div><asp:CheckBox id="allowAddDefectsCheckBox" runat="server" /> <asp:Literal id="allowAddDefectsLiteral" runat="server" /></div>
		<div><asp:CheckBox id="requireAddDefectsAuthenticationCheckBox" runat="server" /> <asp:Literal id="requireAddDefectsAuthenticationLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowAddOwnDefectAttachmentsCheckBox" runat="server" /> <asp:Literal id="allowAddOwnDefectAttachmentsLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowAddPublicDefectAttachmentsCheckBox" runat="server" /> <asp:Literal id="allowAddPublicDefectAttachmentsLiteral" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectAddDefectsProjectLiteral" runat="server" /></div>
		<div><Telrino:HierarchyDropDown id="defectsParentProjectDropDown" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectAddDefectFieldsLiteral" runat="server" /></div>
		<div id="fieldSelectionDiv" runat="server"></div>
		<asp:CustomValidator id="addDefectFieldsValidator" runat="server" Display="Dynamic" CssClass="Error" />
	</fieldset>
	<fieldset>
		<legend><asp:Literal id="editDefectsLiteral" runat="server" /></legend>
		<div><asp:CheckBox id="allowEditOwnDefectsCheckbox" runat="server" /> <asp:Literal id="allowEditOwnDefectsLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowEditPublicDefectsCheckbox" runat="server" /> <asp:Literal id="allowEditPublicDefectsCheckboxLiteral" runat="server" /></div>
		<div><asp:CheckBox id="requireAuthForEditDefectsCheckbox" runat="server" /> <asp:Literal id="requireAuthForEditDefectsLiteral" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectEditDefectFieldsLiteral" runat="server" /></div>
		<asp:CheckBoxList id="editDefectFieldsCheckBoxList" runat="server" RepeatColumns="3" CssClass="FieldList" />
		<asp:CustomValidator id="editDefectFieldsValidator" runat="server" Display="Dynamic" CssClass="Error" />
	</fieldset>
	<asp:Button id="saveButton" runat="server" CssClass="Button" />
</div>
