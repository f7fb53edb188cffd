using System;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Versions of this build and of the database schema it expects, and other fixed values.
	/// The database keeps its schema version in schemaversion and, in minproductversions, the
	/// oldest product versions that can still use it.
	/// </summary>
	public sealed class OnTimeConstants {
		private OnTimeConstants() {
		}

		/// <summary>
		/// The schema version database/schema.sql and then database/upgrade-2.sql create.
		/// </summary>
		public const int CurrentDBVersion = 2;

		public const int CurrentWebDBVersion = CurrentDBVersion;
		public const int CurrentWebProductVersion = 1;
		public const int CurrentEmailServiceDBVersion = CurrentDBVersion;
		public const int CurrentEmailServiceVersion = 1;

		/// <summary>
		/// Help files, in the program's folder (Utils.GetWinAppPath()).
		/// </summary>
		public const string HelpFileAdministratorGuide = "AdministratorGuide.chm";
		public const string HelpFileVsNetUserGuide = "VSNetUserGuide.chm";

		/// <summary>
		/// Stands for "no date": dates on or before it are shown blank.
		/// </summary>
		public static readonly DateTime MinValidDate = new DateTime( 1900, 1, 1 );
	}
}
