using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace aspNetPOP3
{
	/// <summary>
	/// Takes server replies apart: the status line, the body of a multi-line reply, its words and
	/// lines.
	/// </summary>
	internal static class ResponseHelper
	{
		#region Internal Static Methods
		/// <summary>
		/// The second word of a status line as a number, for example 512 for a reply reporting
		/// 512 units after the status. -1 when there is no such word or it is not a number.
		/// </summary>
		internal static int ParseSecondInt(string statusLine)
		{
			int value;
			string[] words = SplitWords(statusLine);
			if ((words != null) && (words.Length > 1) && int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return -1;
		}

		/// <summary>
		/// The body of a multi-line reply (see ExtractBody) as text in the given encoding.
		/// </summary>
		internal static string DecodeBody(byte[] reply, Encoding encoding)
		{
			return encoding.GetString(ExtractBody(reply));
		}

		/// <summary>
		/// Removes the status line and the terminator line from a multi-line reply and undoes the
		/// dot-stuffing: a line the server sent starting with two dots starts with one. The line end
		/// of the last line stays.
		/// </summary>
		internal static byte[] ExtractBody(byte[] reply)
		{
			if (reply == null)
			{
				return new byte[0];
			}
			int start = IndexOf(reply, reply.Length, ProtocolBytes.CrLfBytes, 0);
			if (start < 0)
			{
				return new byte[0];
			}
			start += ProtocolBytes.CrLfBytes.Length;
			int end = reply.Length;
			if (EndsWith(reply, end, ProtocolBytes.TerminatorBytes))
			{
				end -= ProtocolBytes.DotTerminatorBytes.Length;
			}
			MemoryStream body = new MemoryStream(Math.Max(end - start, 0));
			int pos = start;
			// The search starts at the status line's own line end, so a stuffed first line is found too.
			int hit = IndexOf(reply, end, ProtocolBytes.DotStuffBytes, start - ProtocolBytes.CrLfBytes.Length);
			while (hit > -1)
			{
				// Everything up to and including the first dot is kept; the second dot is dropped.
				int secondDot = hit + ProtocolBytes.DotBytes.Length;
				body.Write(reply, pos, secondDot - pos);
				pos = secondDot + 1;
				hit = IndexOf(reply, end, ProtocolBytes.DotStuffBytes, pos);
			}
			if (end > pos)
			{
				body.Write(reply, pos, end - pos);
			}
			return body.ToArray();
		}

		/// <summary>
		/// The words of a line, split at blanks and line ends. Null for a null line.
		/// </summary>
		internal static string[] SplitWords(string line)
		{
			if (line == null)
			{
				return null;
			}
			return line.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// The lines of a listing, split at CR LF (or a bare LF). Empty lines are kept as empty
		/// strings.
		/// </summary>
		internal static string[] SplitLines(string text)
		{
			if (text == null)
			{
				return new string[0];
			}
			return text.Replace("\r\n", "\n").Split('\n');
		}

		/// <summary>
		/// The index of the first occurrence of pattern in the first length bytes of bytes, from
		/// start on; -1 if there is none.
		/// </summary>
		internal static int IndexOf(byte[] bytes, int length, byte[] pattern, int start)
		{
			for (int i = Math.Max(start, 0); i <= length - pattern.Length; i++)
			{
				int j = 0;
				while ((j < pattern.Length) && (bytes[i + j] == pattern[j]))
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Whether the first length bytes of bytes end with pattern.
		/// </summary>
		internal static bool EndsWith(byte[] bytes, int length, byte[] pattern)
		{
			return (length >= pattern.Length) && (IndexOf(bytes, length, pattern, length - pattern.Length) > -1);
		}
		#endregion Internal Static Methods
	}
}
