// Stand-in for the POP3 component's licence data, which can't be had. No instance is ever made,
// because the stand-in LicenseManager finds and accepts no licence.
using System;

namespace aspNetPOP3
{
	/// <summary>
	/// Licence stand-in: the data a licence would carry for the MIME library. It carries none.
	/// </summary>
	internal sealed class LicenseData
	{
		private LicenseData()
		{
		}

		/// <summary>
		/// The MIME library's licence text: none.
		/// </summary>
		internal string MimeLicenseString
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The path of the MIME library's licence file: none.
		/// </summary>
		internal string MimeLicenseFile
		{
			get
			{
				return null;
			}
		}
	}
}
