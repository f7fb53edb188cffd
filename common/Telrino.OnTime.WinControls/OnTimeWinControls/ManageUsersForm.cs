/*
 * Runs a user-administration dialog on top of the Users and Projects data classes. Load fills the
 * project chooser and the user list; choosing a row loads that User into _selectedUser through
 * ShowUser, which fills the text fields and check marks and enables the controls that act on it.
 * Ticking a feature calls that user's Permissions at once, while _showing keeps ticks set by the
 * code from being taken as edits. Adding, saving and (de)activating each write through Users and
 * then call FillUsers, which reloads the list and reselects the affected user. The activation
 * button passes Settings and ProductToActivate to ProductActivationForm.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// Lists the users, adds a user who signs in with login id and password, edits, deactivates
	/// and reactivates the chosen one, grants or takes away its features and its features per
	/// project (or for every project), and opens the activation of the product (ProductToActivate).
	/// What it changes it stores at once; Close returns OK.
	/// </summary>
	public class ManageUsersForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.ListView usersListView;
		private System.Windows.Forms.ColumnHeader loginColumnHeader;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader activeColumnHeader;
		private System.Windows.Forms.GroupBox addGroupBox;
		private System.Windows.Forms.Label loginLabel;
		private System.Windows.Forms.TextBox loginTextBox;
		private System.Windows.Forms.Label firstNameLabel;
		private System.Windows.Forms.TextBox firstNameTextBox;
		private System.Windows.Forms.Label lastNameLabel;
		private System.Windows.Forms.TextBox lastNameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.GroupBox permissionsGroupBox;
		private System.Windows.Forms.CheckedListBox featuresListBox;
		private System.Windows.Forms.ComboBox projectComboBox;
		private System.Windows.Forms.CheckedListBox projectFeaturesListBox;
		private System.Windows.Forms.Button deactivateButton;
		private System.Windows.Forms.Button activateButton;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		private User _currentUser = null;
		private AppSettings _settings = null;
		private string _settingsPath = "";
		private bool _allowGrouping = true;
		private ValidProducts _productToActivate = ValidProducts.OnTimeWeb;
		/// <summary>
		/// The User loaded for the chosen row, or null when no row is chosen; the save, deactivate
		/// and permission handlers all act on this object.
		/// </summary>
		private User _selectedUser = null;
		/// <summary>
		/// True while the code itself sets check marks, so the ItemCheck handlers skip those
		/// changes instead of writing them to the user's permissions.
		/// </summary>
		private bool _showing = false;
		/// <summary>
		/// The list boxes hold one item per enum value in this order, so list index i always maps
		/// to Features[i]; the ItemCheck handlers and ShowUser rely on that.
		/// </summary>
		private static readonly SecuredFeatures[] Features = (SecuredFeatures[])Enum.GetValues( typeof(SecuredFeatures) );
		private static readonly SecuredProjectFeatures[] ProjectFeatures = (SecuredProjectFeatures[])Enum.GetValues( typeof(SecuredProjectFeatures) );

		private class ProjectItem {
			public int ProjectId;
			public string Text;

			public override string ToString() {
				return Text;
			}
		}

		#endregion

		#region Constructor / Destructor

		public ManageUsersForm() {
			InitializeComponent();
			Utils.LocalizeControls( this, DialogResources.Manager, "res_" );
			// column headers are no controls, so they are localised here
			loginColumnHeader.Text = DialogResources.Manager.GetString( "users_Login" );
			nameColumnHeader.Text = DialogResources.Manager.GetString( "users_Name" );
			activeColumnHeader.Text = DialogResources.Manager.GetString( "users_Active" );
			// Items are added in the order of the Features and ProjectFeatures arrays, which keeps
			// the index mapping used by the ItemCheck handlers.
			foreach( SecuredFeatures feature in Features ) {
				featuresListBox.Items.Add( FeatureText( feature.ToString() ) );
			}
			foreach( SecuredProjectFeatures feature in ProjectFeatures ) {
				projectFeaturesListBox.Items.Add( FeatureText( feature.ToString() ) );
			}
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Properties

		public User CurrentUser {
			get { return _currentUser; }
			set { _currentUser = value; }
		}

		/// <summary>
		/// The installation's settings; the activation keeps its key in them.
		/// </summary>
		public AppSettings Settings {
			get { return _settings; }
			set { _settings = value; }
		}

		/// <summary>
		/// Where the settings are saved after an activation.
		/// </summary>
		public string SettingsPath {
			get { return _settingsPath; }
			set { _settingsPath = value; }
		}

		/// <summary>
		/// Whether the list may be shown in groups (active and inactive users).
		/// </summary>
		public bool AllowGrouping {
			get { return _allowGrouping; }
			set { _allowGrouping = value; }
		}

		/// <summary>
		/// The product the activation button activates.
		/// </summary>
		public ValidProducts ProductToActivate {
			get { return _productToActivate; }
			set { _productToActivate = value; }
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.usersListView = new System.Windows.Forms.ListView();
			this.loginColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.activeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.addGroupBox = new System.Windows.Forms.GroupBox();
			this.loginLabel = new System.Windows.Forms.Label();
			this.loginTextBox = new System.Windows.Forms.TextBox();
			this.firstNameLabel = new System.Windows.Forms.Label();
			this.firstNameTextBox = new System.Windows.Forms.TextBox();
			this.lastNameLabel = new System.Windows.Forms.Label();
			this.lastNameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.addButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.permissionsGroupBox = new System.Windows.Forms.GroupBox();
			this.featuresListBox = new System.Windows.Forms.CheckedListBox();
			this.projectComboBox = new System.Windows.Forms.ComboBox();
			this.projectFeaturesListBox = new System.Windows.Forms.CheckedListBox();
			this.deactivateButton = new System.Windows.Forms.Button();
			this.activateButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.addGroupBox.SuspendLayout();
			this.permissionsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// usersListView
			// 
			this.usersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.loginColumnHeader,
				this.nameColumnHeader,
				this.activeColumnHeader});
			this.usersListView.FullRowSelect = true;
			this.usersListView.Location = new System.Drawing.Point(12, 12);
			this.usersListView.Name = "usersListView";
			this.usersListView.Size = new System.Drawing.Size(400, 160);
			this.usersListView.TabIndex = 0;
			this.usersListView.View = System.Windows.Forms.View.Details;
			this.usersListView.HideSelection = false;
			this.usersListView.MultiSelect = false;
			this.usersListView.SelectedIndexChanged += new System.EventHandler(this.usersListView_SelectedIndexChanged);
			// 
			// loginColumnHeader
			// 
			this.loginColumnHeader.Text = "res_users_Login";
			this.loginColumnHeader.Width = 100;
			// 
			// nameColumnHeader
			// 
			this.nameColumnHeader.Text = "res_users_Name";
			this.nameColumnHeader.Width = 220;
			// 
			// activeColumnHeader
			// 
			this.activeColumnHeader.Text = "res_users_Active";
			this.activeColumnHeader.Width = 60;
			// 
			// addGroupBox
			// 
			this.addGroupBox.Controls.Add(this.loginLabel);
			this.addGroupBox.Controls.Add(this.loginTextBox);
			this.addGroupBox.Controls.Add(this.firstNameLabel);
			this.addGroupBox.Controls.Add(this.firstNameTextBox);
			this.addGroupBox.Controls.Add(this.lastNameLabel);
			this.addGroupBox.Controls.Add(this.lastNameTextBox);
			this.addGroupBox.Controls.Add(this.passwordLabel);
			this.addGroupBox.Controls.Add(this.passwordTextBox);
			this.addGroupBox.Controls.Add(this.addButton);
			this.addGroupBox.Controls.Add(this.saveButton);
			this.addGroupBox.Location = new System.Drawing.Point(12, 180);
			this.addGroupBox.Name = "addGroupBox";
			this.addGroupBox.Size = new System.Drawing.Size(400, 100);
			this.addGroupBox.TabIndex = 1;
			this.addGroupBox.TabStop = false;
			this.addGroupBox.Text = "res_users_User";
			// 
			// loginLabel
			// 
			this.loginLabel.Location = new System.Drawing.Point(8, 22);
			this.loginLabel.Name = "loginLabel";
			this.loginLabel.Size = new System.Drawing.Size(70, 16);
			this.loginLabel.Text = "res_users_Login";
			// 
			// loginTextBox
			// 
			this.loginTextBox.Location = new System.Drawing.Point(80, 19);
			this.loginTextBox.MaxLength = 50;
			this.loginTextBox.Name = "loginTextBox";
			this.loginTextBox.Size = new System.Drawing.Size(110, 20);
			this.loginTextBox.TabIndex = 0;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(200, 22);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(70, 16);
			this.passwordLabel.Text = "res_users_Password";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(272, 19);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(118, 20);
			this.passwordTextBox.TabIndex = 1;
			// 
			// firstNameLabel
			// 
			this.firstNameLabel.Location = new System.Drawing.Point(8, 48);
			this.firstNameLabel.Name = "firstNameLabel";
			this.firstNameLabel.Size = new System.Drawing.Size(70, 16);
			this.firstNameLabel.Text = "res_users_FirstName";
			// 
			// firstNameTextBox
			// 
			this.firstNameTextBox.Location = new System.Drawing.Point(80, 45);
			this.firstNameTextBox.MaxLength = 50;
			this.firstNameTextBox.Name = "firstNameTextBox";
			this.firstNameTextBox.Size = new System.Drawing.Size(110, 20);
			this.firstNameTextBox.TabIndex = 2;
			// 
			// lastNameLabel
			// 
			this.lastNameLabel.Location = new System.Drawing.Point(200, 48);
			this.lastNameLabel.Name = "lastNameLabel";
			this.lastNameLabel.Size = new System.Drawing.Size(70, 16);
			this.lastNameLabel.Text = "res_users_LastName";
			// 
			// lastNameTextBox
			// 
			this.lastNameTextBox.Location = new System.Drawing.Point(272, 45);
			this.lastNameTextBox.MaxLength = 50;
			this.lastNameTextBox.Name = "lastNameTextBox";
			this.lastNameTextBox.Size = new System.Drawing.Size(118, 20);
			this.lastNameTextBox.TabIndex = 3;
			// 
			// addButton
			// 
			this.addButton.Location = new System.Drawing.Point(234, 71);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(75, 23);
			this.addButton.TabIndex = 4;
			this.addButton.Text = "res_users_Add";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.Enabled = false;
			this.saveButton.Location = new System.Drawing.Point(315, 71);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(75, 23);
			this.saveButton.TabIndex = 5;
			this.saveButton.Text = "res_users_Save";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// permissionsGroupBox
			// 
			this.permissionsGroupBox.Controls.Add(this.featuresListBox);
			this.permissionsGroupBox.Controls.Add(this.projectComboBox);
			this.permissionsGroupBox.Controls.Add(this.projectFeaturesListBox);
			this.permissionsGroupBox.Enabled = false;
			this.permissionsGroupBox.Location = new System.Drawing.Point(424, 12);
			this.permissionsGroupBox.Name = "permissionsGroupBox";
			this.permissionsGroupBox.Size = new System.Drawing.Size(264, 268);
			this.permissionsGroupBox.TabIndex = 4;
			this.permissionsGroupBox.TabStop = false;
			this.permissionsGroupBox.Text = "res_users_Permissions";
			// 
			// featuresListBox
			// 
			this.featuresListBox.CheckOnClick = true;
			this.featuresListBox.Location = new System.Drawing.Point(8, 20);
			this.featuresListBox.Name = "featuresListBox";
			this.featuresListBox.Size = new System.Drawing.Size(248, 94);
			this.featuresListBox.TabIndex = 0;
			this.featuresListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.featuresListBox_ItemCheck);
			// 
			// projectComboBox
			// 
			this.projectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.projectComboBox.Location = new System.Drawing.Point(8, 122);
			this.projectComboBox.Name = "projectComboBox";
			this.projectComboBox.Size = new System.Drawing.Size(248, 21);
			this.projectComboBox.TabIndex = 1;
			this.projectComboBox.SelectedIndexChanged += new System.EventHandler(this.projectComboBox_SelectedIndexChanged);
			// 
			// projectFeaturesListBox
			// 
			this.projectFeaturesListBox.CheckOnClick = true;
			this.projectFeaturesListBox.Location = new System.Drawing.Point(8, 150);
			this.projectFeaturesListBox.Name = "projectFeaturesListBox";
			this.projectFeaturesListBox.Size = new System.Drawing.Size(248, 109);
			this.projectFeaturesListBox.TabIndex = 2;
			this.projectFeaturesListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.projectFeaturesListBox_ItemCheck);
			// 
			// deactivateButton
			// 
			this.deactivateButton.Enabled = false;
			this.deactivateButton.Location = new System.Drawing.Point(150, 290);
			this.deactivateButton.Name = "deactivateButton";
			this.deactivateButton.Size = new System.Drawing.Size(100, 23);
			this.deactivateButton.TabIndex = 5;
			this.deactivateButton.Text = "res_users_Deactivate";
			this.deactivateButton.Click += new System.EventHandler(this.deactivateButton_Click);
			// 
			// activateButton
			// 
			this.activateButton.Location = new System.Drawing.Point(12, 290);
			this.activateButton.Name = "activateButton";
			this.activateButton.Size = new System.Drawing.Size(130, 23);
			this.activateButton.TabIndex = 2;
			this.activateButton.Text = "res_users_Activate";
			this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point(613, 290);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 3;
			this.closeButton.Text = "res_dialog_Close";
			// 
			// ManageUsersForm
			// 
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(700, 325);
			this.Controls.Add(this.usersListView);
			this.Controls.Add(this.addGroupBox);
			this.Controls.Add(this.activateButton);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.permissionsGroupBox);
			this.Controls.Add(this.deactivateButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManageUsersForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "res_users_Title";
			this.Load += new System.EventHandler(this.ManageUsersForm_Load);
			this.addGroupBox.ResumeLayout(false);
			this.permissionsGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		#region Methods

		private void ManageUsersForm_Load( object sender, System.EventArgs e ) {
			// ProjectId is left at 0 on this first entry, and SelectedProjectId reads 0 as every
			// project.
			ProjectItem all = new ProjectItem();
			all.Text = DialogResources.Manager.GetString( "users_AllProjects" );
			projectComboBox.Items.Add( all );
			foreach( DataRow dr in new Projects().GetAllDataSet().Tables[0].Rows ) {
				ProjectItem item = new ProjectItem();
				item.ProjectId = (int)dr["ProjectId"];
				item.Text = dr["Name"].ToString();
				projectComboBox.Items.Add( item );
			}
			// Setting the index raises projectComboBox_SelectedIndexChanged, which runs
			// ShowProjectFeatures while no user is chosen and so clears every tick.
			projectComboBox.SelectedIndex = 0;
			FillUsers( 0 );
		}

		/// <summary>
		/// "ManageUsers" as "Manage Users".
		/// </summary>
		private static string FeatureText( string name ) {
			// Underscores become spaces, then a space goes between a lowercase letter and the
			// uppercase one after it: "EditDefects" gives "Edit Defects", "Manage_Users" gives
			// "Manage Users"; runs of capitals such as "ABC" stay together.
			return System.Text.RegularExpressions.Regex.Replace( name.Replace( "_", " " ), "([a-z])([A-Z])", "$1 $2" );
		}

		/// <summary>
		/// Lists the users by name; with AllowGrouping the inactive ones come after the active.
		/// The user with the id given (if any) is chosen.
		/// </summary>
		private void FillUsers( int selectUserId ) {
			usersListView.Items.Clear();
			// The fields are cleared and the buttons disabled first, so nothing refers to a user
			// while the list is rebuilt.
			ShowUser( null );
			DataTable users = new Users().GetAllDataSet().Tables[0];
			// An empty filter selects every row; the sort puts rows with IsActive true before
			// false. Without grouping the rows keep table order.
			DataRow[] rows = _allowGrouping ? users.Select( "", "IsActive DESC" ) : users.Select();
			foreach( DataRow dr in rows ) {
				ListViewItem item = new ListViewItem( new string[] {
					dr["LoginId"].ToString(),
					( dr["FirstName"] + " " + dr["LastName"] ).Trim(),
					DialogResources.Manager.GetString( (bool)dr["IsActive"] ? "users_Yes" : "users_No" ) } );
				// The UserId is kept on the row so the selection handler can load that user again
				// from the data layer.
				item.Tag = dr["UserId"];
				usersListView.Items.Add( item );
				// Marking the matching row selected raises usersListView_SelectedIndexChanged,
				// which shows that user; passing 0 from Load leaves no row chosen unless a user
				// has id 0.
				item.Selected = (int)dr["UserId"] == selectUserId;
			}
		}

		/// <summary>
		/// Shows the user chosen in the fields (the password left blank) and its permissions; null
		/// clears them.
		/// </summary>
		private void ShowUser( User user ) {
			_selectedUser = user;
			_showing = true;
			loginTextBox.Text = user == null ? "" : user.LoginId;
			firstNameTextBox.Text = user == null ? "" : user.FirstName;
			lastNameTextBox.Text = user == null ? "" : user.LastName;
			// The stored password is a hash, so the box always starts empty; SaveUser only changes
			// the password when something is typed here.
			passwordTextBox.Text = "";
			for( int i = 0; i < Features.Length; i++ ) {
				featuresListBox.SetItemChecked( i, user != null && user.Permissions.IsFeatureGranted( Features[i] ) );
			}
			_showing = false;
			ShowProjectFeatures();
			// Save, deactivate and the permission boxes all dereference _selectedUser, so they are
			// usable only when a user is chosen.
			saveButton.Enabled = deactivateButton.Enabled = permissionsGroupBox.Enabled = user != null;
			// The same button toggles IsActive, so its caption follows the chosen user's state.
			deactivateButton.Text = DialogResources.Manager.GetString( user == null || user.IsActive ? "users_Deactivate" : "users_Reactivate" );
		}

		/// <summary>
		/// Ticks the features the chosen user has on the chosen project (or on every project).
		/// </summary>
		private void ShowProjectFeatures() {
			_showing = true;
			for( int i = 0; i < ProjectFeatures.Length; i++ ) {
				// With the "all projects" entry chosen SelectedProjectId is 0, so this asks about
				// the project-wide grant.
				projectFeaturesListBox.SetItemChecked( i, _selectedUser != null && _selectedUser.Permissions.IsProjectFeatureGranted( SelectedProjectId, ProjectFeatures[i] ) );
			}
			_showing = false;
		}

		/// <summary>
		/// The project chosen for the per-project features; 0 = every project.
		/// </summary>
		private int SelectedProjectId {
			get {
				ProjectItem item = projectComboBox.SelectedItem as ProjectItem;
				return item != null ? item.ProjectId : 0;
			}
		}

		private void usersListView_SelectedIndexChanged( object sender, System.EventArgs e ) {
			if( usersListView.SelectedItems.Count == 0 ) {
				ShowUser( null );
			}
			else {
				// A fresh User is loaded from the data layer on each change of row rather than
				// built from the list columns.
				ShowUser( new Users().GetByUserId( (int)usersListView.SelectedItems[0].Tag ) );
			}
		}

		private void projectComboBox_SelectedIndexChanged( object sender, System.EventArgs e ) {
			ShowProjectFeatures();
		}

		private void featuresListBox_ItemCheck( object sender, System.Windows.Forms.ItemCheckEventArgs e ) {
			if( !_showing && _selectedUser != null ) {
				// ItemCheck fires before the box changes its state, so NewValue is the state being
				// set, not CurrentValue.
				_selectedUser.Permissions.SetFeatureAccess( Features[e.Index], e.NewValue == CheckState.Checked );
			}
		}

		private void projectFeaturesListBox_ItemCheck( object sender, System.Windows.Forms.ItemCheckEventArgs e ) {
			if( !_showing && _selectedUser != null ) {
				_selectedUser.Permissions.SetProjectFeatureAccess( SelectedProjectId, ProjectFeatures[e.Index], e.NewValue == CheckState.Checked );
			}
		}

		/// <summary>
		/// Stores the chosen user's login id, names and (when one is entered) new password; false
		/// (with the reason shown) when the login id is missing or another user's.
		/// </summary>
		internal bool SaveUser( string loginId, string firstName, string lastName, string password ) {
			Users users = new Users();
			// Login ids are compared trimmed and lower-cased. Finding the chosen user itself is
			// allowed: user 5 changing "Ann " to "ann" gets user 5 back and passes the check.
			User other = users.GetByLoginId( loginId.Trim().ToLower() );
			if( loginId.Trim() == "" || ( other != null && other.UserId != _selectedUser.UserId ) ) {
				MessageBox.Show( this, DialogResources.Manager.GetString( loginId.Trim() == "" ? "users_LoginRequired" : "users_LoginTaken" ), this.Text );
				return false;
			}
			_selectedUser.LoginId = loginId.Trim().ToLower();
			_selectedUser.FirstName = firstName.Trim();
			_selectedUser.LastName = lastName.Trim();
			// An empty box keeps the current hash; any other text, even spaces, is hashed and
			// replaces it.
			if( password != "" ) {
				_selectedUser.Password = Security.ComputeHash( password );
			}
			users.UpdateUser( _selectedUser );
			// The refill shows the new names in the list and reselects the row, which reloads the
			// user from storage.
			FillUsers( _selectedUser.UserId );
			return true;
		}

		private void saveButton_Click( object sender, System.EventArgs e ) {
			SaveUser( loginTextBox.Text, firstNameTextBox.Text, lastNameTextBox.Text, passwordTextBox.Text );
		}

		/// <summary>
		/// Deactivates the chosen user (who can then no longer sign in), or reactivates an inactive one.
		/// </summary>
		private void deactivateButton_Click( object sender, System.EventArgs e ) {
			// Flips the flag and writes it at once; the refill then updates the Active column and
			// the button caption through ShowUser.
			_selectedUser.IsActive = !_selectedUser.IsActive;
			new Users().UpdateUser( _selectedUser );
			FillUsers( _selectedUser.UserId );
		}

		/// <summary>
		/// Stores a new user with the login id and password given and chooses it; false (with the reason shown)
		/// when a field is missing or the login id is taken.
		/// </summary>
		internal bool AddUser( string loginId, string firstName, string lastName, string password ) {
			// Unlike SaveUser, a password is required here, since a new user has no hash to keep.
			if( loginId.Trim() == "" || password == "" ) {
				MessageBox.Show( this, DialogResources.Manager.GetString( "users_LoginRequired" ), this.Text );
				return false;
			}
			Users users = new Users();
			if( users.GetByLoginId( loginId.Trim().ToLower() ) != null ) {
				MessageBox.Show( this, DialogResources.Manager.GetString( "users_LoginTaken" ), this.Text );
				return false;
			}
			User user = new User();
			user.LoginId = loginId.Trim().ToLower();
			user.FirstName = firstName.Trim();
			user.LastName = lastName.Trim();
			user.Password = Security.ComputeHash( password );
			users.AddUser( user );
			// Reselecting by UserId picks the new row, so its permissions can be set straight
			// away.
			FillUsers( user.UserId );
			return true;
		}

		/// <summary>
		/// Adds the user whose fields are filled in; the new user is then chosen, for its permissions.
		/// </summary>
		private void addButton_Click( object sender, System.EventArgs e ) {
			AddUser( loginTextBox.Text, firstNameTextBox.Text, lastNameTextBox.Text, passwordTextBox.Text );
		}

		/// <summary>
		/// Opens the activation for the product; an accepted key is saved with the settings.
		/// </summary>
		private void activateButton_Click( object sender, System.EventArgs e ) {
			using( ProductActivationForm form = new ProductActivationForm() ) {
				form.Settings = _settings;
				form.ProductToActivate = _productToActivate;
				// The settings file is written only when the activation dialog returns OK and both
				// Settings and SettingsPath were given; otherwise nothing is written.
				if( form.ShowDialog( this ) == DialogResult.OK && _settings != null && !string.IsNullOrEmpty( _settingsPath ) ) {
					_settings.Serialize( _settingsPath );
				}
			}
		}

		#endregion
	}
}
