namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The oldest product versions that can use the database (table minproductversions).
	/// </summary>
	public class MinProductVersions {
		public int MinOnTimeWebVersion;
		public int MinEmailServiceVersion;
	}
}
