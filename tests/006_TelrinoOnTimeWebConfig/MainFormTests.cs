/*
 * Runs the web-config window as a user would. Start sets the static appString the way Main passes
 * its first argument. Load and Click then feed input, while a ModalDriver answers each modal
 * dialog in turn and records the message texts. Each test works in its own temp folder, which
 * WebSite turns into a web site by writing a bare web.config. The constructor and Dispose clear
 * the AppSettings slot and the remembered WebConfigSettings.config, so one test's saved folder
 * does not reach the next. Results are checked in control state, in ontime.config and in the
 * database.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;
using Telrino.OnTimeWebConfig;
using Telrino.Tests.Common;
using Xunit;

namespace Telrino.Tests.WebConfig {
	/// <summary>
	/// The jobs of the web-config tool, each through its main window as a user runs it; the
	/// modal dialogs are answered by a ModalDriver.
	/// </summary>
	public class MainFormTests : IDisposable {

		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets a folder of its own.
		/// </summary>
		private readonly string _dir = Path.Combine( Path.GetTempPath(), "ontime_webconfig_" + Guid.NewGuid().ToString( "N" ) );
		private mainForm _form;

		public MainFormTests() {
			Directory.CreateDirectory( _dir );
			// Empties the AppDomain's AppSettings slot so that nothing another test left there
			// reaches this form.
			AppDomain.CurrentDomain.SetData( "AppSettings", null );
			File.Delete( AppDomain.CurrentDomain.BaseDirectory + "WebConfigSettings.config" );
		}

		public void Dispose() {
			if( _form != null ) {
				_form.Dispose();
			}
			// appString is static, so it is reset here; otherwise a later mainForm could see this
			// test's argument.
			SetAppString( "" );
			AppDomain.CurrentDomain.SetData( "AppSettings", null );
			File.Delete( AppDomain.CurrentDomain.BaseDirectory + "WebConfigSettings.config" );
			Directory.Delete( _dir, true );
		}

		#region Helpers

		private static void SetAppString( string value ) {
			// The field is private and static, so it is set by reflection with a null target.
			typeof(mainForm).GetField( "appString", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, value );
		}

		/// <summary>
		/// Starts the window as Main does, with the given first argument ("" for none).
		/// </summary>
		private mainForm Start( string argument ) {
			SetAppString( argument );
			_form = new mainForm();
			_form.Show();
			// DoEvents lets the events queued by showing the form run before the test reads its
			// controls.
			Application.DoEvents();
			return _form;
		}

		private T Control<T>( string name ) {
			return Private.Field<T>( _form, name );
		}

		private void Click( string button ) {
			Control<Button>( button ).PerformClick();
			// PerformClick runs the handler at once; DoEvents then drains any messages that
			// handler queued.
			Application.DoEvents();
		}

		/// <summary>
		/// Types the folder into the path box and clicks Load Settings.
		/// </summary>
		private void Load( string folder ) {
			Control<TextBox>( "pathTextBox" ).Text = folder;
			Click( "loadSettingsButton" );
		}

		private string WebSite() {
			// A bare web.config is enough for Load to take the folder as a web site and create
			// ontime.config beside it.
			File.WriteAllText( Path.Combine( _dir, "web.config" ), "<configuration/>" );
			return _dir;
		}

		private string OnTimeConfig {
			get { return Path.Combine( _dir, "ontime.config" ); }
		}

		private static Action<Form> FillConnection( string conString ) {
			return delegate( Form form ) {
				// Splits the connection string with Npgsql's builder and types each part into the
				// dialog's boxes before clicking OK, so the dialog builds the string itself.
				Npgsql.NpgsqlConnectionStringBuilder b = new Npgsql.NpgsqlConnectionStringBuilder( conString );
				Private.Field<TextBox>( form, "serverTextBox" ).Text = b.Host;
				Private.Field<TextBox>( form, "portTextBox" ).Text = b.Port.ToString();
				Private.Field<TextBox>( form, "databaseTextBox" ).Text = b.Database;
				Private.Field<TextBox>( form, "userTextBox" ).Text = b.Username;
				Private.Field<TextBox>( form, "passwordTextBox" ).Text = b.Password;
				Private.Click( form, "okButton" );
			};
		}

		#endregion

		[Fact]
		public void StartShowsLocalizedWindowWithVersion() {
			Start( "" );
			Assert.StartsWith( "Web Site Configuration  (v", _form.Text );
			Assert.Equal( "Load Settings", Control<Button>( "loadSettingsButton" ).Text );
			// Before a folder is loaded, the settings group is disabled.
			Assert.False( Control<GroupBox>( "changeSettingsGroupBox" ).Enabled );
			Assert.True( Control<CheckBox>( "showLoginInfoCheckBox" ).Visible );
		}

		[Fact]
		public void StartEnterpriseChangesTitlesHidesCheckboxAndRemembersItsOwnFolder() {
			Start( "Enterprise" );
			// The Enterprise argument changes the titles, hides the login-info check box and
			// stores the saved folder under the Enterprise install path.
			Assert.StartsWith( "Enterprise Server Configuration  (v", _form.Text );
			Assert.Equal( "Enterprise Server settings", Control<GroupBox>( "changeSettingsGroupBox" ).Text );
			Assert.False( Control<CheckBox>( "showLoginInfoCheckBox" ).Visible );

			Load( WebSite() );
			using( new ModalDriver( ModalDriver.Answer( DialogResult.OK ) ) ) {
				Click( "saveButton" );
			}
			Assert.Equal( _dir, Telrino.OnTimeWebConfig.WebConfigSettings.Deserialize().GetInstallPath( "Enterprise" ) );
		}

		[Fact]
		public void BrowseStartsAtTheTypedFolder() {
			Start( "" );
			Control<TextBox>( "pathTextBox" ).Text = _dir;
			// Answering OK without choosing returns the folder the dialog opened at, which has to
			// be the typed one.
			using( ModalDriver driver = new ModalDriver( ModalDriver.Answer( DialogResult.OK ) ) ) {
				Click( "browseButton" );
			}
			Assert.Equal( _dir, Control<TextBox>( "pathTextBox" ).Text );
		}

		[Fact]
		public void LoadFromWebSiteFolderCreatesOnTimeConfig() {
			Start( "" );
			Load( WebSite() );
			Assert.True( File.Exists( OnTimeConfig ) );
			Assert.True( Control<GroupBox>( "changeSettingsGroupBox" ).Enabled );
			Assert.False( Control<GroupBox>( "loadSettingsGroupBox" ).Enabled );
			// A new ontime.config starts with login info shown and no connection, so Activate
			// stays disabled until a database is set.
			Assert.True( Control<CheckBox>( "showLoginInfoCheckBox" ).Checked );
			Assert.False( Control<Button>( "activateButton" ).Enabled );
		}

		[Fact]
		public void LoadFromOnTimeConfigReadsIt() {
			AppSettings stored = new AppSettings();
			stored.ShowLoginInfo = false;
			stored.ConString = TestDatabase.ConString;
			stored.Serialize( OnTimeConfig );
			Start( "" );
			Load( _dir );
			Assert.False( Control<CheckBox>( "showLoginInfoCheckBox" ).Checked );
			Assert.True( Control<Button>( "activateButton" ).Enabled );
		}

		[Fact]
		public void LoadRefusesMissingFolderAndFolderWithoutWebSite() {
			Start( "" );
			// There are two answers, one for each refusal message. Neither load creates
			// ontime.config or moves past the load group.
			using( ModalDriver driver = new ModalDriver( ModalDriver.Answer( DialogResult.OK ), ModalDriver.Answer( DialogResult.OK ) ) ) {
				Load( Path.Combine( _dir, "missing" ) );
				Load( _dir );
				Assert.Equal( new[] { "The folder does not exist. Choose the folder of the web site.",
					"The folder holds no web site: it has neither ontime.config nor web.config." }, driver.Messages );
			}
			Assert.False( File.Exists( OnTimeConfig ) );
			Assert.True( Control<GroupBox>( "loadSettingsGroupBox" ).Enabled );
		}

		[Fact]
		public void SaveWritesCheckboxTouchesWebConfigAndRemembersFolder() {
			Start( "" );
			Load( WebSite() );
			// Backdating web.config lets the test see that Save touches it; the later check only
			// needs a write time within the last hour.
			File.SetLastWriteTime( Path.Combine( _dir, "web.config" ), DateTime.Now.AddDays( -1 ) );
			Control<CheckBox>( "showLoginInfoCheckBox" ).Checked = false;
			using( ModalDriver driver = new ModalDriver( ModalDriver.Answer( DialogResult.OK ) ) ) {
				Click( "saveButton" );
				Assert.Equal( new[] { "The settings were saved. The web site reads them when it restarts." }, driver.Messages );
			}
			Assert.False( AppSettings.Deserialize( OnTimeConfig ).ShowLoginInfo );
			Assert.True( File.GetLastWriteTime( Path.Combine( _dir, "web.config" ) ) > DateTime.Now.AddHours( -1 ) );
			Assert.Equal( _dir, Telrino.OnTimeWebConfig.WebConfigSettings.Deserialize().WebInstallPath );
		}

		[Fact]
		public void ManageDatabaseUpgradesFreshDatabaseSavesAndEnablesActivate() {
			// The new database reports version 0 to the wizard, so ManageDatabase offers the
			// upgrade.
			string conString = TestDatabase.Create( false );
			try {
				Start( "" );
				Load( WebSite() );
				// The first handler fills the connection dialog and the second expects the upgrade
				// wizard and clicks Upgrade; Pending at 0 shows both dialogs appeared.
				using( ModalDriver driver = new ModalDriver( FillConnection( conString ), delegate( Form wizard ) {
					Assert.IsType<UpgradeDbWizard>( wizard );
					Assert.Contains( "version 0", Private.Field<Label>( wizard, "messageLabel" ).Text );
					Private.Click( wizard, "upgradeButton" );
				} ) ) {
					Click( "manageDatabaseButton" );
					Assert.Equal( 0, driver.Pending );
				}
				Assert.Equal( OnTimeConstants.CurrentWebDBVersion, new OnTimeDatabase( conString ).GetDatabaseVersion() );
				Assert.Equal( new Npgsql.NpgsqlConnectionStringBuilder( conString ).Database,
					new Npgsql.NpgsqlConnectionStringBuilder( AppSettings.Deserialize( OnTimeConfig ).ConString ).Database );
				Assert.True( Control<Button>( "activateButton" ).Enabled );
			}
			finally {
				TestDatabase.Drop( conString );
			}
		}

		[Fact]
		public void ManageDatabaseRefusesUnreachableDatabase() {
			Start( "" );
			Load( WebSite() );
			// The connection dialog is filled first, then the error message is answered OK and the
			// next dialog is cancelled, so nothing is saved and Activate stays disabled.
			using( ModalDriver driver = new ModalDriver( FillConnection( "Host=127.0.0.1;Port=1;Database=none;Username=ontime;Password=x" ),
				ModalDriver.Answer( DialogResult.OK ), ModalDriver.Answer( DialogResult.Cancel ) ) ) {
				Click( "manageDatabaseButton" );
				Assert.Equal( new[] { "The database could not be reached with these settings. Check the server, port, database, user name and password." }, driver.Messages );
			}
			Assert.Equal( "", AppSettings.Deserialize( OnTimeConfig ).ConString );
			Assert.False( Control<Button>( "activateButton" ).Enabled );
		}

		[Fact]
		public void ActivateRefusesTheKey() {
			AppSettings stored = new AppSettings();
			stored.ConString = TestDatabase.ConString;
			stored.Serialize( OnTimeConfig );
			string before = File.ReadAllText( OnTimeConfig );
			Start( "" );
			Load( _dir );
			using( ModalDriver driver = new ModalDriver( delegate( Form form ) {
				// The key is refused, its message is answered OK and the next dialog is cancelled,
				// leaving ontime.config exactly as it was read before.
				Private.Field<TextBox>( form, "keyTextBox" ).Text = "AAAA-BBBB-CCCC-DDDD";
				Private.Click( form, "activateButton" );
			}, ModalDriver.Answer( DialogResult.OK ), ModalDriver.Answer( DialogResult.Cancel ) ) ) {
				Click( "activateButton" );
				Assert.Equal( new[] { "This key does not activate Web site." }, driver.Messages );
			}
			Assert.Equal( before, File.ReadAllText( OnTimeConfig ) );
		}

		[Fact]
		public void HelpIsOfferedOnlyWithTheGuide() {
			// Help shows only when the administrator guide exists in the application folder. The
			// first form is disposed before the second Start, and the empty guide file is deleted
			// afterwards.
			string guide = Utils.GetWinAppPath() + OnTimeConstants.HelpFileAdministratorGuide;
			Start( "" );
			Assert.False( Control<Button>( "helpButton" ).Visible );
			_form.Dispose();
			File.WriteAllText( guide, "" );
			try {
				Start( "" );
				Assert.True( Control<Button>( "helpButton" ).Visible );
			}
			finally {
				File.Delete( guide );
			}
		}

		[Fact]
		public void ExitAsksOnlyWhenTheCheckboxChanged() {
			Start( "" );
			Load( WebSite() );
			// OnClick raises the check box's click the way a mouse click does, so the form counts
			// the setting as changed.
			Private.Call( Control<CheckBox>( "showLoginInfoCheckBox" ), "OnClick", EventArgs.Empty );
			// The first exit asks and is answered No, so the form stays open; the second is
			// answered Yes and closes it. A fresh, unchanged window then exits without asking.
			using( ModalDriver driver = new ModalDriver( ModalDriver.Answer( DialogResult.No ), ModalDriver.Answer( DialogResult.Yes ) ) ) {
				Click( "exitButton" );
				Assert.True( _form.Visible );
				Click( "exitButton" );
				Assert.Equal( 2, driver.Messages.Count );
			}
			Assert.False( _form.Visible );

			Start( "" );
			Click( "exitButton" );
			Assert.False( _form.Visible );
		}
	}
}
