/*
 * Windows Forms tool that points at a web application's install folder and edits the settings kept
 * there. Only the folder group is enabled at first; GetSettings reads or creates ontime.config in
 * that folder, stores the AppSettings object in the AppDomain under "AppSettings" and sets
 * settingsLoaded, so RefreshView enables the configuration group and Save instead. The database,
 * activation and save handlers all read that shared slot and write back through SaveSettings,
 * which also updates web.config's timestamp and records the folder in WebConfigSettings. The first
 * command-line argument, kept in appString, picks which remembered folder is shown, and the value
 * "Enterprise" changes some texts and options.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Diagnostics;

using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;
using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;


namespace Telrino.OnTimeWebConfig {
	public class mainForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.Button manageDatabaseButton;
		private System.Windows.Forms.Button activateButton;
		private System.Windows.Forms.Button exitButton;
		private System.Windows.Forms.CheckBox showLoginInfoCheckBox;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.TextBox pathTextBox;
		private System.Windows.Forms.Button loadSettingsButton;
		private System.Windows.Forms.GroupBox changeSettingsGroupBox;
		private System.Windows.Forms.GroupBox loadSettingsGroupBox;
		private System.Windows.Forms.LinkLabel visitTelrinoLinkLabel;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Button helpButton;

		/// <summary>
		/// Set only by the checkbox click and cleared by loading or saving; exit asks for
		/// confirmation only while it is true.
		/// </summary>
		private bool settingsChanged;
		/// <summary>
		/// Set by a successful GetSettings and not reset in this form; RefreshView uses it to
		/// choose which controls are enabled.
		/// </summary>
		private bool settingsLoaded;

		/// <summary>
		/// Required designer variable
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Localized strings are fetched with keys lacking the "res_" prefix that the designer
		/// texts carry.
		/// </summary>
		private System.Resources.ResourceManager _rm = null;

		#endregion

		#region Constructor / Destructor

		/// <summary>
		/// Default Constructor
		/// </summary>
		public mainForm() {
			InitializeComponent();

			this.settingsChanged = false;
			this.settingsLoaded = false;
			this._rm = new ResourceManager("Telrino.OnTimeWebConfig.OnTimeWebConfig", System.Reflection.Assembly.GetExecutingAssembly() );
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion


		#region Designer Generated Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(mainForm));
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.manageDatabaseButton = new System.Windows.Forms.Button();
			this.activateButton = new System.Windows.Forms.Button();
			this.changeSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.visitTelrinoLinkLabel = new System.Windows.Forms.LinkLabel();
			this.showLoginInfoCheckBox = new System.Windows.Forms.CheckBox();
			this.exitButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.loadSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.loadSettingsButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.browseButton = new System.Windows.Forms.Button();
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.helpButton = new System.Windows.Forms.Button();
			this.changeSettingsGroupBox.SuspendLayout();
			this.loadSettingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// openFileDialog
			// 
			this.openFileDialog.CheckFileExists = false;
			// 
			// manageDatabaseButton
			// 
			this.manageDatabaseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.manageDatabaseButton.Location = new System.Drawing.Point(16, 24);
			this.manageDatabaseButton.Name = "manageDatabaseButton";
			this.manageDatabaseButton.Size = new System.Drawing.Size(328, 23);
			this.manageDatabaseButton.TabIndex = 3;
			this.manageDatabaseButton.Text = "res_webConfig_ManageDatabase";
			this.manageDatabaseButton.Click += new System.EventHandler(this.manageDatabaseButton_Click);
			// 
			// activateButton
			// 
			this.activateButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.activateButton.Location = new System.Drawing.Point(16, 56);
			this.activateButton.Name = "activateButton";
			this.activateButton.Size = new System.Drawing.Size(328, 23);
			this.activateButton.TabIndex = 3;
			this.activateButton.Text = "res_webConfig_Activate";
			this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
			// 
			// changeSettingsGroupBox
			// 
			this.changeSettingsGroupBox.Controls.Add(this.visitTelrinoLinkLabel);
			this.changeSettingsGroupBox.Controls.Add(this.showLoginInfoCheckBox);
			this.changeSettingsGroupBox.Controls.Add(this.manageDatabaseButton);
			this.changeSettingsGroupBox.Controls.Add(this.activateButton);
			this.changeSettingsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.changeSettingsGroupBox.Location = new System.Drawing.Point(12, 124);
			this.changeSettingsGroupBox.Name = "changeSettingsGroupBox";
			this.changeSettingsGroupBox.Size = new System.Drawing.Size(352, 136);
			this.changeSettingsGroupBox.TabIndex = 4;
			this.changeSettingsGroupBox.TabStop = false;
			this.changeSettingsGroupBox.Text = "res_webConfig_ConfigurationGroup";
			// 
			// visitTelrinoLinkLabel
			// 
			this.visitTelrinoLinkLabel.Location = new System.Drawing.Point(16, 112);
			this.visitTelrinoLinkLabel.Name = "visitTelrinoLinkLabel";
			this.visitTelrinoLinkLabel.Size = new System.Drawing.Size(328, 16);
			this.visitTelrinoLinkLabel.TabIndex = 5;
			this.visitTelrinoLinkLabel.TabStop = true;
			this.visitTelrinoLinkLabel.Text = "res_webConfig_TelrinoUrl";
			this.visitTelrinoLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.visitTelrinoLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.visitTelrinoLinkLabel_LinkClicked);
			// 
			// showLoginInfoCheckBox
			// 
			this.showLoginInfoCheckBox.Location = new System.Drawing.Point(16, 84);
			this.showLoginInfoCheckBox.Name = "showLoginInfoCheckBox";
			this.showLoginInfoCheckBox.Size = new System.Drawing.Size(328, 24);
			this.showLoginInfoCheckBox.TabIndex = 4;
			this.showLoginInfoCheckBox.Text = "res_webConfig_ShowLearnLink";
			this.showLoginInfoCheckBox.Click += new System.EventHandler(this.showLoginInfoCheckBox_Click);
			// 
			// exitButton
			// 
			this.exitButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.exitButton.Location = new System.Drawing.Point(292, 268);
			this.exitButton.Name = "exitButton";
			this.exitButton.Size = new System.Drawing.Size(72, 23);
			this.exitButton.TabIndex = 5;
			this.exitButton.Text = "res_webConfig_Exit";
			this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.saveButton.Location = new System.Drawing.Point(192, 268);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(88, 23);
			this.saveButton.TabIndex = 5;
			this.saveButton.Text = "res_webConfig_SaveSettings";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// loadSettingsGroupBox
			// 
			this.loadSettingsGroupBox.Controls.Add(this.loadSettingsButton);
			this.loadSettingsGroupBox.Controls.Add(this.label1);
			this.loadSettingsGroupBox.Controls.Add(this.browseButton);
			this.loadSettingsGroupBox.Controls.Add(this.pathTextBox);
			this.loadSettingsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.loadSettingsGroupBox.Location = new System.Drawing.Point(12, 8);
			this.loadSettingsGroupBox.Name = "loadSettingsGroupBox";
			this.loadSettingsGroupBox.Size = new System.Drawing.Size(352, 108);
			this.loadSettingsGroupBox.TabIndex = 6;
			this.loadSettingsGroupBox.TabStop = false;
			this.loadSettingsGroupBox.Text = "res_webConfig_LocationGroup";
			// 
			// loadSettingsButton
			// 
			this.loadSettingsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.loadSettingsButton.Location = new System.Drawing.Point(132, 72);
			this.loadSettingsButton.Name = "loadSettingsButton";
			this.loadSettingsButton.Size = new System.Drawing.Size(88, 23);
			this.loadSettingsButton.TabIndex = 10;
			this.loadSettingsButton.Text = "res_webConfig_LoadSettings";
			this.loadSettingsButton.Click += new System.EventHandler(this.loadSettingsButton_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(180, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "res_webConfig_Location";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// browseButton
			// 
			this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.browseButton.Location = new System.Drawing.Point(264, 40);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 20);
			this.browseButton.TabIndex = 9;
			this.browseButton.Text = "res_webConfig_Browse";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// pathTextBox
			// 
			this.pathTextBox.Location = new System.Drawing.Point(12, 40);
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.Size = new System.Drawing.Size(248, 20);
			this.pathTextBox.TabIndex = 8;
			this.pathTextBox.Text = "";
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			// 
			// helpButton
			// 
			this.helpButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.helpButton.Location = new System.Drawing.Point(12, 268);
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size(72, 23);
			this.helpButton.TabIndex = 5;
			this.helpButton.Text = "res_webConfig_Help";
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// mainForm
			// 
			this.AcceptButton = this.saveButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(376, 296);
			this.Controls.Add(this.loadSettingsGroupBox);
			this.Controls.Add(this.exitButton);
			this.Controls.Add(this.changeSettingsGroupBox);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "mainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "res_webConfig_Title";
			this.Load += new System.EventHandler(this.mainForm_Load);
			this.changeSettingsGroupBox.ResumeLayout(false);
			this.loadSettingsGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		#region Main

		[STAThread]
		static void Main( string[] args ) {
            Application.EnableVisualStyles();
		    Application.DoEvents();

			// appString must be set before the form exists, because Load, Localize and RefreshView
			// read it; with no arguments it stays "".
			if( args.Length > 0 ) {
				appString = args[0];
			}

			Application.Run( new mainForm() );
		}
		#endregion

		#region Control Events
		private void mainForm_Load(object sender, System.EventArgs e) {
			helpButton.Visible = File.Exists( Utils.GetWinAppPath() + OnTimeConstants.HelpFileAdministratorGuide );

			// Deserialize returns defaults rather than null on failure, so obj is usable; the
			// legacy WebInstallPath is shown unless appString names an entry that exists.
			WebConfigSettings obj = WebConfigSettings.Deserialize();
			pathTextBox.Text = obj.WebInstallPath;

			if( appString.Length > 0 ) {
				string path = obj.GetInstallPath( appString );
				if( path != null ) {
					pathTextBox.Text = path;
				}
			}

			// Localization runs before RefreshView, which only sets enabled and visible states.
			Localize();
			RefreshView();
		}

		private void Localize() {
            Utils.LocalizeControls(this, this._rm, "res_");

			// Enterprise texts are set after the general pass so they are the final title and
			// group caption.
			if( appString == "Enterprise" ) {
				this.Text = _rm.GetString( "webConfig_Title_Enterprise" );
				changeSettingsGroupBox.Text = _rm.GetString( "webConfig_ConfigurationGroup_Enterprise" );
			}

			string versionString = Utils.GetAssemblyVersion(Assembly.GetExecutingAssembly());
			// Version added only when non-empty, e.g. "2.1" gives the title followed by "
			// (v2.1)".
			if( versionString.Length > 0 ) {
				this.Text += "  (v" + versionString + ")";
			}
		}

		private void RefreshView() {
			// Exactly one of the load group, or the configuration group plus Save, is enabled at a
			// time.
			if( this.settingsLoaded ) {
				this.changeSettingsGroupBox.Enabled = true;
				this.saveButton.Enabled = true;
				this.loadSettingsGroupBox.Enabled = false;
			}
			else {
				this.changeSettingsGroupBox.Enabled = false;
				this.saveButton.Enabled = false;
				this.loadSettingsGroupBox.Enabled = true;
			}

			if( appString == "Enterprise" ) {
				showLoginInfoCheckBox.Visible = false;
			}

			// Activate is enabled only when shared settings exist with a non-empty connection
			// string; any exception, such as the cast failing, leaves the button unchanged.
			try {
				AppSettings _settings = (AppSettings)AppDomain.CurrentDomain.GetData( "AppSettings" );
				if( ( _settings != null ) && ( _settings.ConString.Length > 0 ) ) {
					this.activateButton.Enabled = true;
				}
				else {
					this.activateButton.Enabled = false;
				}
			}
			catch {}
		}

		private void browseButton_Click(object sender, System.EventArgs e) {
			this.folderBrowserDialog1.SelectedPath = this.pathTextBox.Text;
			// If ShowDialog throws InvalidOperationException, the preselected path is cleared and
			// the dialog is shown again; the text box then takes SelectedPath whichever way the
			// dialog closed.
			try {
				this.folderBrowserDialog1.ShowDialog();
			}
			catch( InvalidOperationException ) {
				this.folderBrowserDialog1.SelectedPath = "";
				this.folderBrowserDialog1.ShowDialog();
			}

			this.pathTextBox.Text = this.folderBrowserDialog1.SelectedPath;
		}

		private void exitButton_Click(object sender, System.EventArgs e) {
			if( this.settingsChanged ) {
				if( MessageBox.Show( _rm.GetString( "webConfig_Message_ConfirmExitMessage" ), _rm.GetString( "webConfig_Message_ConfirmExit" ), MessageBoxButtons.YesNo ) == DialogResult.Yes ) {
					Application.Exit();
				}
			}
			else {
				Application.Exit();
			}
		}
	
		private void showLoginInfoCheckBox_Click(object sender, System.EventArgs e) {
			settingsChanged = true;
		}

		private void loadSettingsButton_Click(object sender, System.EventArgs e) {
			GetSettings();
		}
		
		private void visitTelrinoLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			try {
				System.Diagnostics.Process.Start( "http://www.vendor.example" );
			}
			catch {}		
		}

		private void saveButton_Click(object sender, System.EventArgs e) {
			SaveSettings();
			MessageBox.Show( _rm.GetString( "webConfig_Message_SaveSuccessMessage" ), _rm.GetString( "webConfig_Message_SaveSuccess" ) );
		}

		private void manageDatabaseButton_Click(object sender, System.EventArgs e) {
            // Reloads from the folder first so the shared slot matches the files; on a folder
            // error GetSettings returns without changing the slot.
            GetSettings();

			AppSettings _settings = (AppSettings)AppDomain.CurrentDomain.GetData( "AppSettings" );
			DatabaseConnectionForm form = new DatabaseConnectionForm();
			form.Settings = _settings;
			form.SettingsPath = this.pathTextBox.Text + "\\ontime.config";
			form.AskToCreateUser = false;
			form.IsEnterprise = ( appString == "Enterprise" );

			// On OK the edited object is stored back, and it is saved and Activate enabled only if
			// the database version check passes.
			if( form.ShowDialog() == DialogResult.OK ) {
				AppDomain.CurrentDomain.SetData( "AppSettings", _settings );
				OnTimeDatabase db = new OnTimeDatabase( _settings.ConString );
				if( VerifyDatabaseVersion( db ) ) {
					SaveSettings();
					this.activateButton.Enabled = true;
				}
				else {
					this.activateButton.Enabled = false;
				}
			}
		}

		private void activateButton_Click(object sender, System.EventArgs e) {
			GetSettings();

			AppSettings _settings = (AppSettings)AppDomain.CurrentDomain.GetData( "AppSettings" );
			ProductActivationForm form = new ProductActivationForm();
			form.Settings = _settings;
			form.ProductToActivate = ValidProducts.OnTimeWeb;

			if( form.ShowDialog() == DialogResult.OK ) {
				// Activation results are written to the folder's settings only after the dialog
				// returns OK.
				AppDomain.CurrentDomain.SetData( "AppSettings", _settings );
				SaveSettings();
			}
		}

		private void helpButton_Click(object sender, System.EventArgs e) {
			try {
				if( File.Exists( Utils.GetWinAppPath() + OnTimeConstants.HelpFileAdministratorGuide ) ) {
					Process.Start( Utils.GetWinAppPath() + OnTimeConstants.HelpFileAdministratorGuide );
				}
			}
			catch {
			}
		}
	
		#endregion

		#region Methods


		/// <summary>
		/// Three outcomes: missing directory gives an error; no ontime.config but a web.config
		/// present writes a new default AppSettings as ontime.config; neither file gives an
		/// invalid-folder error. Both error paths return leaving all state unchanged.
		/// </summary>
		private void GetSettings() {
			if(!Directory.Exists(this.pathTextBox.Text)) {
				MessageBox.Show( _rm.GetString( "webConfig_Error_DirectoryNotFound" ), _rm.GetString( "webConfig_Error" ) );
				return;
			}

			AppSettings settings;

			string configFileName = this.pathTextBox.Text + "\\ontime.config";
			if( !File.Exists( configFileName ) ) {
				if( File.Exists( this.pathTextBox.Text + "\\web.config" ) ) {
					settings = new AppSettings();
					settings.Serialize( configFileName );
				}
				else {
					MessageBox.Show( _rm.GetString( "webConfig_Error_InvalidFolder" ), _rm.GetString( "webConfig_Error" ) );
					return;
				}
			}
			else {
				settings = AppSettings.Deserialize( configFileName );
			}
			// The AppDomain slot is how the other handlers share this one settings object.
			AppDomain.CurrentDomain.SetData( "AppSettings", settings );

			this.showLoginInfoCheckBox.Checked = settings.ShowLoginInfo;
			
			this.settingsLoaded = true;
			this.settingsChanged = false;
			RefreshView();
		}

		private void SaveSettings() {
			AppSettings settings = (AppSettings)AppDomain.CurrentDomain.GetData( "AppSettings" );
			settings.ShowLoginInfo = showLoginInfoCheckBox.Checked;

			string configFileName = this.pathTextBox.Text + "\\ontime.config";
			// A failed write shows an error, but the web.config touch and folder recording below
			// still run.
			try {
				settings.Serialize( configFileName );
			}
			catch {
				MessageBox.Show( _rm.GetString( "webConfig_Error_SaveSettings" ), _rm.GetString( "webConfig_Error" ) );
			}

			try {
				// The whole path is lower-cased before Replace, e.g. "C:\Web\ontime.config"
				// becomes "c:\web\web.config"; a missing web.config makes SetLastWriteTime throw,
				// which is ignored.
				string webConfigFileName = configFileName.ToLower().Replace( "ontime.config", "web.config" );
				File.SetLastWriteTime( webConfigFileName, DateTime.Now );
			}
			catch {
			}

			WebConfigSettings obj = WebConfigSettings.Deserialize();
			// The folder is remembered under the appString key, or in the legacy WebInstallPath
			// when no argument was given.
			if( appString.Length > 0 ) {
				obj.SetInstallPath( appString, this.pathTextBox.Text );
			}
			else {
				obj.WebInstallPath = this.pathTextBox.Text;
			}
			obj.Serialize();

			this.settingsChanged = false;
		}

		/// <summary>
		/// Returns true when the version equals the current one; when lower, the upgrade wizard
		/// runs and only a Yes result returns true; when higher, it is accepted only if the
		/// database's minimum web product version is at most the current one. Read failures show a
		/// message and return false.
		/// </summary>
		private bool VerifyDatabaseVersion( OnTimeDatabase onTimeDb ) {
			int dbVersion;

			try {
				dbVersion = onTimeDb.GetDatabaseVersion();
			}
			catch( SqlPermissionDeniedException ) {
				MessageBox.Show( _rm.GetString( "webConfig_Error_SqlPermissionDeniedMessage" ), _rm.GetString( "webConfig_Error_SqlPermissionDenied" ) );
				return false;
			}
			catch( Exception ) {
				MessageBox.Show( _rm.GetString( "webConfig_Error_SqlErrorMessage" ), _rm.GetString( "webConfig_Error" ) );
				return false;
			}

			if( dbVersion < OnTimeConstants.CurrentWebDBVersion ) {
				UpgradeDbWizard wizard = new UpgradeDbWizard();
				wizard.Database = onTimeDb;
				if( wizard.ShowDialog() == DialogResult.Yes ) {
					return true;
				}
				else {
					return false;
				}

			}
			else if( dbVersion > OnTimeConstants.CurrentWebDBVersion ) {
				MinProductVersions productVersions = onTimeDb.GetMinProductVersions();
				if( ( productVersions != null ) && ( productVersions.MinOnTimeWebVersion <= OnTimeConstants.CurrentWebProductVersion ) ) {
					return true;
				}
				else {
					MessageBox.Show( _rm.GetString( "webConfig_Error_NewerDatabase" ), _rm.GetString( "webConfig_Error" ) );
					return false;
				}
			}

			return true;
		}
		#endregion

		#region Private Data Members
		/// <summary>
		/// Static so Main can set it before any form instance exists.
		/// </summary>
		static private string appString = "";
		#endregion
	}
}
