// Replacement for the MIME library aspNetMime (Utility), which can't be had: e-mail date
// conversion, done by MimeKit's date parser.
using System;

namespace aspNetMime
{
	[CLSCompliant(true)]
	public static class Utility
	{
		/// <summary>
		/// The time of an e-mail Date header, in UTC.
		/// </summary>
		public static DateTime FromEmailDate(string date)
		{
			return FromEmailDate(date, TimeSpan.Zero);
		}

		/// <summary>
		/// The time of an e-mail Date header, in UTC shifted by offset. Throws FormatException when
		/// the text is no date.
		/// </summary>
		public static DateTime FromEmailDate(string date, TimeSpan offset)
		{
			DateTimeOffset value;
			if ((date == null) || (MimeKit.Utils.DateUtils.TryParse(date, out value) == false))
			{
				throw new FormatException("Not an e-mail date: " + date);
			}
			return DateTime.SpecifyKind(value.UtcDateTime + offset, DateTimeKind.Unspecified);
		}
	}
}
