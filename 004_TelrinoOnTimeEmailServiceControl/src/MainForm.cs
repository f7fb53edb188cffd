/*
 * Runs a tray-resident controller for a Windows email service, with a main window of buttons and a
 * tray menu for the same actions. The constructor is a chain of startup gates, and any failed gate
 * ends the process. It loads settings from a config file next to the executable, checks the
 * database connection, requires an admin login, checks the database schema version and checks the
 * minimum client version. It then binds a ServiceController to the local service and starts a
 * five-second polling timer that keeps the buttons, menu items, status label and tray text in step
 * with the service state. Buttons and menu items share the StartService, StopService, ManageDB and
 * ManageEmailAccounts methods. Closing the window only minimizes it to the tray, unless WndProc
 * has seen a session-end or quit message.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Resources;
using System.Data.SqlClient;
using System.Runtime;
using Telrino.OnTime;
using Telrino.OnTime.DataLayer;
using Telrino.OnTimeConfiguration;
using Telrino.OnTime.Settings;
using Telrino.OnTimeWinControls;
using Telrino.Common.Utilities;
using Telrino.Common.ExceptionManagement;

namespace Telrino.OnTime.EmailServiceController
{
	#region enumerators
	/// <summary>
	/// Values mirror the Win32 ShowWindow command codes, so several names share a value, e.g.
	/// SW_NORMAL and SW_SHOWNORMAL are both 1, and SW_MAX equals SW_FORCEMINIMIZE at 11.
	/// </summary>
	internal enum ShowWindowConstants
	{
		SW_HIDE             =    0,
		SW_SHOWNORMAL       =    1,
		SW_NORMAL           =    1,
		SW_SHOWMINIMIZED    =    2,
		SW_SHOWMAXIMIZED    =    3,
		SW_MAXIMIZE         =    3,
		SW_SHOWNOACTIVATE   =    4,
		SW_SHOW             =    5,
		SW_MINIMIZE         =    6,
		SW_SHOWMINNOACTIVE  =    7,
		SW_SHOWNA           =    8,
		SW_RESTORE          =    9,
		SW_SHOWDEFAULT      =   10,
		SW_FORCEMINIMIZE    =   11,
		SW_MAX              =   11    
	}

	#endregion


	/// <summary>
	/// Form for the EmailContollerService
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region private variables

		/// <summary>
		/// Custom command code sent through ServiceController.ExecuteCommand after database or
		/// account changes; Windows accepts custom service commands only in the 128–255 range, and
		/// 131 lies inside it.
		/// </summary>
		private const int FLUSH_ACCOUNTINFO_COMMAND = 131;

		/// <summary>
		/// Win32 message IDs checked in WndProc; receiving any of them sets _systemClosing so that
		/// MainForm_Closing lets the close go ahead.
		/// </summary>
		private const int WM_ENDSESSION = 0X0016;
		private const int WM_QUERYENDSESSION = 0X0011;
		private const int WM_QUIT = 0X0012;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.GroupBox mainGroupBox;
		private System.Windows.Forms.Button startServiceButton;
		private System.Windows.Forms.Button emailAccountsButton;
		private System.Windows.Forms.Button manageDBButton;
		private System.Windows.Forms.Button stopServiceButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label serviceStatusLabel;
		private System.Resources.ResourceManager _rm;
		private string machineName;
		private string serviceName;
		private Telrino.OnTime.Settings.AppSettings _settings;
		private string _settingsPath;
		/// <summary>
		/// Stays null when FindService fails; every method that uses it checks for null first.
		/// </summary>
		private ServiceController sc;
		private System.Windows.Forms.Timer pollingTimer;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.MenuItem startServiceMenuItem;
		private System.Windows.Forms.MenuItem stopServiceMenuItem;
		private System.Windows.Forms.MenuItem manageDBMenuItem;
		private System.Windows.Forms.MenuItem manageAccountsMenuItem;
		private System.Windows.Forms.MenuItem exitMenuItem;
		/// <summary>
		/// Set only by DoLogin after the login dialog returns OK.
		/// </summary>
		User _currentUser=null;
		/// <summary>
		/// False for closes the user starts, which MainForm_Closing turns into a minimize; only
		/// WndProc sets it to true.
		/// </summary>
		private bool _systemClosing = false;

		#endregion

		#region private methods and events

		/// <summary>
		/// Constructor for the MainForm class
		/// </summary>
		public MainForm()
		{			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Builds the config path from the executing assembly's directory; TrimEnd stops a
			// doubled backslash if the directory already ends with one.
			_settingsPath = _settingsPath.TrimEnd('\\') + "\\ontime.config";
			// Settings must load first, because their ConString drives every check below.
			_settings = AppSettings.Deserialize(_settingsPath);
			// Keeps the tray icon hidden while the startup dialogs run; it is shown again only
			// after the login and version gates pass.
			notifyIcon1.Visible = false;		
			// Check for problems in the connection strings
			OnTimeDatabase database = new OnTimeDatabase(_settings.ConString);
			// On a failed connection the user gets the connection dialog; cancelling it, or a
			// version check that still fails, ends the process with exit code 0. At this point sc
			// is still null, so ManageDB sends no flush command.
			if(!database.CanConnect())
			{
				if(!ManageDB())
				{					
					Environment.Exit(0);
				}
			}

			// Set the connection string for the exception publisher
			ExceptionPublisher.ConnectionString = _settings.ConString;

			//Set some variables to indicate to others logging in that this is a service
			AppDomain.CurrentDomain.SetData("AppSettings",_settings);

			// Check for correct login
			if(!DoLogin())
				Environment.Exit(0);

			// Verify current database has all version updates
			if(!VerifyDatabaseVersion())
			{
				// Runs even when ManageDB above has already verified the version; a failure here
				// reopens the connection dialog as a second chance.
				if(!ManageDB())
				{					
					Environment.Exit(0 );
				}
			}

			notifyIcon1.Visible = true;

			// Localize the form
			_rm = new ResourceManager("Telrino.OnTime.EmailServiceController.EmailServiceControllerStrings", Assembly.GetExecutingAssembly());

			// Rejects this build when the database's minimum email service version is newer than
			// the compiled constant; Environment.Exit is what ends the process, since no message
			// loop is running yet.
			MinProductVersions minVersions = new OnTimeDatabase(_settings.ConString).GetMinProductVersions();
			if(minVersions.MinEmailServiceVersion > OnTimeConstants.CurrentEmailServiceVersion)
			{
				MessageBox.Show(_rm.GetString("invalidClientVersion"), _rm.GetString("error_Header"));
				Application.Exit();				
				Environment.Exit(0);
			}

			this.StartPosition = FormStartPosition.CenterScreen;
			CenterToScreen();
			// Must follow the creation of _rm above, because Localize reads every "res_"-prefixed
			// text through it.
			Localize();
			// Find the Email service
			FindService();
			// FindService must run first, because UpdateServiceStatus does nothing while sc is
			// null.
			UpdateServiceStatus();
		}

		/// <summary>
		/// tries to find the email service on the current machine
		/// </summary>
		private void FindService()
		{
			// The service name is fixed and the machine is always the local one.
			serviceName = "OnTimeEmailService";
			machineName  = System.Environment.MachineName;
			sc = null;
			try
			{
				sc = new ServiceController(serviceName, machineName);
				sc.Refresh();
				// Reading Status queries the service control manager, so a missing service throws
				// here and the polling timer is never started.
				string State = sc.Status.ToString();
				pollingTimer.Start();
					
			}
			catch (InvalidOperationException ioe)
			{
				// Publish the exception so the user can write support tickets with
				// good data
				ExceptionManager.Publish(ioe);
				// Safe to use _rm here because the constructor creates it before calling
				// FindService.
				MessageBox.Show(string.Format(_rm.GetString("error_noService"), serviceName, machineName), _rm.GetString("error_Header"));
				serviceStatusLabel.Text = _rm.GetString("service_Status_NotFound");				
				sc = null;
			}
			catch (Exception e)
			{
				// Publish the exception so the user can write support tickets with
				// good data
				ExceptionManager.Publish(e);
				// Any other failure shows only the exception type name to the user.
				MessageBox.Show(e.GetType().ToString());				
				sc = null;
			}
		}

		/// <summary>
		/// Manages the database: Checks connection strings to determine if they are valid, and allows updates
		/// </summary>
		/// <returns></returns>
		private bool ManageDB()
		{
			DatabaseConnectionForm connectionForm = new DatabaseConnectionForm();
			connectionForm.Settings = _settings;
			connectionForm.SettingsPath = _settingsPath;
			connectionForm.DoNotSerialize = false;
			DialogResult result = connectionForm.ShowDialog();	

			// Only the OK path re-checks anything: it tells a running service to flush its account
			// data and then returns the version check result. Cancel returns false without
			// checking.
			if(result == DialogResult.OK)
			{
				//Flush off the AccountInfo in the service
				if(sc != null && sc.Status == ServiceControllerStatus.Running)
				{
					sc.ExecuteCommand(FLUSH_ACCOUNTINFO_COMMAND);
				}
				return VerifyDatabaseVersion();
			}
			return false;
		}

		/// <summary>
		/// Checks the version in the current database to determine if it is out of date or not
		/// </summary>
		/// <returns>TRUE if database version is current, False otherwise</returns>
		private bool VerifyDatabaseVersion()
		{
			OnTimeDatabase database = new OnTimeDatabase(_settings.ConString);
			
			int databaseVersion;

			// Error texts come from the resources of the win-controls assembly, found through the
			// FieldSelectionControl type.
			ResourceManager winControlsRm = new ResourceManager("Telrino.OnTimeWinControls.OnTimeWinControls", Assembly.GetAssembly(typeof(FieldSelectionControl)));

			try 
			{
				// Any failure to read the version yields false, with a separate message for SQL
				// permission denial.
				databaseVersion = database.GetDatabaseVersion();
			}
			catch(SqlPermissionDeniedException)
			{
				MessageBox.Show(winControlsRm.GetString("application_Error_SqlPermissionDeniedMessage"), winControlsRm.GetString("application_Error_SqlPermissionDenied"));
				return false;
			}
			catch(Exception)
			{
				MessageBox.Show(winControlsRm.GetString("application_Error_UnknownDBVersionMessage"), winControlsRm.GetString("application_Error_UnknownDBVersion"));
				return false;
			}

			// Three outcomes. With the constant at 5, a database at 4 opens the upgrade wizard,
			// which must return Yes; a database at 6 passes only if its stored minimum is 5 or
			// lower; a database at 5 falls through to true.
			if(databaseVersion < OnTimeConstants.CurrentEmailServiceDBVersion)
			{

				// Upgrade database
				UpgradeDbWizard upgradeWizard = new UpgradeDbWizard();
				upgradeWizard.Database = database;
				DialogResult result = upgradeWizard.ShowDialog();
				if(result != DialogResult.Yes)
				{
					return false;
				}

			}
			else if(databaseVersion > OnTimeConstants.CurrentEmailServiceDBVersion)
			{
				// check client min version
				MinProductVersions minVersions = database.GetMinProductVersions();
				// A null minVersions falls through to the upgrade-needed message and returns
				// false.
				if(minVersions != null && minVersions.MinEmailServiceVersion <= OnTimeConstants.CurrentEmailServiceDBVersion)
				{
					return true;
				}

				MessageBox.Show(winControlsRm.GetString("application_DB_Needs_Upgrade_Message"), winControlsRm.GetString("application_DB_Needs_Upgrade_Header"));
				return false;				
			}

			return true;
		}

		/// <summary>
		/// Displays a Login dialog
		/// </summary>
		/// <returns>TRUE if login is passed, false otherwise</returns>
		private bool DoLogin()
		{			
			bool Success = false;
			
			LoginForm loginForm	= new LoginForm();
			loginForm.Settings = _settings;
			loginForm.SettingsPath = _settingsPath;

			DialogResult result = loginForm.ShowDialog();

			if(result == DialogResult.OK)
			{
				_currentUser = loginForm.CurrentUser;
			}
			else
			{
				return false;
			}

			// A null user or a user without admin rights yields false, which the constructor turns
			// into a process exit.
			if(_currentUser != null && _currentUser.Permissions.IsAdmin())
			{
				Success = true;
				AppDomain.CurrentDomain.SetData("CurrentUser",_currentUser);
				// Store the user's identity.
				System.Security.Principal.IIdentity realIdentity = new System.Security.Principal.GenericIdentity(_currentUser.UserId.ToString());
				// Construct principal using the retrieved identity.
				System.Security.Principal.IPrincipal gp=new System.Security.Principal.GenericPrincipal(realIdentity, null);
				// Let the AppDomain know about the id and role
				System.Threading.Thread.CurrentPrincipal = gp;				
			}
			else
			{
				// DoLogin runs before the constructor creates _rm, so the manager is created here
				// on demand; the constructor later replaces it with a new instance.
				if(_rm == null)
					_rm = new ResourceManager("Telrino.OnTime.EmailServiceController.EmailServiceControllerStrings", Assembly.GetExecutingAssembly());
				MessageBox.Show(_rm.GetString("error_noPermission"), _rm.GetString("error_Header"));
			}
			return Success;
		}

		/// <summary>
		/// Sets the correct state for service-related buttons and status
		/// </summary>
		private void UpdateServiceStatus()
		{
			// Set default settings and decide status from there
			startServiceButton.Enabled = false;
			// Every control starts disabled and is re-enabled by status. When sc is null, all stay
			// disabled and the label keeps its earlier text.
			stopServiceButton.Enabled = false;		
			startServiceMenuItem.Enabled = false;
			stopServiceMenuItem.Enabled = false;			
			
			manageDBButton.Enabled = false;
			emailAccountsButton.Enabled = false;
			if(sc != null)
			{
				sc.Refresh();
				string state = sc.Status.ToString();				
				// The label shows the raw enum name, e.g. "Running" or "Stopped", and the two
				// pending states below replace it with fixed English text.
				serviceStatusLabel.Text = state;
				manageDBButton.Enabled = true;
				emailAccountsButton.Enabled = true;				
				switch(sc.Status)
				{
					case ServiceControllerStatus.StartPending:	
						serviceStatusLabel.Text = "Starting...";		
						notifyIcon1.Text = _rm.GetString("notifyIconStarting");
						break;
					case ServiceControllerStatus.StopPending:
						serviceStatusLabel.Text = "Stopping...";
						notifyIcon1.Text = _rm.GetString("notifyIconStopping");
						break;					
					case ServiceControllerStatus.Running:						
						stopServiceButton.Enabled = true;
						stopServiceMenuItem.Enabled = true;						
						notifyIcon1.Text = _rm.GetString("notifyIconRunning");
						break;
					// Covers Stopped, Paused and the pause or continue pending states, all of
					// which enable Start while Stop stays disabled.
					default:
						notifyIcon1.Text = _rm.GetString("notifyIconStopped");
						startServiceButton.Enabled = true;
						startServiceMenuItem.Enabled = true;
						break;

				}
			}
		}




		/// <summary>
		/// Runs the form
		/// </summary>
		[STAThread()]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.DoEvents();
			
			Process myProcess = Process.GetCurrentProcess();
			// Single-instance check: another process only counts as a duplicate if it has the same
			// process name and the same main module path. Two copies run from different folders
			// therefore both start.
			Process[] candidateProcesses = Process.GetProcessesByName(myProcess.ProcessName);

			bool processAlreadyExists=false;
			Process Proc;
			int i;
			for ( i = 0; i < candidateProcesses.Length; i++ )
			{
				Proc = (Process)candidateProcesses[i];
				// Check if it is not the current process
				if ( Proc.Id != myProcess.Id )
				{
					// Compare the full path of the modules
					if ( Proc.MainModule.FileName == myProcess.MainModule.FileName)
					{
						processAlreadyExists = true;
					}
				}
			}

			// When a duplicate is found, Main returns without creating the form, so the startup
			// dialogs never appear.
			if(processAlreadyExists)
				return;
				
				
			
			Application.Run(new MainForm());	

		}

		/// <summary>
		/// Localizes the form and menu
		/// </summary>
		private void Localize()
		{
			// Resource Manager
			Utils.LocalizeControls(this, _rm, "res_");
			foreach(MenuItem mi in this.contextMenu1.MenuItems)
			{
				// Each menu item's designer text starts with "res_", which is stripped to form the
				// resource key, e.g. "res_exit_Menu" becomes "exit_Menu".
				string Key = mi.Text.Remove(0, "res_".Length);
				mi.Text = _rm.GetString(Key);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.startServiceMenuItem = new System.Windows.Forms.MenuItem();
			this.stopServiceMenuItem = new System.Windows.Forms.MenuItem();
			this.manageDBMenuItem = new System.Windows.Forms.MenuItem();
			this.manageAccountsMenuItem = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.mainGroupBox = new System.Windows.Forms.GroupBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.serviceStatusLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.stopServiceButton = new System.Windows.Forms.Button();
			this.manageDBButton = new System.Windows.Forms.Button();
			this.emailAccountsButton = new System.Windows.Forms.Button();
			this.startServiceButton = new System.Windows.Forms.Button();
			this.pollingTimer = new System.Windows.Forms.Timer(this.components);
			this.mainGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenu = this.contextMenu1;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "res_notifyIcon";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.startServiceMenuItem,
																						 this.stopServiceMenuItem,
																						 this.manageDBMenuItem,
																						 this.manageAccountsMenuItem,
																						 this.exitMenuItem});
			// 
			// startServiceMenuItem
			// 
			this.startServiceMenuItem.Index = 0;
			this.startServiceMenuItem.Text = "res_startService_Menu";
			this.startServiceMenuItem.Click += new System.EventHandler(this.startServiceMenuItem_Click);
			// 
			// stopServiceMenuItem
			// 
			this.stopServiceMenuItem.Index = 1;
			this.stopServiceMenuItem.Text = "res_stopService_Menu";
			this.stopServiceMenuItem.Click += new System.EventHandler(this.stopServiceMenuItem_Click);
			// 
			// manageDBMenuItem
			// 
			this.manageDBMenuItem.Index = 2;
			this.manageDBMenuItem.Text = "res_manageDB_Menu";
			this.manageDBMenuItem.Click += new System.EventHandler(this.manageDBMenuItem_Click);
			// 
			// manageAccountsMenuItem
			// 
			this.manageAccountsMenuItem.Index = 3;
			this.manageAccountsMenuItem.Text = "res_manageAccounts_Menu";
			this.manageAccountsMenuItem.Click += new System.EventHandler(this.manageAccountsMenuItem_Click);
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 4;
			this.exitMenuItem.Text = "res_exit_Menu";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// mainGroupBox
			// 
			this.mainGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.pictureBox1,
																					   this.serviceStatusLabel,
																					   this.label1,
																					   this.stopServiceButton,
																					   this.manageDBButton,
																					   this.emailAccountsButton,
																					   this.startServiceButton});
			this.mainGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mainGroupBox.Location = new System.Drawing.Point(0, 0);
			this.mainGroupBox.Name = "mainGroupBox";
			this.mainGroupBox.Size = new System.Drawing.Size(270, 179);
			this.mainGroupBox.TabIndex = 0;
			this.mainGroupBox.TabStop = false;
			this.mainGroupBox.Text = "res_mainGroupBox";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(80, 60);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 6;
			this.pictureBox1.TabStop = false;
			// 
			// serviceStatusLabel
			// 
			this.serviceStatusLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.serviceStatusLabel.Location = new System.Drawing.Point(120, 24);
			this.serviceStatusLabel.Name = "serviceStatusLabel";
			this.serviceStatusLabel.Size = new System.Drawing.Size(124, 16);
			this.serviceStatusLabel.TabIndex = 5;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "res_service_Status";
			// 
			// stopServiceButton
			// 
			this.stopServiceButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.stopServiceButton.Location = new System.Drawing.Point(136, 84);
			this.stopServiceButton.Name = "stopServiceButton";
			this.stopServiceButton.Size = new System.Drawing.Size(60, 20);
			this.stopServiceButton.TabIndex = 3;
			this.stopServiceButton.Text = "res_stop_Service";
			this.stopServiceButton.Click += new System.EventHandler(this.stopServiceButton_Click);
			// 
			// manageDBButton
			// 
			this.manageDBButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.manageDBButton.Location = new System.Drawing.Point(12, 124);
			this.manageDBButton.Name = "manageDBButton";
			this.manageDBButton.Size = new System.Drawing.Size(128, 20);
			this.manageDBButton.TabIndex = 2;
			this.manageDBButton.Text = "res_manage_DB";
			this.manageDBButton.Click += new System.EventHandler(this.manageDBButton_Click);
			// 
			// emailAccountsButton
			// 
			this.emailAccountsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.emailAccountsButton.Location = new System.Drawing.Point(12, 152);
			this.emailAccountsButton.Name = "emailAccountsButton";
			this.emailAccountsButton.Size = new System.Drawing.Size(128, 20);
			this.emailAccountsButton.TabIndex = 1;
			this.emailAccountsButton.Text = "res_EmailAccounts";
			this.emailAccountsButton.Click += new System.EventHandler(this.emailAccountsButton_Click);
			// 
			// startServiceButton
			// 
			this.startServiceButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.startServiceButton.Location = new System.Drawing.Point(136, 56);
			this.startServiceButton.Name = "startServiceButton";
			this.startServiceButton.Size = new System.Drawing.Size(60, 20);
			this.startServiceButton.TabIndex = 0;
			this.startServiceButton.Text = "res_start_Service";
			this.startServiceButton.Click += new System.EventHandler(this.startServiceButton_Click);
			// 
			// pollingTimer
			// 
			this.pollingTimer.Interval = 5000;
			this.pollingTimer.Tick += new System.EventHandler(this.pollingTimer_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(270, 179);
			this.Controls.Add(this.mainGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Text = "res_mainForm_Title";
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.mainGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void notifyIcon1_DoubleClick(object sender, System.EventArgs e)
		{
			// Only a minimized window is restored; the Resize handler then puts it back in the
			// taskbar.
			if(this.WindowState == FormWindowState.Minimized)
				this.WindowState = FormWindowState.Normal;
		}

		private void MainForm_Resize(object sender, System.EventArgs e)
		{
			if(this.WindowState == FormWindowState.Minimized)
			{
				// A minimized window leaves the taskbar and can then be reached only through the
				// tray icon.
				this.ShowInTaskbar = false;
			}
			else
			{
				this.ShowInTaskbar = true;
			}

		}

		private void startServiceButton_Click(object sender, System.EventArgs e)
		{			
			StartService();
		}

		/// <summary>
		/// starts the email service on the server
		/// </summary>
		private void StartService()
		{
			if(sc != null)
			{				
				try
				{
					// ServiceController.Start returns without waiting for Running, so the refresh
					// below usually shows StartPending, and the polling timer picks up the final
					// state.
					sc.Start();
					UpdateServiceStatus();
				}
				catch(Exception exc)
				{
					ExceptionManager.Publish(exc);
					MessageBox.Show(_rm.GetString("error_noStart"), _rm.GetString("error_Header"));
				}
			}
		}

		private void stopServiceButton_Click(object sender, System.EventArgs e)
		{			
			StopService();

		}

		/// <summary>
		/// stops the email service on the server
		/// </summary>
		private void StopService()
		{
			if(sc != null)
			{													
				try
				{
					// Stop also returns at once; StopPending is typically shown until a later poll
					// sees Stopped.
					sc.Stop();
					UpdateServiceStatus();
				}
				catch(Exception exc)
				{
					ExceptionManager.Publish(exc);
					MessageBox.Show(_rm.GetString("error_noStop"), _rm.GetString("error_Header"));
				}
			}
		}
		
		private void emailAccountsButton_Click(object sender, System.EventArgs e)
		{
			ManageEmailAccounts();
		}

		/// <summary>
		/// shows the EmailAccountListForm as a dialog
		/// </summary>
		private void ManageEmailAccounts()
		{
			EmailAccountListForm eForm = new EmailAccountListForm();
			eForm.Settings = _settings;
			// The flush below runs after the dialog closes, whatever result it returned, but only
			// when the service is running.
			eForm.ShowDialog();
			
			// Flush the AccountInfo if running
			if(sc != null && sc.Status == ServiceControllerStatus.Running)
			{				
				ServiceControllerPermission SP = new ServiceControllerPermission();
				try
				{
					sc.ExecuteCommand(FLUSH_ACCOUNTINFO_COMMAND);
				}
				catch(InvalidOperationException ioe)
				{
					// Only InvalidOperationException is caught here; any other exception from the
					// command propagates to the caller.
					ExceptionManager.Publish(ioe);
				}				
			}
		}

		private void manageDBButton_Click(object sender, System.EventArgs e)
		{
			ManageDB();
		}

		private void pollingTimer_Tick(object sender, System.EventArgs e)
		{
			if(sc != null)
			{
				// Each tick, every 5000 ms as set in InitializeComponent, starts a new thread that
				// runs UpdateServiceStatus; the timer was started only if FindService found the
				// service.
				Thread thread = new Thread(new ThreadStart(this.UpdateServiceStatus));
				thread.Start();
			}
		}

		private void startServiceMenuItem_Click(object sender, System.EventArgs e)
		{			
			StartService();

		}

		private void stopServiceMenuItem_Click(object sender, System.EventArgs e)
		{			
			StopService();
		}

		private void manageAccountsMenuItem_Click(object sender, System.EventArgs e)
		{
			ManageEmailAccounts();
		}

		private void manageDBMenuItem_Click(object sender, System.EventArgs e)
		{			
			ManageDB();
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{			
			// Environment.Exit ends the process directly, so the minimize-on-close handling is
			// never reached.
			System.Environment.Exit(0);
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!_systemClosing)
			{
				// Any ordinary close, such as the title bar button or Alt+F4, is cancelled and
				// turned into a minimize, which also removes the window from the taskbar.
				e.Cancel = true;
				WindowState = FormWindowState.Minimized;
			}
		}

		protected override void WndProc(ref Message m)
		{	
			switch (m.Msg)
			{
				case WM_QUERYENDSESSION:
				case WM_QUIT:
				case WM_ENDSESSION:
					// The flag is set before base processing so that the Closing event raised
					// during shutdown already sees it and lets the form close.
					_systemClosing = true;
					break;
				default:
					break;
			}
			base.WndProc(ref m); // present the message to the standard window processing
		}
		#endregion

		
	}
}
