/*
 * Drives the web configuration tool's private database version check against a throwaway database,
 * changing its version tables with SQL to reach each branch of the check. Every call goes through
 * Verify, which runs the check by reflection inside a ModalDriver so that the dialogs it opens get
 * answered, and which then asserts that every scripted step was used. The expected dialog texts
 * are compared word for word, so any change in the tool's wording breaks these tests.
 */
using System;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;
using Telrino.OnTimeConfiguration;
using Telrino.OnTimeWebConfig;
using Telrino.Tests.Common;
using Xunit;

namespace Telrino.Tests.WebConfig {
	/// <summary>
	/// The branches of the tool's database version check, against a database of its own.
	/// </summary>
	public class VersionCheckTests : IDisposable {

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own fresh database with
		/// the current schema and may alter it freely.
		/// </summary>
		private readonly string _conString = TestDatabase.Create( true );
		private readonly mainForm _form = new mainForm();

		public void Dispose() {
			_form.Dispose();
			// Runs after each test; Drop also ends any connections still open to the database.
			TestDatabase.Drop( _conString );
		}

		/// <summary>
		/// Runs the check, answering every dialog it opens with the given steps.
		/// </summary>
		private bool Verify( string conString, ModalDriver driver ) {
			using( driver ) {
				// The check is private, so it is reached by reflection, and its boxed return value
				// must be a bool.
				bool result = (bool)Private.Call( _form, "VerifyDatabaseVersion", new OnTimeDatabase( conString ) );
				// A step left in the queue means an expected dialog never appeared, so the test
				// fails here even when the result is right.
				Assert.Equal( 0, driver.Pending );
				return result;
			}
		}

		private void Sql( string sql ) {
			new DataAccess( _conString ).ExecuteNonQuery( sql );
		}

		[Fact]
		public void CurrentDatabasePasses() {
			Assert.True( Verify( _conString, new ModalDriver() ) );
		}

		[Fact]
		public void OlderDatabaseNeedsTheUpgradeWizard() {
			// Version 0 makes the database older than the tool expects, so the wizard is offered;
			// the step cancels it, which makes the check return false.
			Sql( "UPDATE schemaversion SET version = 0" );
			Form shown = null;
			Assert.False( Verify( _conString, new ModalDriver( delegate( Form wizard ) { shown = wizard; wizard.DialogResult = DialogResult.Cancel; } ) ) );
			Assert.IsType<UpgradeDbWizard>( shown );
		}

		[Theory]
		[InlineData( OnTimeConstants.CurrentWebProductVersion, true )]
		[InlineData( OnTimeConstants.CurrentWebProductVersion + 1, false )]
		public void NewerDatabasePassesOnlyWithFittingMinimum( int minWebVersion, bool passes ) {
			// One above the version the web site knows makes the database newer, and the stored
			// minimum web version decides the result. A minimum equal to CurrentWebProductVersion
			// passes with no dialog; one above it fails, with one message box answered OK.
			Sql( "UPDATE schemaversion SET version = " + ( OnTimeConstants.CurrentWebDBVersion + 1 ) );
			Sql( "UPDATE minproductversions SET minontimewebversion = " + minWebVersion );
			ModalDriver driver = passes ? new ModalDriver() : new ModalDriver( ModalDriver.Answer( DialogResult.OK ) );
			Assert.Equal( passes, Verify( _conString, driver ) );
			if( !passes ) {
				Assert.Equal( new[] { "The database is newer than this version of the web site can use. Install the current version of the web site." }, driver.Messages );
			}
		}

		[Fact]
		public void PermissionDeniedIsReported() {
			// Taking read rights on the version table from the ontime role makes reading the
			// version fail with a permission error.
			Sql( "REVOKE SELECT ON schemaversion FROM ontime" );
			ModalDriver driver = new ModalDriver( ModalDriver.Answer( DialogResult.OK ) );
			Assert.False( Verify( _conString, driver ) );
			Assert.StartsWith( "The database user may not read the database version.", driver.Messages[0] );
		}

		[Fact]
		public void UnreadableDatabaseIsReported() {
			ModalDriver driver = new ModalDriver( ModalDriver.Answer( DialogResult.OK ) );
			// Nothing is expected to listen on port 1 of the local host, so the connection itself
			// fails and the generic read error is shown.
			Assert.False( Verify( "Host=127.0.0.1;Port=1;Database=none;Username=ontime;Password=x", driver ) );
			Assert.StartsWith( "The database version could not be read.", driver.Messages[0] );
		}
	}
}
