/*
 * Checks OnTimeDatabase's schema upgrade on a fresh empty database and on the run's shared
 * database, and checks that user settings survive being saved and read back. The first test
 * creates and drops its own database. The others use the shared one from TestDatabase.ConString,
 * so they must leave it in a state that later tests accept.
 */
using System;
using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Xunit;

namespace Telrino.Tests.Common {
	/// <summary>
	/// Bringing a database to the current schema, and what the schema gives.
	/// </summary>
	public class DatabaseTests {

		[Fact]
		public void UpgradeFromVersionZeroRunsBothStepsAndCreatesTheSchemaWithTheAdministrator() {
			// Created without the schema, so the database starts at version 0 and has no
			// minimum-versions row.
			string conString = TestDatabase.Create( false );
			try {
				OnTimeDatabase db = new OnTimeDatabase( conString );
				Assert.Equal( 0, db.GetDatabaseVersion() );
				Assert.Null( db.GetMinProductVersions() );
				db.UpgradeDatabase();
				Assert.Equal( 2, db.GetDatabaseVersion() );
				// The upgrade adds seven workflow steps; PostgreSQL returns COUNT(*) as a bigint,
				// which is why the expected value is 7L.
				Assert.Equal( 7L, new DataAccess( conString ).ExecuteScalar( "SELECT COUNT(*) FROM workflowsteps" ) );
				Assert.Equal( OnTimeConstants.CurrentWebProductVersion, db.GetMinProductVersions().MinOnTimeWebVersion );
				User admin = new Users( conString ).GetByLoginId( "admin" );
				// The administrator is created with its login ID as its password, and the password
				// is stored hashed.
				Assert.Equal( Security.ComputeHash( "admin" ), admin.Password );
				Assert.True( admin.Permissions.IsAdmin() );
			}
			finally {
				TestDatabase.Drop( conString );
			}
		}

		[Fact]
		public void UpgradeOfCurrentDatabaseChangesNothing() {
			OnTimeDatabase db = new OnTimeDatabase( TestDatabase.ConString );
			// Counting the users before and after the upgrade shows that it added or removed no
			// user rows.
			int users = new Users( TestDatabase.ConString ).GetAllDataSet().Tables[0].Rows.Count;
			db.UpgradeDatabase();
			Assert.Equal( OnTimeConstants.CurrentDBVersion, db.GetDatabaseVersion() );
			Assert.Equal( users, new Users( TestDatabase.ConString ).GetAllDataSet().Tables[0].Rows.Count );
		}

		[Fact]
		public void UserSettingsAreStoredPerUser() {
			Users users = new Users( TestDatabase.ConString );
			User admin = users.GetByLoginId( "admin" );
			// General is stored as its numeric value, which is read back below as 3.
			admin.Settings.CustomerPortalAdminSettings.SelectedTab = (int)UserSettings.ProductSettings.CustomerPortalAdminSettings.SelectedTabs.General;
			admin.Settings.AddInSettings.SearchString = "crash";
			users.UpdateUserSettings( admin );
			// Reading the user back by ID checks that both settings groups survived the update.
			User again = users.GetByUserId( admin.UserId );
			Assert.Equal( 3, again.Settings.CustomerPortalAdminSettings.SelectedTab );
			Assert.Equal( "crash", again.Settings.AddInSettings.SearchString );
		}
	}
}
