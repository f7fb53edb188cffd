using System;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The database refused the signed-in database user an operation (PostgreSQL error 42501).
	/// </summary>
	[Serializable]
	public class SqlPermissionDeniedException : Exception {
		public SqlPermissionDeniedException( string message, Exception inner ) : base( message, inner ) {
		}
	}
}
