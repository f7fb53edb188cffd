<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.FieldSelectionControl" %>
<%@ Register TagPrefix="Telrino" Namespace="Telrino.WebControls" Assembly="Telrino.CustomerPortalAdmin" %>
<asp:Repeater id="fieldSelectionRepeater" runat="server">
	<HeaderTemplate>
		<table class="Grid">
			<tr>
				<th colspan="2"><asp:Literal id="fieldLiteral" runat="server" /></th>
				<th><asp:Literal id="defaultValueLiteral" runat="server" /></th>
			</tr>
	</HeaderTemplate>
	<ItemTemplate>
			<tr>
				<td><asp:CheckBox id="viewableFieldCheckBox" runat="server" /></td>
				<td><asp:Literal id="viewableFieldLiteral" runat="server" /></td>
				<td>
					<asp:TextBox id="defaultTextBox" runat="server" />
					<Telrino:HierarchyDropDown id="defaultHierarchyDropDown" runat="server" />
					<asp:CheckBox id="defaultCheckBox" runat="server" />
				</td>
			</tr>
	</ItemTemplate>
	<FooterTemplate>
		</table>
	</FooterTemplate>
</asp:Repeater>
