namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Rights that hold for the whole installation. The numbers are stored in userpermissions.feature.
	/// </summary>
	public enum SecuredFeatures {
		Administration = 1,
		ManageUsers = 2,
		EditProject = 3,
		EditCustomer = 4,
		CustomerPortalAccess = 5,
		Customer_Portal_Administration = 6
	}
}
