// Replacement for the MIME library aspNetMime (MimeMessage), which can't be had. It holds only the
// members the POP3 component calls and hands the MIME parsing to the NuGet package MimeKit. Its
// licence loaders are stand-ins that refuse every licence.
using System;
using System.IO;
using System.Text;

namespace aspNetMime
{
	/// <summary>
	/// A parsed e-mail message, or the headers of one.
	/// </summary>
	[CLSCompliant(true)]
	public class MimeMessage
	{
		#region Private Fields
		private MimeKit.MimeMessage message;
		#endregion Private Fields

		#region Constructors
		/// <summary>
		/// Parses message text, or header text alone.
		/// </summary>
		public MimeMessage(string text) : this(text, null)
		{
		}

		/// <summary>
		/// Parses message text, or header text alone; encoding is the charset assumed for header
		/// text that names none.
		/// </summary>
		public MimeMessage(string text, Encoding encoding)
		{
			Encoding textEncoding = (encoding != null) ? encoding : Encoding.UTF8;
			this.message = Parse(textEncoding.GetBytes((text != null) ? text : string.Empty), encoding);
		}

		private MimeMessage(MimeKit.MimeMessage message)
		{
			this.message = message;
		}
		#endregion Constructors

		#region Public Static Methods
		public static MimeMessage ParseBinary(byte[] bytes)
		{
			return ParseBinary(bytes, null);
		}

		/// <summary>
		/// Parses the raw bytes of a message; encoding is the charset assumed for text that names
		/// none.
		/// </summary>
		public static MimeMessage ParseBinary(byte[] bytes, Encoding encoding)
		{
			return new MimeMessage(Parse(bytes, encoding));
		}

		/// <summary>
		/// Licence stand-in: every licence file is refused.
		/// </summary>
		public static void LoadLicenseFile(string path)
		{
			throw Refuse();
		}

		/// <summary>
		/// Licence stand-in: every licence text is refused.
		/// </summary>
		public static void LoadLicenseString(string xml)
		{
			throw Refuse();
		}
		#endregion Public Static Methods

		#region Public Properties
		/// <summary>
		/// The first sender in the From header; null when there is none.
		/// </summary>
		public Address From
		{
			get
			{
				foreach (MimeKit.MailboxAddress mailbox in message.From.Mailboxes)
				{
					return new Address(mailbox);
				}
				return null;
			}
		}

		/// <summary>
		/// The To recipients; null when the header is missing.
		/// </summary>
		public AddressList To
		{
			get
			{
				return AddressList.From(message.To);
			}
		}

		/// <summary>
		/// The Cc recipients; null when the header is missing.
		/// </summary>
		public AddressList CC
		{
			get
			{
				return AddressList.From(message.Cc);
			}
		}

		/// <summary>
		/// The subject, decoded; null when the header is missing.
		/// </summary>
		public Header Subject
		{
			get
			{
				return GetHeader(MimeKit.HeaderId.Subject);
			}
		}

		public Header ContentType
		{
			get
			{
				return GetHeader(MimeKit.HeaderId.ContentType);
			}
		}

		public Header ContentTransferEncoding
		{
			get
			{
				return GetHeader(MimeKit.HeaderId.ContentTransferEncoding);
			}
		}

		/// <summary>
		/// The Date header as written in the message; null when it is missing.
		/// </summary>
		public string Date
		{
			get
			{
				Header date = GetHeader(MimeKit.HeaderId.Date);
				return (date != null) ? date.Value : null;
			}
		}

		/// <summary>
		/// The charset named in the Content-Type header; null when none is named.
		/// </summary>
		public string CharSet
		{
			get
			{
				MimeKit.ContentType contentType;
				Header header = this.ContentType;
				if ((header != null) && MimeKit.ContentType.TryParse(header.Value, out contentType))
				{
					return contentType.Charset;
				}
				return null;
			}
		}

		/// <summary>
		/// The text of the main body: the plain-text body, else the HTML body; null when there is
		/// neither.
		/// </summary>
		public string MainBody
		{
			get
			{
				string body = message.TextBody;
				return (body != null) ? body : message.HtmlBody;
			}
		}
		#endregion Public Properties

		#region Private Methods
		private static MimeKit.MimeMessage Parse(byte[] bytes, Encoding encoding)
		{
			MimeKit.ParserOptions options = MimeKit.ParserOptions.Default.Clone();
			if (encoding != null)
			{
				options.CharsetEncoding = encoding;
			}
			using (MemoryStream stream = new MemoryStream((bytes != null) ? bytes : new byte[0], false))
			{
				return MimeKit.MimeMessage.Load(options, stream);
			}
		}

		private Header GetHeader(MimeKit.HeaderId id)
		{
			// MimeKit keeps the Content-* headers with the body entity, not with the message.
			MimeKit.HeaderList headers = message.Headers;
			if ((headers.IndexOf(id) < 0) && (message.Body != null))
			{
				headers = message.Body.Headers;
			}
			int index = headers.IndexOf(id);
			if (index < 0)
			{
				return null;
			}
			return new Header(headers[index].Value.Trim());
		}

		private static Exception Refuse()
		{
			return new System.ComponentModel.LicenseException(typeof(MimeMessage), null, "No licence for the MIME library is accepted (licence stand-in).");
		}
		#endregion Private Methods
	}
}
