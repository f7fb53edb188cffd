using System;
using System.Data;
using aspNetMime;

namespace aspNetPOP3
{
	#region POP3LogEventArgs
	/// <summary>
	/// Carries one log entry to the LogEvent handlers.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class POP3LogEventArgs : EventArgs
	{
		private string logEntry;

		/// <summary>
		/// The entry as written to the log: time stamp followed by the text.
		/// </summary>
		public string LogEntry
		{
			get
			{
				return logEntry;
			}
			set
			{
				logEntry = value;
			}
		}
	}
	#endregion POP3LogEventArgs

	#region DownloadHeadersEventArgs
	/// <summary>
	/// Raised by GetHeaders with the header text of one message.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class DownloadHeadersEventArgs : EventArgs
	{
		private string text;

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
	}
	#endregion DownloadHeadersEventArgs

	#region DownloadHeadersRowEventArgs
	/// <summary>
	/// Raised by HeaderTable for each row, with the header text (null when the fetch failed) and
	/// the row as filled so far.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class DownloadHeadersRowEventArgs : EventArgs
	{
		private string text;
		private DataRow headerRow;

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public DataRow HeaderRow
		{
			get
			{
				return headerRow;
			}
			set
			{
				headerRow = value;
			}
		}
	}
	#endregion DownloadHeadersRowEventArgs

	#region DownloadMessageEventArgs
	/// <summary>
	/// Raised by GetMessage with the parsed message and its raw text.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class DownloadMessageEventArgs : EventArgs
	{
		private MimeMessage message;
		private string text;

		public DownloadMessageEventArgs(MimeMessage message, string text)
		{
			this.message = message;
			this.text = text;
		}

		public MimeMessage Message
		{
			get
			{
				return message;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
		}
	}
	#endregion DownloadMessageEventArgs

	#region DownloadMessageRowEventArgs
	/// <summary>
	/// Raised by MessageTable for each row, with the parsed message (null when parsing failed),
	/// the row and the raw message text.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class DownloadMessageRowEventArgs : EventArgs
	{
		private MimeMessage message;
		private DataRow messageRow;
		private string text;

		public DownloadMessageRowEventArgs(MimeMessage message, DataRow messageRow, string text)
		{
			this.message = message;
			this.messageRow = messageRow;
			this.text = text;
		}

		public MimeMessage Message
		{
			get
			{
				return message;
			}
		}

		public DataRow MessageRow
		{
			get
			{
				return messageRow;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
		}
	}
	#endregion DownloadMessageRowEventArgs

	#region ServerResponseEventArgs
	/// <summary>
	/// Raised after each reply the server sends: the command it answers (empty for the greeting),
	/// the reply text and the number of bytes received.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class ServerResponseEventArgs : EventArgs
	{
		private string command;
		private string data;
		private int dataCount;

		public ServerResponseEventArgs(string command, string data, int dataCount)
		{
			this.command = command;
			this.data = data;
			this.dataCount = dataCount;
		}

		public string Command
		{
			get
			{
				return command;
			}
		}

		public string Data
		{
			get
			{
				return data;
			}
		}

		public int DataCount
		{
			get
			{
				return dataCount;
			}
		}
	}
	#endregion ServerResponseEventArgs
}
