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
	/// Lists the users, adds a user who signs in with login id and password, and opens the
	/// activation of the product (ProductToActivate). What it changes it stores at once; Close
	/// returns OK.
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
		private System.Windows.Forms.Button activateButton;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		private User _currentUser = null;
		private AppSettings _settings = null;
		private string _settingsPath = "";
		private bool _allowGrouping = true;
		private ValidProducts _productToActivate = ValidProducts.OnTimeWeb;

		#endregion

		#region Constructor / Destructor

		public ManageUsersForm() {
			InitializeComponent();
			Utils.LocalizeControls( this, DialogResources.Manager, "res_" );
			// column headers are no controls, so they are localised here
			loginColumnHeader.Text = DialogResources.Manager.GetString( "users_Login" );
			nameColumnHeader.Text = DialogResources.Manager.GetString( "users_Name" );
			activeColumnHeader.Text = DialogResources.Manager.GetString( "users_Active" );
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
			this.activateButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.addGroupBox.SuspendLayout();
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
			this.addGroupBox.Location = new System.Drawing.Point(12, 180);
			this.addGroupBox.Name = "addGroupBox";
			this.addGroupBox.Size = new System.Drawing.Size(400, 100);
			this.addGroupBox.TabIndex = 1;
			this.addGroupBox.TabStop = false;
			this.addGroupBox.Text = "res_users_AddUser";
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
			this.addButton.Location = new System.Drawing.Point(315, 71);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(75, 23);
			this.addButton.TabIndex = 4;
			this.addButton.Text = "res_users_Add";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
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
			this.closeButton.Location = new System.Drawing.Point(337, 290);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 3;
			this.closeButton.Text = "res_dialog_Close";
			// 
			// ManageUsersForm
			// 
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(424, 325);
			this.Controls.Add(this.usersListView);
			this.Controls.Add(this.addGroupBox);
			this.Controls.Add(this.activateButton);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManageUsersForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "res_users_Title";
			this.Load += new System.EventHandler(this.ManageUsersForm_Load);
			this.addGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		#region Methods

		private void ManageUsersForm_Load( object sender, System.EventArgs e ) {
			FillUsers();
		}

		/// <summary>
		/// Lists the users by name; with AllowGrouping the inactive ones come after the active.
		/// </summary>
		private void FillUsers() {
			usersListView.Items.Clear();
			DataTable users = new Users().GetAllDataSet().Tables[0];
			DataRow[] rows = _allowGrouping ? users.Select( "", "IsActive DESC" ) : users.Select();
			foreach( DataRow dr in rows ) {
				ListViewItem item = new ListViewItem( new string[] {
					dr["LoginId"].ToString(),
					( dr["FirstName"] + " " + dr["LastName"] ).Trim(),
					DialogResources.Manager.GetString( (bool)dr["IsActive"] ? "users_Yes" : "users_No" ) } );
				item.Tag = dr["UserId"];
				usersListView.Items.Add( item );
			}
		}

		/// <summary>
		/// Stores a new user with the login id and password given; false (with the reason shown)
		/// when a field is missing or the login id is taken.
		/// </summary>
		internal bool AddUser( string loginId, string firstName, string lastName, string password ) {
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
			FillUsers();
			return true;
		}

		private void addButton_Click( object sender, System.EventArgs e ) {
			if( AddUser( loginTextBox.Text, firstNameTextBox.Text, lastNameTextBox.Text, passwordTextBox.Text ) ) {
				loginTextBox.Text = "";
				firstNameTextBox.Text = "";
				lastNameTextBox.Text = "";
				passwordTextBox.Text = "";
			}
		}

		/// <summary>
		/// Opens the activation for the product; an accepted key is saved with the settings.
		/// </summary>
		private void activateButton_Click( object sender, System.EventArgs e ) {
			using( ProductActivationForm form = new ProductActivationForm() ) {
				form.Settings = _settings;
				form.ProductToActivate = _productToActivate;
				if( form.ShowDialog( this ) == DialogResult.OK && _settings != null && !string.IsNullOrEmpty( _settingsPath ) ) {
					_settings.Serialize( _settingsPath );
				}
			}
		}

		#endregion
	}
}
