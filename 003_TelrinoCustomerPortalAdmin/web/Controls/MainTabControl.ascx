<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.MainTabControl" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="Telrino.CustomerPortalAdmin" %>
<div class="TabStrip">
	<ComponentArt:Menu id="tabMenu" runat="server" CssClass="TopGroup" DefaultItemLookCssClass="TopItem" SelectedItemLookCssClass="TopItemSelected" HoverItemLookCssClass="TopItemHover" DisabledItemLookCssClass="TopItemDisabled" />
	<ComponentArt:Menu id="tabSubMenu" runat="server" AutoPostBackOnSelect="true" CssClass="SubGroup" DefaultItemLookCssClass="SubItem" HoverItemLookCssClass="SubItemHover" DisabledItemLookCssClass="SubItemDisabled" SubGroupCssClass="SubSubGroup" />
</div>
