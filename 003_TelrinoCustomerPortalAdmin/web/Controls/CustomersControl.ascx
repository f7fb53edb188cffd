<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.CustomersControl" %>
<div class="TabContent">
	<asp:Repeater id="customersRepeater" runat="server">
		<HeaderTemplate>
			<table class="Grid">
				<tr>
					<th><asp:Literal id="companyHeaderLiteral" runat="server" /></th>
					<th><asp:Literal id="nameHeaderLiteral" runat="server" /></th>
					<th><asp:Literal id="emailHeaderLiteral" runat="server" /></th>
					<th><asp:Literal id="phoneHeaderLiteral" runat="server" /></th>
					<th><asp:Literal id="statusHeaderLiteral" runat="server" /></th>
					<th></th>
				</tr>
		</HeaderTemplate>
		<ItemTemplate>
				<tr>
					<td><asp:Literal id="companyLiteral" runat="server" /></td>
					<td><asp:HyperLink id="nameHyperLink" runat="server" /></td>
					<td><asp:Literal id="emailLiteral" runat="server" /></td>
					<td><asp:Literal id="phoneLiteral" runat="server" /></td>
					<td><asp:Literal id="statusLiteral" runat="server" /></td>
					<td>
						<asp:Button id="approveButton" runat="server" CommandName="Approve" CssClass="Button" CausesValidation="false" />
						<asp:Button id="rejectButton" runat="server" CommandName="Reject" CssClass="Button" CausesValidation="false" />
					</td>
				</tr>
		</ItemTemplate>
		<FooterTemplate>
			</table>
		</FooterTemplate>
	</asp:Repeater>
	<asp:Literal id="noCustomersLiteral" runat="server" />
</div>
