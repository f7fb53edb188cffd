/*
 * Catches the mail the site sends. The constructor binds a free loopback port and starts a
 * background thread that serves one client at a time, answers every SMTP command with a fixed
 * success reply, and stores each DATA body. WaitForMessage polls that list under the same lock the
 * thread writes under. Dispose stops the listener, which makes the blocked accept throw and ends
 * the thread quietly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Telrino.Tests.CustomerPortalAdmin
{
	/// <summary>
	/// A one-connection-at-a-time SMTP listener on a loopback port that keeps what it receives.
	/// </summary>
	public sealed class SmtpSink : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free port, which Port then reports.
		/// </summary>
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly List<string> _messages = new List<string>();

		public SmtpSink()
		{
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

		/// <summary>Waits up to 20 s for the n-th message (headers and body).</summary>
		public string WaitForMessage(int n = 1)
		{
			// 200 polls of 100 ms give about 20 s. Null means fewer than n messages arrived, which
			// is how a test checks that no mail was sent.
			for (int i = 0; i < 200; i++)
			{
				lock (_messages)
					if (_messages.Count >= n) return _messages[n - 1];
				Thread.Sleep(100);
			}
			return null;
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					using (TcpClient client = _listener.AcceptTcpClient())
					using (NetworkStream stream = client.GetStream())
					{
						StreamReader reader = new StreamReader(stream, Encoding.ASCII);
						StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
						writer.WriteLine("220 localhost");
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							string command = line.ToUpperInvariant();
							if (command.StartsWith("DATA"))
							{
								writer.WriteLine("354 go on");
								StringBuilder data = new StringBuilder();
								// The body runs until a line holding a single ".", and the lines
								// are kept exactly as received.
								while ((line = reader.ReadLine()) != null && line != ".")
									data.AppendLine(line);
								lock (_messages) _messages.Add(data.ToString());
								writer.WriteLine("250 ok");
							}
							else if (command.StartsWith("QUIT"))
							{
								writer.WriteLine("221 bye");
								break;
							}
							else
								writer.WriteLine(command.StartsWith("EHLO") ? "250 localhost" : "250 ok");
						}
					}
				}
			}
			catch (Exception) { }
		}

		public void Dispose() => _listener.Stop();
	}
}
