/*
 * Drives MainForm's start-up and tray menu. Start writes an AppSettings holding the given
 * connection string to ontime.config beside the MainForm assembly, then constructs the form. The
 * dialogs opened during construction are answered by a ModalDriver through Answer, and driver.Seen
 * keeps them in the order shown, which the tests index. Answer reads the instance fields _login,
 * _password and _upgrade, so a test sets them before the step that opens the matching dialog. Some
 * tests call private members through reflection helpers, or create and drop databases, restoring
 * shared state in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Npgsql;
using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.EmailServiceController;
using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;
using Telrino.Tests.Common;
using Xunit;
using static Telrino.Tests.Common.Private;
using static Telrino.Tests.EmailServiceControl.Fixture;

namespace Telrino.Tests.EmailServiceControl {
	/// <summary>
	/// Starting the program (connection, sign-in and version checks) and its tray menu; the
	/// dialogs are answered by a ModalDriver.
	/// </summary>
	public class MainFormTests {
		/// <summary>
		/// Read by Answer whenever a LoginForm appears, so changing them affects only sign-ins that
		/// happen afterwards.
		/// </summary>
		private string _login = "admin", _password = "admin";
		/// <summary>
		/// False by default, which makes Answer cancel the upgrade wizard; only the version-1 test
		/// sets it.
		/// </summary>
		private bool _upgrade;

		/// <summary>
		/// A single file beside the MainForm assembly, written by Start and read back by the
		/// unreachable-database test, so every test overwrites it.
		/// </summary>
		private static string SettingsPath {
			get { return Path.Combine( Path.GetDirectoryName( typeof(MainForm).Assembly.Location ), "ontime.config" ); }
		}

		/// <summary>
		/// Rebuilds the string through the builder with only the port replaced. Comparing two
		/// results of this method therefore compares strings in the same normalised form.
		/// </summary>
		private static string WithPort( string conString, int port ) {
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder( conString );
			builder.Port = port;
			return builder.ConnectionString;
		}

		/// <summary>
		/// Signs in as _login, corrects the port in the database dialog, cancels or runs the
		/// upgrade wizard, closes other forms.
		/// </summary>
		private void Answer( Form form ) {
			if( form is LoginForm ) {
				Field<TextBox>( form, "loginIdTextBox" ).Text = _login;
				Field<TextBox>( form, "passwordTextBox" ).Text = _password;
				Click( form, "okButton" );
			}
			else if( form is DatabaseConnectionForm ) {
				// Restores the port from ConString, so a start-up given port 1 can reach the test
				// database and go on to sign-in.
				Field<TextBox>( form, "portTextBox" ).Text = new NpgsqlConnectionStringBuilder( ConString ).Port.ToString();
				Click( form, "okButton" );
			}
			else if( form is UpgradeDbWizard ) {
				Click( form, _upgrade ? "upgradeButton" : "cancelButton" );
			}
			else {
				// Any other form is closed so its modal loop returns and start-up does not wait on
				// it.
				form.Close();
			}
		}

		private static MainForm Start( string conString ) {
			AppSettings settings = new AppSettings();
			settings.ConString = conString;
			// Written before the form is constructed, because start-up takes its connection string
			// from this file.
			settings.Serialize( SettingsPath );
			return new MainForm();
		}

		[Fact]
		public void Start_AsTheAdministrator_OpensWithServiceButtonsOffAndTheTrayMenuOn() {
			using( ModalDriver driver = Dialogs( Answer ) )
			using( MainForm form = Start( ConString ) ) {
				Assert.Equal( "E-mail Service Control", form.Text );
				// Mono's ServiceController throws NotImplementedException; the code reports it as it is.
				Assert.Equal( "MessageBoxForm: : System.NotImplementedException", driver.Seen[1] );
				// The four service and management buttons are off, and so are the tray's start and
				// stop items, while the remaining tray items stay enabled.
				foreach( string button in new[] { "startServiceButton", "stopServiceButton", "manageDBButton", "emailAccountsButton" } ) {
					Assert.False( Field<Button>( form, button ).Enabled, button );
				}
				Assert.False( Field<MenuItem>( form, "startServiceMenuItem" ).Enabled );
				Assert.False( Field<MenuItem>( form, "stopServiceMenuItem" ).Enabled );
				foreach( string item in new[] { "manageDBMenuItem", "manageAccountsMenuItem", "exitMenuItem" } ) {
					Assert.True( Field<MenuItem>( form, item ).Enabled, item );
				}
				Assert.Equal( "Manage Accounts...", Field<MenuItem>( form, "manageAccountsMenuItem" ).Text );
				// The principal's name is the signed-in user's numeric id as text, not the login
				// id.
				Assert.Equal( new Users( ConString ).GetByLoginId( "admin" ).UserId.ToString(), Thread.CurrentPrincipal.Identity.Name );
			}
		}

		[Fact]
		public void Start_AgainstAnUnreachableDatabase_AsksForIt_AndChecksTheOneChosen() {
			using( ModalDriver driver = Dialogs( Answer ) )
			using( MainForm form = Start( WithPort( ConString, 1 ) ) ) {
				// The database dialog comes first, then the login; Answer's port correction is
				// what makes the login reachable.
				Assert.StartsWith( "DatabaseConnectionForm", driver.Seen[0] );
				Assert.StartsWith( "LoginForm", driver.Seen[1] );
				// The form rewrites ontime.config with the corrected string, so the file holds the
				// real port rather than 1.
				Assert.Equal( WithPort( ConString, new NpgsqlConnectionStringBuilder( ConString ).Port ), AppSettings.Deserialize( SettingsPath ).ConString );
			}
		}

		[Fact]
		public void Start_AgainstAVersion1Database_SignsIn_ThenTheWizardUpgradesItToVersion2() {
			// A new database is created here, and the finally block drops it whatever the outcome.
			string conString = TestDatabase.CreateVersion1();
			try {
				Assert.Equal( 1, new OnTimeDatabase( conString ).GetDatabaseVersion() );
				_upgrade = true;
				using( ModalDriver driver = Dialogs( Answer ) )
				using( MainForm form = Start( conString ) ) {
					Assert.StartsWith( "LoginForm", driver.Seen[0] );
					Assert.StartsWith( "UpgradeDbWizard", driver.Seen[1] );
					Assert.Equal( new Users( conString ).GetByLoginId( "admin" ).UserId.ToString(), Thread.CurrentPrincipal.Identity.Name );
					// The wizard, answered with its upgrade button, has raised the schema from
					// version 1 to 2.
					Assert.Equal( 2, new OnTimeDatabase( conString ).GetDatabaseVersion() );
				}
			}
			finally {
				// MainForm pointed the shared settings and the exception log at this database.
				UseTestDatabase();
				Telrino.Common.ExceptionManagement.ExceptionPublisher.ConnectionString = ConString;
				// Pooled connections would keep sessions open on the database, and PostgreSQL
				// refuses to drop a database that still has connections.
				NpgsqlConnection.ClearAllPools();
				TestDatabase.Drop( conString );
			}
		}

		[Fact]
		public void SignIn_OfAUserWhoIsNotAnAdministrator_IsRefused() {
			// ON CONFLICT DO NOTHING lets the insert run again on a database where the clerk
			// already exists. The password column takes the hash of "pw", and the plain "pw" is
			// what the sign-in below types.
			new DataAccess( ConString ).ExecuteNonQuery( "INSERT INTO users (loginid, password) VALUES ('clerk004', @pw) ON CONFLICT DO NOTHING", DataAccess.Param( "pw", Security.ComputeHash( "pw" ) ) );
			using( ModalDriver driver = Dialogs( Answer ) )
			using( MainForm form = Start( ConString ) ) {
				// Set only after start-up, which signed in as admin; the DoLogin call below opens
				// a new LoginForm that Answer fills with the clerk's credentials.
				_login = "clerk004";
				_password = "pw";
				Assert.False( (bool)Call( form, "DoLogin" ) );
				// The refusal is the last dialog seen, shown after the LoginForm was answered.
				Assert.Equal( "MessageBoxForm: E-mail Service Control: Only an administrator can run the e-mail service control program.", driver.Seen[driver.Seen.Count - 1] );
			}
		}

		[Fact]
		public void VersionCheck_OlderFailsWithoutTheWizardsYes_NewerNeedsItsMinimumVersion_UnreadableFails() {
			// The process id makes the name unique, so runs sharing one server do not collide.
			string name = "ontime_test_004_" + Process.GetCurrentProcess().Id;
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder( ConString );
			builder.Database = name;
			// Created empty, so it holds none of the schema the version check reads.
			new DataAccess( ConString ).ExecuteNonQuery( "CREATE DATABASE " + name );
			using( ModalDriver driver = Dialogs( Answer ) )
			using( MainForm form = Start( ConString ) ) {
				// Swapping the form's own settings string lets VerifyDatabaseVersion check other
				// databases without starting a new form.
				AppSettings settings = Field<AppSettings>( form, "_settings" );
				try {
					settings.ConString = builder.ConnectionString;
					// With _upgrade false the wizard is cancelled, so the check fails.
					Assert.False( (bool)Call( form, "VerifyDatabaseVersion" ) );
					Assert.StartsWith( "UpgradeDbWizard", driver.Seen[driver.Seen.Count - 1] );
					// Upgraded directly, so the following steps work on a current schema.
					new OnTimeDatabase( settings.ConString ).UpgradeDatabase();

					new DataAccess( settings.ConString ).ExecuteNonQuery( "UPDATE schemaversion SET version = version + 1" );
					// A schema one version newer than the program still passes while the stored
					// minimum service version allows it.
					Assert.True( (bool)Call( form, "VerifyDatabaseVersion" ) );
					// Raising the minimum e-mail service version above the program's own makes the
					// newer database refuse it with a "Newer Database" box.
					new DataAccess( settings.ConString ).ExecuteNonQuery( "UPDATE minproductversions SET minemailserviceversion = @v", DataAccess.Param( "v", OnTimeConstants.CurrentEmailServiceDBVersion + 1 ) );
					Assert.False( (bool)Call( form, "VerifyDatabaseVersion" ) );
					Assert.StartsWith( "MessageBoxForm: Newer Database: ", driver.Seen[driver.Seen.Count - 1] );

					settings.ConString = WithPort( ConString, 1 );
					// Port 1 makes the version unreadable, which gives the "Unknown Database
					// Version" box.
					Assert.False( (bool)Call( form, "VerifyDatabaseVersion" ) );
					Assert.StartsWith( "MessageBoxForm: Unknown Database Version: ", driver.Seen[driver.Seen.Count - 1] );
				}
				finally {
					// Pointed back at the test database before the drop, so the form disposed
					// after this block works on a database that still exists.
					settings.ConString = ConString;
					NpgsqlConnection.ClearAllPools();
					TestDatabase.Drop( builder.ConnectionString );
				}
			}
		}

		[Fact]
		public void TrayMenu_OpensTheAccountsListAndTheDatabaseDialog() {
			using( ModalDriver driver = Dialogs( Answer ) )
			using( MainForm form = Start( ConString ) ) {
				// Counted after start-up, so the indexes below refer only to the dialogs the menu
				// items open.
				int seen = driver.Seen.Count;
				Field<MenuItem>( form, "manageAccountsMenuItem" ).PerformClick();
				Field<MenuItem>( form, "manageDBMenuItem" ).PerformClick();
				Assert.StartsWith( "EmailAccountListForm: E-mail Accounts", driver.Seen[seen] );
				Assert.StartsWith( "DatabaseConnectionForm", driver.Seen[seen + 1] );
				// Exactly two dialogs opened, one for each click.
				Assert.Equal( seen + 2, driver.Seen.Count );
			}
		}
	}
}
