// A licence stand-in for the product's activation key, compiled into Telrino.OnTime. No key can
// be had here, so Deserialize() never finds one and every check refuses (see README, stubs).
using System;
using System.Collections;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The activation key of an installation: the products it licenses, its expiry, whether it
	/// is a demo or a new installation, and the number of customer-portal seats.
	/// </summary>
	public class ActivationKey {

		#region Private Members

		private ArrayList _products = new ArrayList();
		private DateTime _expiration = DateTime.MinValue;
		private bool _isDemo;
		private bool _isNewInstallation;
		private int _customerPortalLicenses;

		#endregion

		private ActivationKey() {
		}

		/// <summary>
		/// The installation's key; null when there is none, which is always the case here.
		/// </summary>
		public static ActivationKey Deserialize() {
			return null;
		}

		public bool IsDemo {
			get { return this._isDemo; }
		}

		public bool IsNewInstallation {
			get { return this._isNewInstallation; }
		}

		/// <summary>
		/// Whether the key licenses the product.
		/// </summary>
		public bool VerifyClientAccess( ValidProducts product ) {
			return this._products.Contains( product );
		}

		public DateTime GetProductExpiration() {
			return this._expiration;
		}

		/// <summary>
		/// The licensed customer-portal seats less the customer contacts stored.
		/// </summary>
		public int GetRemainingCustomerPortalLicenses() {
			object used = new DataAccess().ExecuteScalar( "SELECT COUNT(*) FROM customercontacts" );
			return this._customerPortalLicenses - Convert.ToInt32( used );
		}
	}
}
