using System;
using Telrino.OnTime.DataLayer;

namespace Telrino.Tests.Common {
	/// <summary>
	/// The databases of a test run: scripts/test.sh makes one with the schema and hands its
	/// connection string over in ONTIME_TEST_CONSTRING; Create makes further ones beside it.
	/// </summary>
	internal static class TestDatabase {

		/// <summary>
		/// The connection string of the run's database (with the schema).
		/// </summary>
		internal static string ConString {
			get {
				string conString = Environment.GetEnvironmentVariable( "ONTIME_TEST_CONSTRING" );
				if( string.IsNullOrEmpty( conString ) ) {
					throw new InvalidOperationException( "ONTIME_TEST_CONSTRING is not set; run the tests through scripts/test.sh" );
				}
				return conString;
			}
		}

		/// <summary>
		/// A new empty database (version 0), optionally upgraded to the current schema; returns its
		/// connection string. Drop removes it.
		/// </summary>
		internal static string Create( bool withSchema ) {
			string name = "ontime_t_" + Guid.NewGuid().ToString( "N" ).Substring( 0, 12 );
			new DataAccess( ConString ).ExecuteNonQuery( "CREATE DATABASE " + name );
			string conString = new Npgsql.NpgsqlConnectionStringBuilder( ConString ) { Database = name, Pooling = false }.ConnectionString;
			if( withSchema ) {
				new OnTimeDatabase( conString ).UpgradeDatabase();
			}
			return conString;
		}

		/// <summary>
		/// A new database at schema version 1: empty, then the first upgrade step (database/schema.sql,
		/// as embedded in Telrino.OnTime) only. Drop removes it.
		/// </summary>
		internal static string CreateVersion1() {
			string conString = Create( false );
			using( System.IO.Stream stream = typeof(OnTimeDatabase).Assembly.GetManifestResourceStream( "Telrino.OnTime.DataLayer.schema.sql" ) )
			using( System.IO.StreamReader reader = new System.IO.StreamReader( stream ) ) {
				new DataAccess( conString ).ExecuteNonQuery( reader.ReadToEnd() );
			}
			return conString;
		}

		/// <summary>
		/// Drops the database and ends the connections to it. An autovacuum worker visiting it can't
		/// be ended by the (non-superuser) test role, so a refusal is tried again shortly after.
		/// </summary>
		internal static void Drop( string conString ) {
			string name = new Npgsql.NpgsqlConnectionStringBuilder( conString ).Database;
			for( int attempt = 1; ; attempt++ ) {
				try {
					new DataAccess( ConString ).ExecuteNonQuery( "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)" );
					return;
				}
				catch( SqlPermissionDeniedException ) when( attempt < 20 ) {
					System.Threading.Thread.Sleep( 500 );
				}
			}
		}
	}
}
