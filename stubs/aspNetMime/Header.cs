// Replacement for the MIME library aspNetMime (Header), which can't be had: one header field's
// value, as the POP3 component reads it.
using System;

namespace aspNetMime
{
	/// <summary>
	/// The value of one header field, unfolded and decoded.
	/// </summary>
	[CLSCompliant(true)]
	public class Header
	{
		private string value;

		internal Header(string value)
		{
			this.value = value;
		}

		public string Value
		{
			get
			{
				return value;
			}
		}

		/// <summary>
		/// The header itself, or an empty header (Value "") for a missing one.
		/// </summary>
		public static Header EmptyHeader(Header header)
		{
			return (header != null) ? header : new Header(string.Empty);
		}
	}
}
