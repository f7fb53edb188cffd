/*
 * A modal sign-in dialog. The caller sets Settings, which must carry ConString, and may set
 * SettingsPath, then shows the dialog and reads CurrentUser after OK. OK passes the typed texts to
 * SignIn. On success, SignIn sets CurrentUser and stores the trimmed id as LastLoginId so the next
 * dialog starts with it.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;

namespace Telrino.OnTimeConfiguration {
	/// <summary>
	/// Signs a user in with login id and password against the users of the settings' database.
	/// Returns OK with CurrentUser set; the login id is remembered in the settings (saved to
	/// SettingsPath) and offered next time.
	/// </summary>
	public class LoginForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.Label loginIdLabel;
		private System.Windows.Forms.TextBox loginIdTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		private System.ComponentModel.Container components = null;
		private ResourceManager _rm;
		private AppSettings _settings;
		private string _settingsPath;
		private User _currentUser;

		#endregion

		#region Constructor / Destructor

		public LoginForm() {
			InitializeComponent();
			_rm = ConfigurationResources.Manager;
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
		/// The settings naming the database; they keep the last login id.
		/// </summary>
		public AppSettings Settings {
			set {
				_settings = value;
				// The last id is pre-filled, so only the password needs typing.
				loginIdTextBox.Text = value.LastLoginId;
			}
		}

		/// <summary>
		/// Where the settings are saved after a sign-in; null or "" saves nothing.
		/// </summary>
		public string SettingsPath {
			set { _settingsPath = value; }
		}

		/// <summary>
		/// The user who signed in; null before.
		/// </summary>
		public User CurrentUser {
			get { return _currentUser; }
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.loginIdLabel = new System.Windows.Forms.Label();
			this.loginIdTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// loginIdLabel
			// 
			this.loginIdLabel.Location = new System.Drawing.Point(12, 15);
			this.loginIdLabel.Name = "loginIdLabel";
			this.loginIdLabel.Size = new System.Drawing.Size(90, 16);
			this.loginIdLabel.Text = "res_login_LoginId";
			// 
			// loginIdTextBox
			// 
			this.loginIdTextBox.Location = new System.Drawing.Point(106, 12);
			this.loginIdTextBox.Name = "loginIdTextBox";
			this.loginIdTextBox.Size = new System.Drawing.Size(180, 20);
			this.loginIdTextBox.TabIndex = 0;
			this.loginIdTextBox.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(12, 41);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(90, 16);
			this.passwordLabel.Text = "res_login_Password";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(106, 38);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(180, 20);
			this.passwordTextBox.TabIndex = 1;
			this.passwordTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(130, 72);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "res_login_OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(211, 72);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "res_login_Cancel";
			// 
			// LoginForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(298, 107);
			this.Controls.Add(this.loginIdLabel);
			this.Controls.Add(this.loginIdTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "res_login_Title";
			this.ResumeLayout(false);
		}

		#endregion

		#region Control Events

		private void okButton_Click( object sender, System.EventArgs e ) {
			// On failure SignIn has already shown why, and the dialog stays open.
			if( SignIn( loginIdTextBox.Text, passwordTextBox.Text ) ) {
				this.DialogResult = DialogResult.OK;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Signs in an active user whose password matches and who does not sign in with Windows.
		/// Otherwise the reason is shown and false returned.
		/// </summary>
		internal bool SignIn( string loginId, string password ) {
			User user;
			try {
				// The id is trimmed and lower-cased, so " Ann" and "ann" find the same user. A
				// failing database shows its exception message instead.
				user = new Users( _settings.ConString ).GetByLoginId( loginId.Trim().ToLower() );
			}
			catch( Exception e ) {
				MessageBox.Show( String.Format( _rm.GetString( "login_Error_Database" ), e.Message ), _rm.GetString( "login_Error" ) );
				return false;
			}
			// Users who sign in with Windows are refused here even with a matching password. The
			// stored password is compared with Security.ComputeHash of the typed one. Every
			// refusal shows the same message.
			if( user == null || !user.IsActive || user.UseWindowsAuth || user.Password != Security.ComputeHash( password ) ) {
				MessageBox.Show( _rm.GetString( "login_Invalid" ), _rm.GetString( "login_Error" ) );
				return false;
			}

			_currentUser = user;
			// The trimmed id keeps its case as typed, although the lookup lower-cases it.
			_settings.LastLoginId = loginId.Trim();
			if( !string.IsNullOrEmpty( _settingsPath ) ) {
				try {
					// A failed save is ignored, and the sign-in still succeeds.
					_settings.Serialize( _settingsPath );
				}
				catch( Exception ) {
				}
			}
			return true;
		}

		#endregion
	}
}
