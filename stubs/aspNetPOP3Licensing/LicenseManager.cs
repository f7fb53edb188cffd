// Stand-in for the POP3 component's licence manager, which can't be had. It never finds or
// accepts a licence: no licence file is found, every licence given is refused, and no licence
// data ever passes the expiry or validity check.
using System;

namespace aspNetPOP3
{
	/// <summary>
	/// Licence stand-in: finds no licence and refuses every licence it is given.
	/// </summary>
	internal static class LicenseManager
	{
		private const string Refusal = "No licence for the POP3 component is found or accepted (licence stand-in).";

		/// <summary>
		/// Loads the licence file at path; null means the default licence file, which is never
		/// found (null is returned). A given file is refused.
		/// </summary>
		internal static LicenseData Load(string path)
		{
			if (path == null)
			{
				return null;
			}
			throw Refuse();
		}

		/// <summary>
		/// Loads a licence from its XML text: always refused.
		/// </summary>
		internal static LicenseData Load(string xml, object unused)
		{
			throw Refuse();
		}

		internal static string GetExpirationDate(LicenseData data)
		{
			throw Refuse();
		}

		internal static void CheckExpiration(LicenseData data)
		{
			throw Refuse();
		}

		internal static void Validate(LicenseData data)
		{
			throw Refuse();
		}

		private static Exception Refuse()
		{
			return new System.ComponentModel.LicenseException(typeof(POP3), null, Refusal);
		}
	}
}
