namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The oldest product versions that can use the database (table min_product_versions).
	/// </summary>
	public class MinProductVersions {
		public int MinOnTimeWebVersion;
		public int MinEmailServiceVersion;
		public int MinVSNetVersion;
	}
}
