<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.HeaderControl" %>
<div class="Header">
	<span class="HeaderTitle">Customer Portal</span> <span class="HeaderSubTitle">Administration</span>
</div>
