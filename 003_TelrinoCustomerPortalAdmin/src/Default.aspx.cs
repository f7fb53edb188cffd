/*
 * Shows the admin main page: a tab strip plus the single settings or customer panel for the tab
 * the signed-in user has selected. Page_Load handles a logout request first, then turns a
 * SelectedTab query value into the user's stored tab choice, and then LoadControls adds the tab
 * strip and the chosen panel to defaultDiv. All panels share one settings object that is loaded
 * lazily. A panel appears only when the user holds the matching permission, and nothing is loaded
 * for anonymous users.
 */
using System;
using System.Web;
using System.Web.Security;
using Telrino.OnTime.DataLayer;
using Telrino.Common.Utilities;

namespace Telrino.CustomerPortalAdmin
{
	public class Default : Telrino.CustomerPortalAdmin.BasePage
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl defaultDiv;
		protected Telrino.CustomerPortalAdmin.MainTabControl tab;
		protected Telrino.CustomerPortalAdmin.CustomersControl customers;
		protected Telrino.CustomerPortalAdmin.DefectsSettingsControl defects;
		protected Telrino.CustomerPortalAdmin.FeaturesSettingsControl features;
		protected Telrino.CustomerPortalAdmin.GeneralSettingsControl general;

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
            base.Page_Load (sender, e);

			StyleSheetsArray.Add(Utils.GetAppPath() + "/CSS/MainStyleSheet.css");
			BindStyleSheets();

			// Logging out clears currentUser, so the check below skips loading any tabs or panels
			// for this request.
			if(Request.QueryString["action"] == "logout")
			{
				// log out
				FormsAuthentication.SignOut();
				currentUser = null;
				Session["currentUser"] = null;
			}

			if(currentUser != null)
			{
				// Only the four tab names are recognised. Any other value, such as the
				// SelectedTab=0 that other pages redirect with, leaves the stored tab unchanged.
				if(Request.QueryString["SelectedTab"] == "Defects")
				{
					// The choice is written into the user's settings, which the base page saves on
					// unload, so it carries over to later visits.
					currentUser.Settings.CustomerPortalAdminSettings.SelectedTab = (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Defects;
				}
				else if(Request.QueryString["SelectedTab"] == "Features")
				{
					currentUser.Settings.CustomerPortalAdminSettings.SelectedTab = (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Features;
				}
				else if(Request.QueryString["SelectedTab"] == "General")
				{
					currentUser.Settings.CustomerPortalAdminSettings.SelectedTab = (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.General;
				}
				else if(Request.QueryString["SelectedTab"] == "Customers")
				{
					currentUser.Settings.CustomerPortalAdminSettings.SelectedTab = (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Customers;
				}

				LoadControls();
			}
		}

		/// <summary>
		/// Cached for the current request only, so every panel added in that request gets the same
		/// instance.
		/// </summary>
		private CustomerPortalSettings _settings = null;

		/// <summary>
		/// Fetches the settings at most once per request, however many times it is called.
		/// </summary>
		private void GetSettings()
		{
			if(_settings == null)
			{
				CustomerPortalSettingsHandler settingsManager = new CustomerPortalSettingsHandler();
				_settings = settingsManager.GetCustomerPortalSettings();
			}
		}
		private void LoadControls()
		{
			GetSettings();
			// The tab strip is loaded on every request, whichever tab is selected.
			tab = (MainTabControl)LoadControl(Utils.GetAppPath() + "/Controls/MainTabControl.ascx");
			tab.SelectedTab = currentUser.Settings.CustomerPortalAdminSettings.SelectedTab;
			defaultDiv.Controls.Add(tab);

			// The Customers panel needs EditCustomer and the other three need EditProject. Without
			// the right permission, or for an unknown tab value, only the tab strip is shown.
			switch(currentUser.Settings.CustomerPortalAdminSettings.SelectedTab)
			{
				case (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Customers:
					if(currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditCustomer))
					{
						customers = (CustomersControl)LoadControl(Utils.GetAppPath() + "/Controls/CustomersControl.ascx");
						customers.Settings = _settings;
						defaultDiv.Controls.Add(customers);
					}
					break;
				case (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Defects:
					if(currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditProject))
					{
						defects = (DefectsSettingsControl)LoadControl(Utils.GetAppPath() + "/Controls/DefectsSettingsControl.ascx");
						defects.Settings = _settings;
						defaultDiv.Controls.Add(defects);
					}
					break;
				case (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.Features:
					if(currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditProject))
					{
						features = (FeaturesSettingsControl)LoadControl(Utils.GetAppPath() + "/Controls/FeaturesSettingsControl.ascx");
						features.Settings = _settings;
						defaultDiv.Controls.Add(features);
					}
					break;
				case (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.General:
					if(currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditProject))
					{
						general = (GeneralSettingsControl)LoadControl(Utils.GetAppPath() + "/Controls/GeneralSettingsControl.ascx");
						general.Settings = _settings;
						defaultDiv.Controls.Add(general);
					}
					break;
				default:
					break;
			}
		}
	}
}
