using System;

namespace Telrino.Common.ExceptionManagement {
	/// <summary>
	/// Entry point for recording exceptions that were handled; see ExceptionPublisher.
	/// </summary>
	public sealed class ExceptionManager {
		private ExceptionManager() {
		}

		/// <summary>
		/// Records the exception where ExceptionPublisher.ConnectionString points, else through
		/// Trace. Never throws, so it is safe inside catch blocks.
		/// </summary>
		public static void Publish( Exception e ) {
			if( e != null ) {
				ExceptionPublisher.Publish( e );
			}
		}
	}
}
