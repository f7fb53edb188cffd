// Replacement for the MIME library aspNetMime (MimePartCollection), which can't be had: the
// messages GetMessages collects.
using System;
using System.Collections.ObjectModel;

namespace aspNetMime
{
	/// <summary>
	/// A list of parsed messages.
	/// </summary>
	[CLSCompliant(true)]
	public class MimePartCollection : Collection<MimeMessage>
	{
	}
}
