using System;
using System.Data;
using System.IO;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// One database as a whole: whether it can be reached, its schema version, the product
	/// versions it allows, and bringing it up to the current schema. A database without the
	/// schema counts as version 0.
	/// </summary>
	public class OnTimeDatabase : DataAccess {

		/// <summary>
		/// The upgrade steps: UpgradeScripts[n] brings version n to version n + 1. Each is a
		/// resource of this assembly: database/schema.sql for a database without the schema,
		/// database/upgrade-2.sql for version 1.
		/// </summary>
		private static readonly string[] UpgradeScripts = { "Telrino.OnTime.DataLayer.schema.sql", "Telrino.OnTime.DataLayer.upgrade-2.sql" };

		#region Constructor

		public OnTimeDatabase( string conString ) : base( conString ) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// True when a connection can be opened.
		/// </summary>
		public bool CanConnect() {
			try {
				using( NpgsqlConnection connection = new NpgsqlConnection( this.ConnectionString ) ) {
					connection.Open();
				}
				return true;
			}
			catch( Exception ) {
				return false;
			}
		}

		/// <summary>
		/// The schema version; 0 when the database has no schema yet. Throws
		/// SqlPermissionDeniedException when the user may not read it, other exceptions when the
		/// database cannot be read at all.
		/// </summary>
		public int GetDatabaseVersion() {
			try {
				object version = ExecuteScalar( "SELECT MAX(version) FROM schemaversion" );
				return version == null ? 0 : Convert.ToInt32( version );
			}
			catch( PostgresException e ) when( e.SqlState == "42P01" ) {
				return 0;
			}
		}

		/// <summary>
		/// The oldest product versions the database allows; null when it names none.
		/// </summary>
		public MinProductVersions GetMinProductVersions() {
			DataSet ds;
			try {
				ds = GetDataSet( "SELECT minontimewebversion, minemailserviceversion FROM minproductversions" );
			}
			catch( PostgresException e ) when( e.SqlState == "42P01" ) {
				return null;
			}
			if( ds.Tables[0].Rows.Count == 0 ) {
				return null;
			}
			DataRow row = ds.Tables[0].Rows[0];
			MinProductVersions versions = new MinProductVersions();
			versions.MinOnTimeWebVersion = Convert.ToInt32( row["minontimewebversion"] );
			versions.MinEmailServiceVersion = Convert.ToInt32( row["minemailserviceversion"] );
			return versions;
		}

		/// <summary>
		/// Runs the upgrade steps from the database's version up to CurrentDBVersion, each in
		/// one transaction. Nothing is done when the database is current or newer.
		/// </summary>
		public void UpgradeDatabase() {
			int version = GetDatabaseVersion();
			for( ; version < OnTimeConstants.CurrentDBVersion; version++ ) {
				string script;
				using( Stream stream = typeof(OnTimeDatabase).Assembly.GetManifestResourceStream( UpgradeScripts[version] ) )
				using( StreamReader reader = new StreamReader( stream ) ) {
					script = reader.ReadToEnd();
				}
				Run( script, null, delegate( NpgsqlCommand cmd ) {
					using( NpgsqlTransaction transaction = cmd.Connection.BeginTransaction() ) {
						cmd.Transaction = transaction;
						cmd.ExecuteNonQuery();
						transaction.Commit();
					}
					return null;
				} );
			}
		}

		#endregion
	}
}
