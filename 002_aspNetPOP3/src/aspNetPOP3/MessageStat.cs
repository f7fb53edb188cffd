using System;
using System.Globalization;

namespace aspNetPOP3
{
	/// <summary>
	/// One line of a message listing: MessageSizeListing gives number and size, MessageUniqueIdListing
	/// gives number and unique id.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class MessageStat
	{
		#region Private Fields
		private int messageNumber;
		private int size = -1;
		private string uniqueId;
		#endregion Private Fields

		#region Constructors
		/// <summary>
		/// Reads a listing line: the server's message number followed by the size in bytes, or by
		/// the unique id when isUniqueIdLine is true.
		/// </summary>
		public MessageStat(string line, bool isUniqueIdLine)
		{
			string[] words = ResponseHelper.SplitWords(line);
			if ((words == null) || (words.Length < 2))
			{
				throw new FormatException("Not a message listing line: " + line);
			}
			// The server counts from one; the POP3 methods take zero-based numbers.
			messageNumber = int.Parse(words[0], CultureInfo.InvariantCulture) - 1;
			if (isUniqueIdLine == true)
			{
				uniqueId = words[1];
			}
			else
			{
				size = int.Parse(words[1], CultureInfo.InvariantCulture);
			}
		}
		#endregion Constructors

		#region Public Properties
		/// <summary>
		/// The zero-based message number, as GetMessage, GetHeaders and Delete take it.
		/// </summary>
		public int MessageNumber
		{
			get
			{
				return messageNumber;
			}
		}

		/// <summary>
		/// The size in bytes; -1 for a unique-id line.
		/// </summary>
		public int Size
		{
			get
			{
				return size;
			}
		}

		/// <summary>
		/// The server's unique id of the message; null for a size line.
		/// </summary>
		public string UniqueId
		{
			get
			{
				return uniqueId;
			}
		}
		#endregion Public Properties
	}
}
