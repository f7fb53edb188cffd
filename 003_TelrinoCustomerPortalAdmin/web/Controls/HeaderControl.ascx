<%@ Control Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.HeaderControl" %>
<div class="Header">
	<span class="HeaderTitle">OnTime</span> <span class="HeaderSubTitle">Customer Portal Administration</span>
</div>
