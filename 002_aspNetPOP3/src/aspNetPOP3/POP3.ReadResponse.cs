#region Using Directives
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
#endregion Using Directives

#region aspNetPOP3 namespace
namespace aspNetPOP3
{
	public partial class POP3
	{
		#region Private Methods
		/// <summary>
		/// Reads the server's reply to a command through the socket, whatever way its bytes arrive:
		/// a single-line reply up to its line end, a multi-line reply (listings, message retrieval,
		/// top lines) up to the terminator line. Returns the whole reply with its status line. Every
		/// chunk received is logged; ServerResponse is raised once the reply is complete. An error
		/// reply, which is always one line, throws POP3Exception with its status line.
		/// </summary>
		private byte[] ReadResponse(StringHolder command, bool isMultiLineMode) // throws POP3Exception
		{
			bool expectMultiLine = (isMultiLineMode == true) || command.IsMultiLine;
			MemoryStream reply = new MemoryStream();
			byte[] buffer = new byte[ProtocolBytes.BufferSize];
			int statusLineLength = -1;
			while (true)
			{
				int count = socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
				if (count <= 0)
				{
					throw new POP3Exception("The POP3 server closed the connection before its reply was complete.");
				}
				byte[] chunk = new byte[count];
				Buffer.BlockCopy(buffer, 0, chunk, 0, count);
				this.LogToMemory(chunk, 0, count, true);
				reply.Write(chunk, 0, count);

				byte[] received = reply.GetBuffer();
				int length = (int)reply.Length;
				if (statusLineLength < 0)
				{
					statusLineLength = ResponseHelper.IndexOf(received, length, ProtocolBytes.CrLfBytes, 0);
					if (statusLineLength < 0)
					{
						continue;
					}
					statusLineLength += ProtocolBytes.CrLfBytes.Length;
				}
				// An error reply has no body, whatever the command.
				if ((expectMultiLine == false) || (received[0] != ProtocolBytes.DefaultByteMarker))
				{
					break;
				}
				if ((length >= ProtocolBytes.TerminatorBytes.Length) && this.EndsWithTerminator(received, length))
				{
					break;
				}
			}
			byte[] bytes = reply.ToArray();

			if (serverResponse != null)
			{
				this.OnServerResponse(new ServerResponseEventArgs(command.Text, this.CreateString(bytes), bytes.Length));
			}
			if (bytes[0] != ProtocolBytes.DefaultByteMarker)
			{
				throw new POP3Exception(this.CreateString(bytes).Trim());
			}

			// A retrieved 8-bit message that names its charset is handed on re-encoded in the
			// encoding replies are read with (RequestEncoding), so its text comes out right.
			if (this.IsDetectEightBitEmailsEnabled(isMultiLineMode) == true)
			{
				string charset = this.DetectWhetherToExtractContentBuffer(this.CreateString(ResponseHelper.ExtractBody(bytes)));
				if (charset != null)
				{
					Encoding messageEncoding = null;
					try
					{
						messageEncoding = Encoding.GetEncoding(charset);
					}
					catch (ArgumentException)
					{
						// An unknown charset leaves the bytes as they came.
					}
					if ((messageEncoding != null) && (messageEncoding.CodePage != requestEncoding.CodePage))
					{
						string content = messageEncoding.GetString(bytes, statusLineLength, bytes.Length - statusLineLength);
						MemoryStream converted = new MemoryStream();
						converted.Write(bytes, 0, statusLineLength);
						byte[] contentBytes = requestEncoding.GetBytes(content);
						converted.Write(contentBytes, 0, contentBytes.Length);
						bytes = converted.ToArray();
					}
				}
			}
			return bytes;
		}
		#endregion Private Methods
	}
}
#endregion aspNetPOP3 namespace
