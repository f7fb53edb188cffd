using System;
using System.Collections.Specialized;

namespace aspNetPOP3
{
	/// <summary>
	/// A plain spam check: a message is black-listed when its text (headers or whole message, as
	/// loaded) contains one of the listed entries, such as a sender address, a domain or a word.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class BlackListChecker
	{
		#region Private Fields
		private StringCollection entries = new StringCollection();
		private string text = string.Empty;
		#endregion Private Fields

		#region Public Properties
		/// <summary>
		/// The black list. Entries are matched without regard to case anywhere in the loaded text;
		/// blank entries are ignored.
		/// </summary>
		public StringCollection Entries
		{
			get
			{
				return entries;
			}
		}
		#endregion Public Properties

		#region Public Methods
		/// <summary>
		/// Loads the text the next IsBlackListed call checks.
		/// </summary>
		public void LoadText(string text)
		{
			this.text = (text == null) ? string.Empty : text;
		}

		public bool IsBlackListed()
		{
			foreach (string entry in entries)
			{
				if ((entry != null) && (entry.Trim().Length > 0) &&
					(text.IndexOf(entry.Trim(), StringComparison.OrdinalIgnoreCase) > -1))
				{
					return true;
				}
			}
			return false;
		}
		#endregion Public Methods
	}
}
