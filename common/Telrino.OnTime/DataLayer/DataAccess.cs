using System;
using System.Data;
using Npgsql;
using Telrino.OnTime.Settings;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Base of the data classes: runs parameterised SQL against PostgreSQL and returns DataSets.
	/// Classes built without a connection string take it from the AppSettings in the AppDomain
	/// data slot "AppSettings". PostgreSQL's
	/// permission-denied error (42501) is raised as SqlPermissionDeniedException.
	/// </summary>
	public class DataAccess {

		#region Private Members

		private string _conString;

		#endregion

		#region Constructor

		/// <summary>
		/// Uses the connection string of the shared settings (see ConnectionString).
		/// </summary>
		public DataAccess() : this( null ) {
		}

		/// <summary>
		/// Uses the given connection string; null means the shared settings' one.
		/// </summary>
		public DataAccess( string conString ) {
			this._conString = conString;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The given connection string, else AppSettings.ConString from the slot "AppSettings".
		/// </summary>
		public string ConnectionString {
			get {
				if( this._conString != null ) {
					return this._conString;
				}
				AppSettings settings = AppDomain.CurrentDomain.GetData( "AppSettings" ) as AppSettings;
				if( settings != null && !string.IsNullOrEmpty( settings.ConString ) ) {
					return settings.ConString;
				}
				return null;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// A parameter for the SQL texts below (":name" or "@name" in the text).
		/// </summary>
		public static NpgsqlParameter Param( string name, object value ) {
			return new NpgsqlParameter( name, value ?? DBNull.Value );
		}

		/// <summary>
		/// Runs a query; its result sets become Tables[0], Tables[1], …
		/// </summary>
		public DataSet GetDataSet( string sql, params NpgsqlParameter[] parameters ) {
			DataSet ds = new DataSet();
			Run( sql, parameters, delegate( NpgsqlCommand cmd ) {
				using( NpgsqlDataAdapter adapter = new NpgsqlDataAdapter( cmd ) ) {
					adapter.Fill( ds );
				}
				return null;
			} );
			return ds;
		}

		/// <summary>
		/// Runs a statement; returns the number of rows it touched.
		/// </summary>
		public int ExecuteNonQuery( string sql, params NpgsqlParameter[] parameters ) {
			return (int)Run( sql, parameters, delegate( NpgsqlCommand cmd ) { return cmd.ExecuteNonQuery(); } );
		}

		/// <summary>
		/// Runs a query; returns the first column of its first row, or null.
		/// </summary>
		public object ExecuteScalar( string sql, params NpgsqlParameter[] parameters ) {
			object result = Run( sql, parameters, delegate( NpgsqlCommand cmd ) { return cmd.ExecuteScalar(); } );
			return result == DBNull.Value ? null : result;
		}

		/// <summary>
		/// Opens a connection, runs the command in it and closes it again.
		/// </summary>
		protected object Run( string sql, NpgsqlParameter[] parameters, Func<NpgsqlCommand, object> action ) {
			try {
				using( NpgsqlConnection connection = new NpgsqlConnection( this.ConnectionString ) ) {
					connection.Open();
					using( NpgsqlCommand cmd = new NpgsqlCommand( sql, connection ) ) {
						if( parameters != null ) {
							cmd.Parameters.AddRange( parameters );
						}
						return action( cmd );
					}
				}
			}
			catch( PostgresException e ) when( e.SqlState == "42501" ) {
				throw new SqlPermissionDeniedException( e.MessageText, e );
			}
		}

		#endregion
	}
}
