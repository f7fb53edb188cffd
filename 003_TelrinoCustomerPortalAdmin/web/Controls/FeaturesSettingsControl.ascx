<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.FeaturesSettingsControl" %>
<%@ Register TagPrefix="Telrino" Namespace="Telrino.WebControls" Assembly="Telrino.CustomerPortalAdmin" %>
<div class="TabContent">
	<fieldset>
		<legend><asp:Literal id="viewFeaturesLiteral" runat="server" /></legend>
		<div><asp:CheckBox id="allowViewFeaturesCheckBox" runat="server" /> <asp:Literal id="allowViewFeaturesLiteral" runat="server" /></div>
		<div><asp:CheckBox id="requireViewFeaturesAuthenticationCheckBox" runat="server" /> <asp:Literal id="requireViewFeaturesAuthenticationLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowViewFeatureAttachmentsCheckBox" runat="server" /> <asp:Literal id="allowViewFeatureAttachmentsLiteral" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectViewFeaturesFilterLiteral" runat="server" /></div>
		<div><asp:DropDownList id="featureFiltersDropDownList" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectViewFeatureFieldsLiteral" runat="server" /></div>
		<asp:CheckBoxList id="viewFeatureFieldsCheckBoxList" runat="server" RepeatColumns="3" CssClass="FieldList" />
		<asp:CustomValidator id="viewFeatureFieldsValidator" runat="server" Display="Dynamic" CssClass="Error" />
	</fieldset>
	<fieldset>
		<legend><asp:Literal id="addFeaturesLiteral" runat="server" /></legend>
		<div><asp:CheckBox id="allowAddFeaturesCheckBox" runat="server" /> <asp:Literal id="allowAddFeaturesLiteral" runat="server" /></div>
		<div><asp:CheckBox id="requireAddFeaturesAuthenticationCheckBox" runat="server" /> <asp:Literal id="requireAddFeaturesAuthenticationLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowAddOwnFeatureAttachmentsCheckBox" runat="server" /> <asp:Literal id="allowAddOwnFeatureAttachmentsLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowAddPublicFeatureAttachmentsCheckBox" runat="server" /> <asp:Literal id="allowAddPublicFeatureAttachmentsLiteral" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectAddFeaturesProjectLiteral" runat="server" /></div>
		<div><Telrino:HierarchyDropDown id="featuresParentProjectDropDown" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectAddFeatureFieldsLiteral" runat="server" /></div>
		<div id="fieldSelectionDiv" runat="server"></div>
		<asp:CustomValidator id="addFeatureFieldsValidator" runat="server" Display="Dynamic" CssClass="Error" />
	</fieldset>
	<fieldset>
		<legend><asp:Literal id="editFeaturesLiteral" runat="server" /></legend>
		<div><asp:CheckBox id="allowEditOwnFeaturesCheckbox" runat="server" /> <asp:Literal id="allowEditOwnFeaturesLiteral" runat="server" /></div>
		<div><asp:CheckBox id="allowEditPublicFeaturesCheckbox" runat="server" /> <asp:Literal id="allowEditPublicFeaturesCheckboxLiteral" runat="server" /></div>
		<div><asp:CheckBox id="requireAuthForEditFeaturesCheckbox" runat="server" /> <asp:Literal id="requireAuthForEditFeaturesLiteral" runat="server" /></div>
		<div class="Label"><asp:Literal id="selectEditFeatureFieldsLiteral" runat="server" /></div>
		<asp:CheckBoxList id="editFeatureFieldsCheckBoxList" runat="server" RepeatColumns="3" CssClass="FieldList" />
		<asp:CustomValidator id="editFeatureFieldsValidator" runat="server" Display="Dynamic" CssClass="Error" />
	</fieldset>
	<asp:Button id="saveButton" runat="server" CssClass="Button" />
</div>
