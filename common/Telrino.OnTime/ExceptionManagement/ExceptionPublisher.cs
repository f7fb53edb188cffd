using System;
using System.Diagnostics;
using Telrino.OnTime.DataLayer;

namespace Telrino.Common.ExceptionManagement {
	/// <summary>
	/// Records exceptions in the table exceptionlog of the database ConnectionString names;
	/// without one, or when that fails, through Trace.
	/// </summary>
	public class ExceptionPublisher {

		/// <summary>
		/// The database to record into; null or "" means Trace only.
		/// </summary>
		public static string ConnectionString { get; set; }

		/// <summary>
		/// Records the exception; never throws.
		/// </summary>
		public static void Publish( Exception e ) {
			try {
				if( !string.IsNullOrEmpty( ConnectionString ) ) {
					new DataAccess( ConnectionString ).ExecuteNonQuery(
						"INSERT INTO exceptionlog (loggedat, machinename, exceptiontype, message, details) VALUES (now(), @machine, @type, @message, @details)",
						DataAccess.Param( "machine", Environment.MachineName ),
						DataAccess.Param( "type", e.GetType().FullName ),
						DataAccess.Param( "message", e.Message ),
						DataAccess.Param( "details", e.ToString() ) );
					return;
				}
			}
			catch( Exception failure ) {
				Trace.WriteLine( "Exception could not be recorded: " + failure.Message );
			}
			try {
				Trace.WriteLine( e.ToString() );
			}
			catch {
			}
		}
	}
}
