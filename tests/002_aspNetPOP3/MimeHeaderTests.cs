using System;
using aspNetMime;
using Xunit;

namespace Telrino.Tests.Pop3
{
	/// <summary>
	/// Header text parsed through the aspNetMime replacement the way POP3.HeaderTable fills a row.
	/// </summary>
	public class MimeHeaderTests
	{
		private const string Headers =
			"From: \"Jane Doe\" <jane@example.test>\r\n" +
			"To: bob@example.test, \"Carl\" <carl@example.test>\r\n" +
			"Cc: dan@example.test\r\n" +
			"Subject: =?UTF-8?B?SGVsbG8gd29ybGQ=?=\r\n" +
			"Date: Tue, 01 Jul 2003 10:52:37 +0200\r\n" +
			"Content-Type: text/plain;\r\n charset=iso-8859-1\r\n" +
			"\r\n";

		[Fact]
		public void HeaderTableFieldsComeFromTheParsedHeaders()
		{
			MimeMessage m = new MimeMessage(Headers);

			Assert.Equal("Jane Doe", m.From.Name);
			Assert.Equal("jane@example.test", m.From.EmailAddress);
			Assert.Equal("bob@example.test, Carl <carl@example.test>", m.To.ToString());
			Assert.Equal("dan@example.test", m.CC.ToString());
			Assert.Equal("Hello world", Header.EmptyHeader(m.Subject).Value);
			Assert.Equal("Tue, 01 Jul 2003 10:52:37 +0200", m.Date);
			// Converted to UTC, then shifted by the POP3 object's DateTimeOffset.
			Assert.Equal(new DateTime(2003, 7, 1, 9, 52, 37), Utility.FromEmailDate(m.Date, TimeSpan.FromHours(1)));
			Assert.Equal("text/plain; charset=iso-8859-1", Header.EmptyHeader(m.ContentType).Value);
			Assert.Equal("iso-8859-1", m.CharSet);
		}

		[Fact]
		public void MissingHeadersLeaveTheirCellsEmpty()
		{
			MimeMessage m = new MimeMessage("Subject: only\r\n\r\n");

			Assert.Null(m.From);
			Assert.Null(m.To);
			Assert.Null(m.Date);
			Assert.Equal(string.Empty, Header.EmptyHeader(m.ContentTransferEncoding).Value);
			Assert.Throws<FormatException>(() => Utility.FromEmailDate("not a date", TimeSpan.Zero));
		}
	}
}
