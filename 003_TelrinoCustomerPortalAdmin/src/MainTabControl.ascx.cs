/*
 * Builds the two-row tab navigation of the customer portal admin pages with ComponentArt menus.
 * The host sets SelectedTab, and Page_Load registers the tab style sheet, points both menus at the
 * image folder and rebuilds both rows on every request. The top row links to the Customers,
 * Defects, Features and General pages, enables each by the current user's feature permissions and
 * marks the selected one. The second row holds a New Customer link and a status filter only on the
 * Customers tab, then a filler and a logout link. Choosing a filter entry updates the user's
 * filter settings and requests the page again.
 */
namespace Telrino.CustomerPortalAdmin {
    #region Namespace Dependencies
    using System;
    using System.Data;
    using ComponentArt.Web.UI;
    using Telrino.Common.Utilities;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Telrino.OnTime.DataLayer;
    using MenuItem = ComponentArt.Web.UI.MenuItem;
    #endregion

    public class MainTabControl : BaseControl {
        protected ComponentArt.Web.UI.Menu tabSubMenu;
        protected ComponentArt.Web.UI.Menu tabMenu;

        #region Public Properties
        /// <summary>
        /// Compared against (int)Tabs values. It must be set before Load, because Page_Load builds
        /// both menu rows from it.
        /// </summary>
        public int SelectedTab {
            get {
                return _selectedTab;
            }
            set {
                _selectedTab = value;
            }
        }
        #endregion

        #region Helpers
        #region BuildEntireMenu
        /// <summary>
        /// Tabs are built first, then the sub-menu; both read _selectedTab.
        /// </summary>
        public void BuildEntireMenu() {
            BuildTabs();
            BuildSubMenu();
        }
        #endregion

        #region BuildTabs
        private void BuildTabs() {
            // Clearing first keeps a second build in the same request from duplicating the items.
            tabMenu.Items.Clear();

            MenuItem mi;
            // A single disabled 5-pixel item is added after each of the first three tabs as a
            // separator. The General tab gets none because the full-width filler follows it.
            MenuItem breakMenuItem = new MenuItem();
            // use break as overridden placeholder tab
            breakMenuItem.DisabledLook.CssClass = "Level1TabBreak";
            breakMenuItem.DisabledLook.HoverCssClass = "Level1TabBreak";
            breakMenuItem.Width = Unit.Pixel( 5 );
            breakMenuItem.Text = "&nbsp;";
            breakMenuItem.Enabled = false;

            mi = new MenuItem();
            mi.Text = rm.GetString("customersTabName");
            mi.TextWrap = false;
            mi.Look.LeftIconUrl = "users1_24.gif";
            mi.Look.LeftIconWidth = Unit.Pixel( 24 );
            mi.SelectedLook.LeftIconUrl = "users1_24.gif";
            mi.SelectedLook.LeftIconWidth = Unit.Pixel( 24 );
            mi.NavigateUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/Default.aspx?SelectedTab=Customers";
            // Customers requires Customer_Portal_Administration, while the Defects, Features and
            // General tabs require Administration.
            mi.Enabled = currentUser.Permissions.HasFeatureAccess( SecuredFeatures.Customer_Portal_Administration );

            // DisabledLook gets the same icon only when the tab is disabled, so a greyed tab still
            // shows its icon.
            if (! mi.Enabled ) {
                mi.DisabledLook.LeftIconUrl = "users1_24.gif";
                mi.DisabledLook.LeftIconWidth = Unit.Pixel( 24 );
            }

            // A tab becomes SelectedItem only if it matches _selectedTab and is enabled. If the
            // user lacks access to the requested tab, no tab is marked as selected.
            if (_selectedTab == (int)Tabs.CUSTOMERS && mi.Enabled)
                tabMenu.SelectedItem = mi;

            tabMenu.Items.Add( mi );
            tabMenu.Items.Add( breakMenuItem );

            mi = new MenuItem();
            mi.Text = rm.GetString("defectsSettingsTabName");
            mi.TextWrap = false;
            mi.Look.LeftIconUrl = "bug_yellow24.gif";
            mi.Look.LeftIconWidth = Unit.Pixel( 24 );
            mi.SelectedLook.LeftIconUrl = "bug_yellow24.gif";
            mi.SelectedLook.LeftIconWidth = Unit.Pixel( 24 );
            mi.NavigateUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/Default.aspx?SelectedTab=Defects";
            mi.Enabled = currentUser.Permissions.HasFeatureAccess( SecuredFeatures.Administration );

            if (! mi.Enabled ) {
                mi.DisabledLook.LeftIconUrl = "bug_yellow24.gif";
                mi.DisabledLook.LeftIconWidth = Unit.Pixel( 24 );
            }

            if (_selectedTab == (int)Tabs.DEFECTS && mi.Enabled)
                tabMenu.SelectedItem = mi;

            tabMenu.Items.Add( mi );
            tabMenu.Items.Add( breakMenuItem );

            mi = new MenuItem();
            mi.Text = rm.GetString("featuresSettingsTabName");
            mi.TextWrap = false;
            mi.Look.LeftIconUrl = "document24.gif";
            mi.Look.LeftIconWidth = Unit.Pixel( 24 );
            mi.SelectedLook.LeftIconUrl = "document24.gif";
            mi.SelectedLook.LeftIconWidth = Unit.Pixel( 24 );
            mi.NavigateUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/Default.aspx?SelectedTab=Features";
            mi.Enabled = currentUser.Permissions.HasFeatureAccess( SecuredFeatures.Administration );

            if (! mi.Enabled ) {
                mi.DisabledLook.LeftIconUrl = "document24.gif";
                mi.DisabledLook.LeftIconWidth = Unit.Pixel( 24 );
            }

            if (_selectedTab == (int)Tabs.FEATURES && mi.Enabled)
                tabMenu.SelectedItem = mi;

            tabMenu.Items.Add( mi );
            tabMenu.Items.Add( breakMenuItem );

            mi = new MenuItem();
            mi.Text = rm.GetString("generalSettingsTabName");
            mi.TextWrap = false;
            mi.Look.LeftIconUrl = "wrench_24.gif";
            mi.Look.LeftIconWidth = Unit.Pixel( 24 );
            mi.SelectedLook.LeftIconUrl = "wrench_24.gif";
            mi.SelectedLook.LeftIconWidth = Unit.Pixel( 24 );
            mi.NavigateUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/Default.aspx?SelectedTab=General";
            mi.Enabled = currentUser.Permissions.HasFeatureAccess( SecuredFeatures.Administration );

            if (! mi.Enabled ) {
                mi.DisabledLook.LeftIconUrl = "wrench_24.gif";
                mi.DisabledLook.LeftIconWidth = Unit.Pixel( 24 );
            }

            if (_selectedTab == (int)Tabs.GENERAL && mi.Enabled)
                tabMenu.SelectedItem = mi;

            tabMenu.Items.Add( mi );

            // A disabled filler at 100% width takes up the rest of the row to the right of the
            // tabs.
            mi = new MenuItem();
            mi.DisabledLook.CssClass = "Level1TabBreak";
            mi.DisabledLook.HoverCssClass = "Level1TabBreak";
            mi.Width = Unit.Percentage(100);
            mi.Enabled = false;
            tabMenu.Items.Add( mi );
        }
        #endregion

        #region BuildSubMenu
        /// <summary>
        /// Only the Customers tab adds action items. For any other _selectedTab value the row holds
        /// just the filler and, when a user is present, the logout link.
        /// </summary>
        private void BuildSubMenu() {
            tabSubMenu.Items.Clear();

            MenuItem mi, mis;

            // used as a spacing placeholder to move links away from left corner
            MenuItem spaceMenuItem = new MenuItem();
            spaceMenuItem.Width = Unit.Pixel( 5 );
            spaceMenuItem.Text = "&nbsp;";
            spaceMenuItem.DisabledLook.CssClass = "Placeholder";
            spaceMenuItem.DisabledLook.HoverCssClass = "Placeholder";
            spaceMenuItem.Enabled = false;

            switch( _selectedTab ) {
                case (int)Tabs.CUSTOMERS:
                    //
                    // new
                    //
                    mi = new MenuItem();
                    mi.Text = rm.GetString("newCustomer");
                    mi.TextWrap = false;
                    mi.Look.LeftIconUrl = "user1_add.gif";
                    mi.Look.LeftIconWidth = Unit.Pixel( 16 );
                    mi.AutoPostBackOnSelect = false;
                    mi.NavigateUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/AddEditCustomer.aspx";
                    //
                    // CALCULATE HOW MANY LICENSES THE CUSTOMER HAS LEFT
                    //
                    ActivationKey activation = ActivationKey.Deserialize();

                    // New Customer is enabled only when the user has
                    // Customer_Portal_Administration, ActivationKey.Deserialize returns a key, and
                    // that key reports more than zero remaining customer portal licenses. With a
                    // null key the link stays disabled.
                    mi.Enabled = currentUser.Permissions.HasFeatureAccess(SecuredFeatures.Customer_Portal_Administration) && activation != null &&
				      (activation==null || activation.GetRemainingCustomerPortalLicenses() > 0);
                    if (! mi.Enabled ) {
                        mi.DisabledLook.LeftIconUrl = "user1_add.gif";
                        mi.DisabledLook.LeftIconWidth = Unit.Pixel( 16 );
                    }
                    tabSubMenu.Items.Add( mi );
                    tabSubMenu.Items.Add( spaceMenuItem );

                    //
                    // filter
                    //
                    mi = new MenuItem();
                    // Each child's ID encodes its choice as filterStatus_All or filterStatus_
                    // followed by the status's integer value. SetFilterStatusCheck and
                    // tabSubMenu_ItemSelected both split these IDs on '_'.
                    mi.Text = rm.GetString("filterStatus");
                    mi.TextWrap = false;
                    mi.AutoPostBackOnSelect = false;
                    mi.Look.LeftIconUrl = "funnel.gif";
                    mi.Look.LeftIconWidth = Unit.Pixel( 16 );

                        mis = new MenuItem();
                        mis.Text = rm.GetString("all");
                        mis.ID = "filterStatus_All";
                        SetFilterStatusCheck( mis );
                        mi.Items.Add( mis );
                        mis = new MenuItem();
                        // The separator gets no ID and is not passed to SetFilterStatusCheck,
                        // which needs an ID containing '_'.
                        mis.Text = "<hr/>";
                        mis.Look.CssClass = "Level2TabSeparator";
                        mis.Look.HoverCssClass = "Level2TabSeparator";
                        mi.Items.Add( mis );
                        mis = new MenuItem();
                        mis.Text = rm.GetString("statusNew");
                        mis.ID = "filterStatus_" + (int)CustomerPortalStatus.New;
                        SetFilterStatusCheck( mis );
                        mi.Items.Add( mis );
                        mis = new MenuItem();
                        mis.Text = rm.GetString("statusApproved");
                        mis.ID = "filterStatus_" + (int)CustomerPortalStatus.Approved;
                        SetFilterStatusCheck( mis );
                        mi.Items.Add( mis );
                        mis = new MenuItem();
                        mis.Text = rm.GetString("statusRejected");
                        mis.ID = "filterStatus_" + (int)CustomerPortalStatus.Rejected;
                        SetFilterStatusCheck( mis );
                        mi.Items.Add( mis );

                    tabSubMenu.Items.Add( mi );
                    break;

            }

            // A disabled filler takes the remaining width, so the logout link that follows sits at
            // the end of the row.
            mi = new MenuItem();
            mi.Width = Unit.Percentage(100);
            mi.DisabledLook.CssClass = "Placeholder";
            mi.DisabledLook.HoverCssClass = "Placeholder";
            mi.Enabled = false;
            tabSubMenu.Items.Add( mi );

            //
            // logout
            //
            if ( currentUser != null) {
                mi = new MenuItem();
                mi.TextWrap = false;
                // The logout item is added only when a user is present. Its text is the "logout"
                // format string with the first and last name, joined by a space, filled in.
                mi.Text = string.Format(rm.GetString("logout"),(currentUser.FirstName + ' ' + currentUser.LastName) );
                mi.NavigateUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/Login.aspx?action=Logout";
                mi.AutoPostBackOnSelect = false;

                tabSubMenu.Items.Add( mi );
            }

        }
        #endregion

        #region SetFilterStatusCheck
        /// <summary>
        /// Adds a check to the menu item whose enum is the current user's filter
        /// </summary>
        /// <param name="mi"></param>
        private void SetFilterStatusCheck( MenuItem mi ) {
            // For example, filterStatus_All gives ids[1] = "All", and that item is checked only
            // when status filtering is off. filterStatus_3 gives ids[1] = "3", and that item is
            // checked only when filtering is on and CustomersFilterStatus is 3. Any ID other than
            // All must parse as an int, and an ID without '_' makes ids[1] throw.
            string [] ids = mi.ID.Split( '_' );

            if ( (ids[1]=="All" && ! currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterUseStatus) ||
                 (ids[1]!="All" && currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterUseStatus && currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterStatus==int.Parse(ids[1]) ) ){
                mi.Look.LeftIconUrl = "check2.gif";
                mi.Look.LeftIconWidth = Unit.Pixel( 16 );
            }
        }
        #endregion
        #endregion

        #region Event Handlers
        #region Page_Load
        /// <summary>
        /// The hosting page must be a BasePage, or these casts throw InvalidCastException.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            ((BasePage)Page).StyleSheetsArray.Add( Telrino.Common.Utilities.Utils.GetAppPath() + "/CSS/tabStyle.css" );
            ((BasePage)Page).BindStyleSheets();

            // Item icons are given as bare file names such as users1_24.gif, and ImagesBaseUrl
            // places them under the application's /Images/Menu/ folder.
            tabMenu.ImagesBaseUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/Images/Menu/";
            tabSubMenu.ImagesBaseUrl = Telrino.Common.Utilities.Utils.GetAppPath() + "/Images/Menu/";

            // This runs on every request, postbacks included. Item-selected events fire after
            // Load, so on a postback the menus are already built before tabSubMenu_ItemSelected
            // changes the filter.
            BuildEntireMenu();
        }
        #endregion

        #region OnInit
        override protected void OnInit(System.EventArgs e) {
            InitializeComponent();
            base.OnInit(e);

        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {    
            this.tabSubMenu.ItemSelected += new ComponentArt.Web.UI.Menu.ItemSelectedEventHandler(this.tabSubMenu_ItemSelected);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region tabSubMenu_ItemSelected
        /// <summary>
        /// Only on the Customers tab, and only for IDs starting with filterStatus, does a selection
        /// change settings. An integer suffix sets CustomersFilterStatus and turns status filtering
        /// on, and All turns it off.
        /// </summary>
        private void tabSubMenu_ItemSelected(object sender, ComponentArt.Web.UI.MenuItemEventArgs e) {
            string [] ids;

            switch( _selectedTab ) {
                case (int)Tabs.CUSTOMERS:
                    ids = e.Item.ID.Split( '_' );
                    switch ( ids[0] ) {
                        case "filterStatus":
                            if ( ids[1]!="All" ) {
                                currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterStatus = int.Parse( ids[1] );
                                currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterUseStatus = true;
                            } else {
                                currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterUseStatus = false;
                            }
                            break;
                    }
                    break;
            }


            // The menus were built in Page_Load before this handler ran, so the page is requested
            // again at its own URL, and the next build shows the new filter check.
            // Response.Redirect also ends processing of the current request.
            Response.Redirect( Request.Url.ToString() );
        }
        #endregion

        #endregion

        /// <summary>
        /// Backing field for SelectedTab; it stays 0 until the host assigns a value.
        /// </summary>
        private int _selectedTab = 0;

    }
}
