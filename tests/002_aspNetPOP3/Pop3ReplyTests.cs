using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using aspNetPOP3;
using Xunit;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.Pop3
{
	/// <summary>
	/// The licence refusal, then the reply reading behind the licence check: the POP3 object is made
	/// without its constructor and its private ReadResponse is called on a socket to a loopback fake
	/// server. Hidden strings are never printed or compared.
	/// </summary>
	public class Pop3ReplyTests
	{
		[Fact]
		public void NewPop3IsRefusedWithoutLicence()
		{
			Exception ex = Xunit.Record.Exception(() => new POP3("localhost", "user", "password"));
			Assert.NotNull(ex);
			// The component's own refusal is a plain Exception thrown by its licence check.
			Assert.Equal(typeof(Exception), ex.GetType());
			Assert.Equal("CheckLicense", ex.TargetSite.Name);
		}

		[Fact]
		public void SingleLineReplyIsReadToItsLineEndLoggedAndReported()
		{
			using (FakeServer server = new FakeServer("+OK 2 3", "20\r\n"))
			{
				POP3 pop = BehindLicence(server.Client);
				pop.LogInMemory = true;
				ServerResponseEventArgs seen = null;
				pop.ServerResponse += (sender, e) => seen = e;

				byte[] reply = Read(pop, new StringHolder(8, new object[] { 2 }), false);

				Assert.Equal("+OK 2 320\r\n", Encoding.ASCII.GetString(reply));
				Assert.NotNull(seen);
				Assert.Equal("+OK 2 320\r\n", seen.Data);
				Assert.Equal(11, seen.DataCount);
				Assert.True(pop.Log.Contains("+OK 2 3") && pop.Log.Contains("20\r\n"));
			}
		}

		[Fact]
		public void MultiLineReplyIsReadToASplitTerminatorAndUnstuffed()
		{
			string[] chunks = { "+OK 120 octets\r\nSubject: x\r\n\r\n", "..starts with a dot\r\nlast\r\n.\r", "\n" };
			using (FakeServer server = new FakeServer(chunks))
			{
				POP3 pop = BehindLicence(server.Client);

				byte[] reply = Read(pop, new StringHolder(9, new object[] { 1 }), true);

				Assert.Equal(string.Concat(chunks), Encoding.ASCII.GetString(reply));
				Assert.Equal("Subject: x\r\n\r\n.starts with a dot\r\nlast\r\n", Encoding.ASCII.GetString(ResponseHelper.ExtractBody(reply)));
			}
		}

		[Fact]
		public void ListingCommandIsReadToTheTerminatorWithoutMultiLineMode()
		{
			string[] chunks = { "+OK\r\n1 aaa\r\n", "2 bbb\r\n.\r\n" };
			using (FakeServer server = new FakeServer(chunks))
			{
				POP3 pop = BehindLicence(server.Client);

				byte[] reply = Read(pop, new StringHolder(14, null), false);

				Assert.Equal(string.Concat(chunks), Encoding.ASCII.GetString(reply));
			}
		}

		[Fact]
		public void ErrorReplyThrowsWithoutWaitingForATerminator()
		{
			using (FakeServer server = new FakeServer("-ERR no such message\r\n"))
			{
				POP3 pop = BehindLicence(server.Client);

				POP3Exception ex = Assert.Throws<POP3Exception>(() => Read(pop, new StringHolder(9, new object[] { 7 }), true));
				Assert.Equal("-ERR no such message", ex.Message);
			}
		}

		[Fact]
		public void OnlyListingRetrievalAndTopRepliesAreMultiLine()
		{
			for (int command = 1; command <= 14; command++)
			{
				bool expected = (command == 7) || (command == 9) || (command == 10) || (command == 14);
				Assert.True(expected == new StringHolder(command, new object[] { 1, 0 }).IsMultiLine, "command " + command);
			}
			// The greeting is only read: nothing is sent for it.
			Assert.Equal(string.Empty, new StringHolder(4, null).Text);
		}

		[Fact]
		public void ListingRepliesGiveMessageStats()
		{
			byte[] list = Encoding.ASCII.GetBytes("+OK 2 messages (320 octets)\r\n1 120\r\n2 200\r\n.\r\n");
			string[] lines = ResponseHelper.SplitLines(Encoding.ASCII.GetString(ResponseHelper.ExtractBody(list)));
			MessageStat second = new MessageStat(lines[1], false);
			Assert.Equal(1, second.MessageNumber);
			Assert.Equal(200, second.Size);
			Assert.Null(second.UniqueId);

			byte[] uidl = Encoding.ASCII.GetBytes("+OK\r\n1 whqtswO00WBw418f9t5JxYwZ\r\n.\r\n");
			lines = ResponseHelper.SplitLines(Encoding.ASCII.GetString(ResponseHelper.ExtractBody(uidl)));
			MessageStat first = new MessageStat(lines[0], true);
			Assert.Equal(0, first.MessageNumber);
			Assert.Equal("whqtswO00WBw418f9t5JxYwZ", first.UniqueId);

			Assert.Empty(ResponseHelper.ExtractBody(Encoding.ASCII.GetBytes("+OK\r\n.\r\n")));
			Assert.Equal("1200", ResponseHelper.SplitWords("+OK 2 1200\r\n")[2]);
			Assert.Equal(1034, ResponseHelper.ParseSecondInt("+OK 1034 octets"));
			Assert.Equal(-1, ResponseHelper.ParseSecondInt("+OK"));
		}

		#region Helpers
		private static POP3 BehindLicence(PopProxySocket socket)
		{
			POP3 pop = (POP3)FormatterServices.GetUninitializedObject(typeof(POP3));
			GC.SuppressFinalize(pop);
			SetField(pop, "socket", socket);
			SetField(pop, "requestEncoding", Encoding.ASCII);
			SetField(pop, "responseEncoding", Encoding.ASCII);
			SetField(pop, "encoding", Encoding.ASCII);
			return pop;
		}

		private static byte[] Read(POP3 pop, StringHolder command, bool isMultiLineMode)
		{
			MethodInfo read = typeof(POP3).GetMethod("ReadResponse", BindingFlags.Instance | BindingFlags.NonPublic, null,
				new Type[] { typeof(StringHolder), typeof(bool) }, null);
			try
			{
				return (byte[])read.Invoke(pop, new object[] { command, isMultiLineMode });
			}
			catch (TargetInvocationException ex)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		/// <summary>
		/// A loopback server that sends its chunks apart (with a pause between them) and then keeps
		/// the connection open until disposed; Client is the component's socket connected to it.
		/// </summary>
		private sealed class FakeServer : IDisposable
		{
			private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly ManualResetEventSlim done = new ManualResetEventSlim();
			private readonly Task task;

			internal FakeServer(params string[] chunks)
			{
				listener.Start();
				task = Task.Run(() =>
				{
					using (Socket peer = listener.AcceptSocket())
					{
						foreach (string chunk in chunks)
						{
							peer.Send(Encoding.ASCII.GetBytes(chunk));
							Thread.Sleep(150);
						}
						done.Wait(10000);
					}
				});
				Client = new PopProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				Client.ReceiveTimeout = 5000;
				Client.Connect(listener.LocalEndpoint);
			}

			internal PopProxySocket Client { get; private set; }

			public void Dispose()
			{
				done.Set();
				Client.Close();
				task.Wait(5000);
				listener.Stop();
			}
		}
		#endregion Helpers
	}
}
