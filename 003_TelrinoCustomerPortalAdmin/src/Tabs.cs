namespace Telrino.CustomerPortalAdmin
{
	using Telrino.OnTime.DataLayer;

	/// <summary>
	/// The tabs of MainTabControl. Each value equals the matching
	/// UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs value, because the
	/// selected tab is stored in the user's settings as that int.
	/// </summary>
	public enum Tabs
	{
		CUSTOMERS	= (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Customers,
		DEFECTS		= (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Defects,
		FEATURES	= (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Features,
		GENERAL		= (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.General
	}
}
