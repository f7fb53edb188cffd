<%@ Page Language="C#" AutoEventWireup="false" Inherits="Telrino.CustomerPortalAdmin.BasePage" %>
<%@ Import Namespace="Telrino.CustomerPortalAdmin" %>
<%@ Import Namespace="Telrino.OnTime.DataLayer" %>
<script runat="server">
	// Test-only host page, copied into the test site by scripts/test.sh and never part of the site:
	// it loads the site's own tab controls as Default.aspx does, without BasePage's licence check
	// (BasePage.Page_Load is not called), so the tests begin behind that check.
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		StyleSheetsArray.Add("/CSS/MainStyleSheet.css");
		BindStyleSheets();
		if (currentUser == null)
			return;
		string selected = Request.QueryString["SelectedTab"];
		if (selected != null)
			currentUser.Settings.CustomerPortalAdminSettings.SelectedTab = (int)Enum.Parse(typeof(Tabs), selected, true);
		int tab = currentUser.Settings.CustomerPortalAdminSettings.SelectedTab;

		CustomerPortalSettings settings = new CustomerPortalSettingsHandler().GetCustomerPortalSettings();
		MainTabControl tabControl = (MainTabControl)LoadControl("/Controls/MainTabControl.ascx");
		tabControl.SelectedTab = tab;
		hostDiv.Controls.Add(tabControl);

		if (tab == (int)Tabs.CUSTOMERS && currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditCustomer))
		{
			CustomersControl customers = (CustomersControl)LoadControl("/Controls/CustomersControl.ascx");
			customers.Settings = settings;
			hostDiv.Controls.Add(customers);
		}
		else if (tab == (int)Tabs.DEFECTS && currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditProject))
		{
			DefectsSettingsControl defects = (DefectsSettingsControl)LoadControl("/Controls/DefectsSettingsControl.ascx");
			defects.Settings = settings;
			hostDiv.Controls.Add(defects);
		}
		else if (tab == (int)Tabs.FEATURES && currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditProject))
		{
			FeaturesSettingsControl features = (FeaturesSettingsControl)LoadControl("/Controls/FeaturesSettingsControl.ascx");
			features.Settings = settings;
			hostDiv.Controls.Add(features);
		}
		else if (tab == (int)Tabs.GENERAL && currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditProject))
		{
			GeneralSettingsControl general = (GeneralSettingsControl)LoadControl("/Controls/GeneralSettingsControl.ascx");
			general.Settings = settings;
			hostDiv.Controls.Add(general);
		}
	}
</script>
<div id="hostDiv" runat="server"></div>
