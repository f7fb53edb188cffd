/*
 * A modal dialog that edits a PostgreSQL connection string field by field through Npgsql's
 * connection string builder. Setting Settings fills the fields from the current ConString. OK
 * builds a new string from the fields and tries to connect with it. Only a string that connects is
 * written back into those same settings, and the dialog stays open after any failure. Settings
 * must be set before OK, because SaveConnection writes to it. SettingsPath is read only when
 * DoNotSerialize is false.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Npgsql;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;

namespace Telrino.OnTimeConfiguration {
	/// <summary>
	/// Edits the connection string of the given settings: server, port, database, user and
	/// password. OK tries the connection first; only a working one is taken into
	/// Settings.ConString and, unless DoNotSerialize, saved to SettingsPath. The dialog then
	/// returns OK.
	/// </summary>
	public class DatabaseConnectionForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.TextBox serverTextBox;
		private System.Windows.Forms.Label portLabel;
		private System.Windows.Forms.TextBox portTextBox;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.TextBox databaseTextBox;
		private System.Windows.Forms.Label userLabel;
		private System.Windows.Forms.TextBox userTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The shared resource manager; every message and title text is looked up in it by key.
		/// </summary>
		private ResourceManager _rm;
		private AppSettings _settings;
		private string _settingsPath;
		private bool _doNotSerialize;
		private bool _askToCreateUser;

		#endregion

		#region Constructor / Destructor

		public DatabaseConnectionForm() {
			InitializeComponent();
			_rm = ConfigurationResources.Manager;
			// The designer gives labels, buttons and the title texts that begin with the "res_"
			// prefix passed here.
			Utils.LocalizeControls( this, _rm, "res_" );
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Properties

		/// <summary>
		/// The settings whose ConString is edited in place.
		/// </summary>
		public AppSettings Settings {
			set {
				_settings = value;
				// A null value throws here, since its ConString is read at once.
				ShowConnectionString( value.ConString );
			}
		}

		/// <summary>
		/// Where the settings are saved after a working connection was chosen.
		/// </summary>
		public string SettingsPath {
			set { _settingsPath = value; }
		}

		/// <summary>
		/// True leaves saving to the caller.
		/// </summary>
		public bool DoNotSerialize {
			set { _doNotSerialize = value; }
		}

		/// <summary>
		/// True asks, after connecting, to create a user for the Windows login when the database
		/// has none for it.
		/// </summary>
		public bool AskToCreateUser {
			set { _askToCreateUser = value; }
		}

		/// <summary>
		/// True titles the dialog for the Enterprise Server's database.
		/// </summary>
		public bool IsEnterprise {
			set {
				// This and WindowTitle both set Text, so whichever is set last wins.
				this.Text = _rm.GetString( value ? "dbConnection_Title_Enterprise" : "dbConnection_Title" );
			}
		}

		public string WindowTitle {
			set { this.Text = value; }
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.serverLabel = new System.Windows.Forms.Label();
			this.serverTextBox = new System.Windows.Forms.TextBox();
			this.portLabel = new System.Windows.Forms.Label();
			this.portTextBox = new System.Windows.Forms.TextBox();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.databaseTextBox = new System.Windows.Forms.TextBox();
			this.userLabel = new System.Windows.Forms.Label();
			this.userTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// serverLabel
			// 
			this.serverLabel.Location = new System.Drawing.Point(12, 15);
			this.serverLabel.Name = "serverLabel";
			this.serverLabel.Size = new System.Drawing.Size(100, 16);
			this.serverLabel.Text = "res_dbConnection_Server";
			// 
			// serverTextBox
			// 
			this.serverTextBox.Location = new System.Drawing.Point(116, 12);
			this.serverTextBox.Name = "serverTextBox";
			this.serverTextBox.Size = new System.Drawing.Size(200, 20);
			this.serverTextBox.TabIndex = 0;
			this.serverTextBox.Text = "127.0.0.1";
			// 
			// portLabel
			// 
			this.portLabel.Location = new System.Drawing.Point(12, 41);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new System.Drawing.Size(100, 16);
			this.portLabel.Text = "res_dbConnection_Port";
			// 
			// portTextBox
			// 
			this.portTextBox.Location = new System.Drawing.Point(116, 38);
			this.portTextBox.Name = "portTextBox";
			this.portTextBox.Size = new System.Drawing.Size(60, 20);
			this.portTextBox.TabIndex = 1;
			this.portTextBox.Text = "5432";
			// 
			// databaseLabel
			// 
			this.databaseLabel.Location = new System.Drawing.Point(12, 67);
			this.databaseLabel.Name = "databaseLabel";
			this.databaseLabel.Size = new System.Drawing.Size(100, 16);
			this.databaseLabel.Text = "res_dbConnection_Database";
			// 
			// databaseTextBox
			// 
			this.databaseTextBox.Location = new System.Drawing.Point(116, 64);
			this.databaseTextBox.Name = "databaseTextBox";
			this.databaseTextBox.Size = new System.Drawing.Size(200, 20);
			this.databaseTextBox.TabIndex = 2;
			this.databaseTextBox.Text = "ontime";
			// 
			// userLabel
			// 
			this.userLabel.Location = new System.Drawing.Point(12, 93);
			this.userLabel.Name = "userLabel";
			this.userLabel.Size = new System.Drawing.Size(100, 16);
			this.userLabel.Text = "res_dbConnection_User";
			// 
			// userTextBox
			// 
			this.userTextBox.Location = new System.Drawing.Point(116, 90);
			this.userTextBox.Name = "userTextBox";
			this.userTextBox.Size = new System.Drawing.Size(200, 20);
			this.userTextBox.TabIndex = 3;
			this.userTextBox.Text = "ontime";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(12, 119);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(100, 16);
			this.passwordLabel.Text = "res_dbConnection_Password";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(116, 116);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(200, 20);
			this.passwordTextBox.TabIndex = 4;
			this.passwordTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(160, 150);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 5;
			this.okButton.Text = "res_dbConnection_OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(241, 150);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Text = "res_dbConnection_Cancel";
			// 
			// DatabaseConnectionForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(328, 185);
			this.Controls.Add(this.serverLabel);
			this.Controls.Add(this.serverTextBox);
			this.Controls.Add(this.portLabel);
			this.Controls.Add(this.portTextBox);
			this.Controls.Add(this.databaseLabel);
			this.Controls.Add(this.databaseTextBox);
			this.Controls.Add(this.userLabel);
			this.Controls.Add(this.userTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DatabaseConnectionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "res_dbConnection_Title";
			this.ResumeLayout(false);
		}

		#endregion

		#region Control Events

		private void okButton_Click( object sender, System.EventArgs e ) {
			// DialogResult is set only on success, so a failed try leaves the fields open for
			// correction.
			if( SaveConnection() ) {
				this.DialogResult = DialogResult.OK;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Fills the fields from a connection string; an unreadable one leaves the defaults.
		/// </summary>
		private void ShowConnectionString( string conString ) {
			// Null or empty keeps the designer defaults in every field.
			if( string.IsNullOrEmpty( conString ) ) {
				return;
			}
			try {
				// A string the builder rejects with ArgumentException throws here, before any
				// field changes, so the fields keep their previous values.
				NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder( conString );
				serverTextBox.Text = builder.Host;
				portTextBox.Text = builder.Port.ToString();
				databaseTextBox.Text = builder.Database;
				userTextBox.Text = builder.Username;
				passwordTextBox.Text = builder.Password;
			}
			catch( ArgumentException ) {
			}
		}

		/// <summary>
		/// The connection string the fields give.
		/// </summary>
		internal string BuildConnectionString() {
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
			builder.Host = serverTextBox.Text.Trim();
			// A port of " 5432 " trims to 5432. Text such as "abc" or "99999999999" throws here,
			// and SaveConnection treats that as a failed connection.
			builder.Port = int.Parse( portTextBox.Text.Trim() );
			builder.Database = databaseTextBox.Text.Trim();
			builder.Username = userTextBox.Text.Trim();
			// The password is not trimmed, so leading and trailing spaces stay part of it.
			builder.Password = passwordTextBox.Text;
			return builder.ConnectionString;
		}

		/// <summary>
		/// Tries the connection the fields give; when it works, takes it into the settings, saves
		/// them unless DoNotSerialize, offers to create a user when asked to, and returns true.
		/// </summary>
		internal bool SaveConnection() {
			string conString;
			try {
				conString = BuildConnectionString();
			}
			catch( Exception ) {
				conString = null;
			}
			// A port that cannot be parsed and a connection that cannot be made get the same
			// message.
			if( conString == null || !new OnTimeDatabase( conString ).CanConnect() ) {
				MessageBox.Show( _rm.GetString( "dbConnection_Error_Connect" ), _rm.GetString( "dbConnection_Error" ) );
				return false;
			}

			// The in-memory settings keep the new string even when saving fails below and false is
			// returned.
			_settings.ConString = conString;
			if( !_doNotSerialize ) {
				try {
					_settings.Serialize( _settingsPath );
				}
				catch( Exception ) {
					MessageBox.Show( String.Format( _rm.GetString( "dbConnection_Error_SaveSettings" ), _settingsPath ), _rm.GetString( "dbConnection_Error" ) );
					return false;
				}
			}

			// The user offer comes after saving, and its outcome never changes the true result.
			if( _askToCreateUser ) {
				OfferWindowsUser( conString );
			}
			return true;
		}

		/// <summary>
		/// When the database has the schema but no user for this Windows login, asks whether to
		/// create one that signs in with Windows.
		/// </summary>
		private void OfferWindowsUser( string conString ) {
			string windowsId = Environment.UserDomainName + "\\" + Environment.UserName;
			try {
				Users users = new Users( conString );
				// A database version of 0, or a user already linked to this login, ends the offer
				// without a prompt.
				if( new OnTimeDatabase( conString ).GetDatabaseVersion() == 0 || users.GetByWindowsId( windowsId ) != null ) {
					return;
				}
				if( MessageBox.Show( String.Format( _rm.GetString( "dbConnection_CreateUserMessage" ), windowsId ), _rm.GetString( "dbConnection_CreateUser" ), MessageBoxButtons.YesNo ) == DialogResult.Yes ) {
					User user = new User();
					// The login id is stored lower-cased, which matches the lower-cased lookup
					// LoginForm.SignIn uses.
					user.LoginId = Environment.UserName.ToLower();
					user.WindowsId = windowsId;
					user.FirstName = Environment.UserName;
					user.UseWindowsAuth = true;
					users.AddUser( user );
				}
			}
			catch( Exception e ) {
				// Any failure here is only shown; the connection has already been accepted.
				MessageBox.Show( e.Message, _rm.GetString( "dbConnection_CreateUser" ) );
			}
		}

		#endregion
	}
}
