namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The products an activation key can license.
	/// </summary>
	public enum ValidProducts {
		OnTimeWeb = 1,
		OnTimeForCustomerPortal = 2,
		ProductVSNet = 3
	}
}
