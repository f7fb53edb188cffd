#region Using Directives
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.CompilerServices;
using aspNetMime;
using Header = aspNetMime.Header;
#endregion Using Directives

#region aspNetPOP3 namespace
namespace aspNetPOP3
{
	[CLSCompliant(true)]
	[Serializable()]
	public partial class POP3 : IDisposable
	{
		#region Private Fields
		/// <summary>
		/// Handed to Utility.FromEmailDate when HeaderTable converts each Date header; zero by
		/// default, so dates are converted without a shift.
		/// </summary>
		private TimeSpan dateTimeOffset = new TimeSpan(0, 0, 0);
		/// <summary>
		/// Set once by Dispose so that later Dispose calls, including the one from the finalizer,
		/// skip the socket shutdown.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// Read only through IsDetectEightBitEmailsEnabled, which also requires multi-line mode
		/// before it reports true.
		/// </summary>
		private bool detect8BitEmails = false;
		private bool isConnected = false;
		/// <summary>
		/// Log encoding exposed as LogEncoding: it turns log strings into bytes in
		/// LogToMemory(string) and turns logged bytes back into text for the memory log and
		/// LogEvent.
		/// </summary>
		private Encoding encoding = Encoding.Default;
		private bool logInMemory = false;
		/// <summary>
		/// When true, the first write to the log file deletes the file and then clears this flag,
		/// so later entries of the same instance append.
		/// </summary>
		private bool logOverwrite = true;
		/// <summary>
		/// When non-null it is passed to MimeMessage parsing in GetMessage, HeaderTable and
		/// MessageTable; null makes those calls use the parser overloads without an encoding.
		/// </summary>
		private Encoding mimeDecoding = null;
		private int port = 110;
		private POP3Proxy proxyObject = null;
		/// <summary>
		/// Used by CreateString and by ResponseHelper.DecodeBody in GetHeaders to turn reply bytes
		/// into text.
		/// </summary>
		private Encoding requestEncoding = Encoding.ASCII;
		/// <summary>
		/// Used by ExecCommandPrivate to turn each command's text into the bytes written to the
		/// socket.
		/// </summary>
		private Encoding responseEncoding = Encoding.ASCII;
		/// <summary>
		/// Send and receive timeout in milliseconds, applied by CreateConnection; 30000 is 30
		/// seconds, and a new value only takes effect on the next connection.
		/// </summary>
		private int timeOut = 30000;
		/// <summary>
		/// Static, so a license loaded once serves every instance; filled by CheckLicense or by the
		/// LoadLicense methods.
		/// </summary>
		private static LicenseData registration_data;
		private BlackListChecker blackListChecker;
		/// <summary>
		/// Created lazily by the LogInMemory setter; it is non-null whenever logInMemory is true,
		/// which LogToMemory relies on when it appends.
		/// </summary>
		private StringBuilder logStringBuilder;
		private PopProxySocket socket;
		/// <summary>
		/// Makes LogToMemory prefix its first entry with a version header, once per instance.
		/// </summary>
		private bool logHeaderWritten = false;
		/// <summary>
		/// Written by GetHeaders from the first part of its reply and read by HeaderTable right
		/// after that call; -1 means no count was found.
		/// </summary>
		private int numberOfLines = -1;
		#endregion Private Fields

		#region Constructors
		/// <summary>
		/// Every other constructor chains here, so creating an instance throws when CheckLicense
		/// cannot find or validate a license.
		/// </summary>
		public POP3()
		{
			POP3.CheckLicense();
			blackListChecker = new BlackListChecker();
			blackListChecker = new BlackListChecker();
		}

		/// <summary>
		/// With loadFromConfig false both flags are ignored and the defaults stay; connect only
		/// matters when settings are loaded.
		/// </summary>
		public POP3(bool loadFromConfig, bool connect) : this()
		{
			if (loadFromConfig == true)
			{
				this.LoadFromConfig(connect);
			}
		}

		public POP3(string server) : this()
		{
			this.server = server;
		}

		public POP3(string server, string username, string password) : this()
		{
			this.server = server;
			this.username = username;
			this.password = password;
		}

		/// <summary>
		/// The port given here replaces the default 110 that CreateConnection would otherwise use.
		/// </summary>
		public POP3(string server, string username, string password, int port) : this()
		{
			this.server = server;
			this.port = port;
			this.username = username;
			this.password = password;
		}

		/// <summary>
		/// Finalizer path: Dispose does its work only if the caller never disposed, and it
		/// suppresses finalization afterwards.
		/// </summary>
		~POP3()
		{
			Dispose();
		}

		/// <summary>
		/// Closes the socket directly without sending any command, unlike Disconnect; errors while
		/// closing are swallowed, and disposed is set in finally so a second call does nothing.
		/// isConnected is not changed here.
		/// </summary>
		public virtual void Dispose()
		{
			if (disposed == false)
			{
				try
				{
					try
					{
						if (socket != null)
						{
							socket.Shutdown(SocketShutdown.Both);
							socket.Close();
							socket = null;
						}
					}
					catch
					{
						// Don't mind if an exception occurs while closing the client connection
					}
				}
				finally
				{
					disposed = true;
					GC.SuppressFinalize(this);
				}
			}
		}
		#endregion Constructors

		#region Events
		#region LogEvent
		/// <summary>
		/// Backing delegate for LogEvent; the add and remove accessors below take a lock on the
		/// instance through MethodImplOptions.Synchronized.
		/// </summary>
		private event LogEventHandler logEvent;

		public event LogEventHandler LogEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				logEvent = (LogEventHandler)Delegate.Combine(logEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				logEvent = (LogEventHandler)Delegate.Remove(logEvent, value);
			}
		}

		/// <summary>
		/// Raised inline on the calling thread; unlike the other On methods it never goes through
		/// SynchronizingObject.
		/// </summary>
		protected virtual void OnLogEvent(POP3LogEventArgs e)
		{
			if (logEvent != null)
			{
				logEvent(this, e);
			}
		}
		#endregion LogEvent

		#region DownloadHeaders
		private event DownloadHeadersEventHandler downloadHeaders;

		public event DownloadHeadersEventHandler DownloadHeaders
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				downloadHeaders = (DownloadHeadersEventHandler)Delegate.Combine(downloadHeaders, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				downloadHeaders = (DownloadHeadersEventHandler)Delegate.Remove(downloadHeaders, value);
			}
		}

		/// <summary>
		/// With a SynchronizingObject the handlers are queued by BeginInvoke and run later on that
		/// object's thread while the caller continues; without one they run inline before this
		/// method returns.
		/// </summary>
		protected virtual void OnDownloadHeaders(DownloadHeadersEventArgs e)
		{
			if (downloadHeaders != null)
			{
				if (synchronizingObject != null)
				{
					synchronizingObject.BeginInvoke(downloadHeaders, new object[] { this, e });
				}
				else
				{
					downloadHeaders(this, e);
				}
			}
		}
		#endregion DownloadHeaders

		#region DownloadHeadersRow
		private event DownloadHeadersRowEventHandler downloadHeadersRow;

		public event DownloadHeadersRowEventHandler DownloadHeadersRow
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				downloadHeadersRow = (DownloadHeadersRowEventHandler)Delegate.Combine(downloadHeadersRow, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				downloadHeadersRow = (DownloadHeadersRowEventHandler)Delegate.Remove(downloadHeadersRow, value);
			}
		}

		/// <summary>
		/// Dispatched like OnDownloadHeaders; the args carry the DataRow that HeaderTable goes on
		/// to add and possibly HTML-encode, so a queued handler runs against that same row object.
		/// </summary>
		protected virtual void OnDownloadHeadersRow(DownloadHeadersRowEventArgs e)
		{
			if (downloadHeadersRow != null)
			{
				if (synchronizingObject != null)
				{
					synchronizingObject.BeginInvoke(downloadHeadersRow, new object[] { this, e });
				}
				else
				{
					downloadHeadersRow(this, e);
				}
			}
		}
		#endregion DownloadHeadersRow

		#region DownloadMessage
		private event DownloadMessageEventHandler downloadMessage;

		public event DownloadMessageEventHandler DownloadMessage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				downloadMessage = (DownloadMessageEventHandler)Delegate.Combine(downloadMessage, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				downloadMessage = (DownloadMessageEventHandler)Delegate.Remove(downloadMessage, value);
			}
		}

		/// <summary>
		/// Same dispatch rule as the other download events: queued through SynchronizingObject when
		/// set, otherwise inline.
		/// </summary>
		protected virtual void OnDownloadMessage(DownloadMessageEventArgs e)
		{
			if (downloadMessage != null)
			{
				if (synchronizingObject != null)
				{
					synchronizingObject.BeginInvoke(downloadMessage, new object[] { this, e });
				}
				else
				{
					downloadMessage(this, e);
				}
			}
		}
		#endregion DownloadMessage

		#region DownloadMessageRow
		private event DownloadMessageRowEventHandler downloadMessageRow;

		public event DownloadMessageRowEventHandler DownloadMessageRow
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				downloadMessageRow = (DownloadMessageRowEventHandler)Delegate.Combine(downloadMessageRow, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				downloadMessageRow = (DownloadMessageRowEventHandler)Delegate.Remove(downloadMessageRow, value);
			}
		}

		protected virtual void OnDownloadMessageRow(DownloadMessageRowEventArgs e)
		{
			if (downloadMessageRow != null)
			{
				if (synchronizingObject != null)
				{
					synchronizingObject.BeginInvoke(downloadMessageRow, new object[] { this, e });
				}
				else
				{
					downloadMessageRow(this, e);
				}
			}
		}
		#endregion DownloadMessageRow

		#region ServerResponse
		/// <summary>
		/// NonSerialized keeps ServerResponse subscribers out of serialized copies of this
		/// Serializable class; its accessors below take no lock, unlike the other events.
		/// </summary>
		[field: NonSerialized()]
		private event ServerResponseEventHandler serverResponse;

		public event ServerResponseEventHandler ServerResponse
		{
			add
			{
				serverResponse = (ServerResponseEventHandler)Delegate.Combine(serverResponse, value);
			}
			remove
			{
				serverResponse = (ServerResponseEventHandler)Delegate.Remove(serverResponse, value);
			}
		}

		/// <summary>
		/// Dispatched like the download events, through SynchronizingObject when one is set.
		/// </summary>
		protected virtual void OnServerResponse(ServerResponseEventArgs e)
		{
			if (serverResponse != null)
			{
				if (synchronizingObject != null)
				{
					synchronizingObject.BeginInvoke(serverResponse, new object[] { this, e });
				}
				else
				{
					serverResponse(this, e);
				}
			}
		}
		#endregion ServerResponse
		#endregion Events

		#region Public Properties
		public TimeSpan DateTimeOffset
		{
			get
			{
				return (this.dateTimeOffset);
			}
			set
			{
				this.dateTimeOffset = value;
			}
		}

		/// <summary>
		/// May be replaced or set to null; null makes CheckBlackList throw and makes the table
		/// methods store false in the spam column.
		/// </summary>
		public BlackListChecker BlackListChecker
		{
			get
			{
				return (this.blackListChecker);
			}
			set
			{
				this.blackListChecker = value;
			}
		}

		public bool Detect8BitEmails
		{
			get
			{
				return (this.detect8BitEmails);
			}
			set
			{
				this.detect8BitEmails = value;
			}
		}

		/// <summary>
		/// Set true by CreateConnection only after the greeting is read; cleared only by
		/// ClearSocket.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return this.isConnected;
			}
		}

		#region Log
		/// <summary>
		/// Returns an empty string until LogInMemory has been turned on; turning it off later keeps
		/// the text collected so far.
		/// </summary>
		public string Log
		{
			get
			{
				if (logStringBuilder != null)
				{
					return logStringBuilder.ToString();
				}
				else
				{
					return String.Empty;
				}
			}
		}
		#endregion Log

		#region LogEncoding
		public Encoding LogEncoding
		{
			get
			{
				return this.encoding;
			}
			set
			{
				this.encoding = value;
			}
		}
		#endregion LogEncoding

		#region LogInMemory
		public bool LogInMemory
		{
			get
			{
				return this.logInMemory;
			}
			set
			{
				// The builder is created only the first time, so switching logging off and on
				// again keeps the earlier text.
				if ((value == true) && (logStringBuilder == null))
				{
					logStringBuilder = new System.Text.StringBuilder();
				}
				logInMemory = value;
			}
		}
		#endregion LogInMemory

		#region LogOverwrite
		/// <summary>
		/// LogToMemory sets this back to false after its first file write, so reading it later can
		/// show false even after it was set true.
		/// </summary>
		public bool LogOverwrite
		{
			get
			{
				return this.logOverwrite;
			}
			set
			{
				this.logOverwrite = value;
			}
		}
		#endregion LogOverwrite

		#region LogPath
		private string logPath;

		public string LogPath
		{
			get
			{
				return logPath;
			}
			set
			{
				logPath = value;
			}
		}
		#endregion LogPath

		#region MimeDecoding
		public Encoding MimeDecoding
		{
			get
			{
				return mimeDecoding;
			}
			set
			{
				mimeDecoding = value;
			}
		}
		#endregion MimeDecoding

		#region Inbox Size
		/// <summary>
		/// Filled only by PopulateInboxStats; zero until that has run.
		/// </summary>
		private Int32 inboxsize;

		public Int32 InboxSize
		{
			get
			{
				return inboxsize;
			}
		}
		#endregion Inbox Size

		#region Inbox Message Count
		/// <summary>
		/// Also filled only by PopulateInboxStats, independent of what MessageCount returns.
		/// </summary>
		private Int32 inboxmessagecount;
		
		public Int32 InboxMessageCount
		{
			get
			{
				return inboxmessagecount;
			}
		}
		#endregion Inbox Message Count

		#region Password
		private string password;

		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}
		#endregion Password

		#region Port
		public int Port
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
			}
		}
		#endregion Port

		#region Proxy
		/// <summary>
		/// When null at connect time, CreateConnection creates a default POP3Proxy and stores it
		/// here for later connections.
		/// </summary>
		public POP3Proxy Proxy
		{
			get
			{
				return this.proxyObject;
			}
			set
			{
				this.proxyObject = value;
			}
		}
		#endregion Proxy

		#region ResponseEncoding
		public Encoding ResponseEncoding
		{
			get
			{
				return responseEncoding;
			}
			set
			{
				responseEncoding = value;
			}
		}
		#endregion ResponseEncoding

		#region RequestEncoding
		public Encoding RequestEncoding
		{
			get
			{
				return requestEncoding;
			}
			set
			{
				requestEncoding = value;
			}
		}
		#endregion RequestEncoding

		#region SynchronizingObject
		private ISynchronizeInvoke synchronizingObject;

		/// <summary>
		/// Target used to marshal the download and server-response events; LogEvent ignores it.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject
		{
			get
			{
				return synchronizingObject;
			}
			set
			{
				synchronizingObject = value;
			}
		}
		#endregion SynchronizingObject

		#region Server
		private string server;

		public string Server
		{
			get
			{
				return server;
			}
			set
			{
				server = value;
			}
		}
		#endregion Server

		#region TimeOut
		/// <summary>
		/// Milliseconds; read only when CreateConnection opens a socket.
		/// </summary>
		public int TimeOut
		{
			get
			{
				return this.timeOut;
			}
			set
			{
				this.timeOut = value;
			}
		}
		#endregion TimeOut

		#region Username
		private string username;

		public string Username
		{
			get
			{
				return username;
			}
			set
			{
				username = value;
			}
		}
		#endregion Username
		#endregion Public Properties

		#region Public Methods
		/// <summary>
		/// Sends the same command as Reset.
		/// </summary>
		public void CancelDeletes()
		{
			this.Reset();
		}

		/// <summary>
		/// Downloads the headers, which also raises DownloadHeaders, and asks the checker about
		/// them; throws before any command is sent when no checker is set.
		/// </summary>
		public bool CheckBlackList(int messageNumber) //throws POP3Exception
		{
			if (blackListChecker == null)
			{
				throw new Exception(StringDecryptor.Decrypt("ᒽᓑᓎᒉᒫᓕᓊᓌᓔᒵᓒᓜᓝᒬᓑᓎᓌᓔᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			string headers = GetHeaders(messageNumber);
			blackListChecker.LoadText(headers);
			return blackListChecker.IsBlackListed();
		}

		/// <summary>
		/// Ends the current session through Disconnect and opens a new one with the stored
		/// credentials and server.
		/// </summary>
		public void CommitDeletes() //throws POP3Exception
		{
			this.Disconnect();
			this.Connect();
		}

		/// <summary>
		/// timeWait is in milliseconds; zero or a negative value reconnects immediately.
		/// </summary>
		public void CommitDeletes(int timeWait) //throws POP3Exception
		{
			this.Disconnect();
			if (timeWait > 0)
			{
				Thread.Sleep(timeWait);
			}
			this.Connect();
		}

		/// <summary>
		/// Uses the credentials and server stored by a constructor, LoadFromConfig or an earlier
		/// Connect call.
		/// </summary>
		public void Connect() //throws POP3Exception, POP3AuthenticationException
		{
			this.Connect(this.username, this.password, this.server);
		}

		public void Connect(string username, string password) //throws POP3Exception, POP3AuthenticationException
		{
			this.Connect(username, password, this.server);
		}

		/// <summary>
		/// The given values replace the stored ones before any network work, so later Reconnect and
		/// CommitDeletes calls reuse them.
		/// </summary>
		public void Connect(string username, string password, string server) //throws POP3Exception, POP3AuthenticationException
		{
			if (server == null)
			{
				throw new ArgumentNullException(StringDecryptor.Decrypt("ᓜᓎᓛᓟᓎᓛ"), StringDecryptor.Decrypt("ᒽᓑᓎᒉᓜᓎᓛᓟᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕ"));
			}
			this.username = username;
			this.password = password;
			this.server = server;

			// Check if the object is already connected
			// in which case we has to perform POP3.Reset()
			// before issuing a new connection
			if (this.isConnected == true)
			{
				try
				{
					// A failure here is logged and the whole connection is rebuilt through
					// Reconnect, which itself calls this method with the stored values.
					Reset();
				}
				catch (Exception ex)
				{
					this.LogToMemory(StringDecryptor.Decrypt("ᒪᓝᓝᓎᓖᓙᓝᓎᓍᒉᓝᓘᒉᓛᓎᓜᓎᓝᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒕᒉᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓄ") + ex.Message + StringDecryptor.Decrypt("ᓆᑶᑳ"));
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓛᓢᓒᓗᓐᒉᓝᓘᒉᓛᓎᓜᓎᓝᒉᓝᓑᓎᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒗᑶᑳ"));
					Reconnect();
				}
			}
			else
			{
				// New sockets are opened here; CreateConnection also reads the server's first
				// reply before returning.
				this.CreateConnection(this.server, this.port);
			}

			try
			{
				// Sends code 1 with the username and then code 2 with the password;
				// ExecCommandPrivate masks the second in the log when its text starts with PASS.
				this.ExecCommand(new StringHolder(1, new object[] { username }));
				this.ExecCommand(new StringHolder(2, new object[] { password }));
			}
			catch (POP3Exception ex)
			{
				throw new POP3AuthenticationException(StringDecryptor.Decrypt("ᒫᓊᓍᒉᓞᓜᓎᓛᓗᓊᓖᓎᒉᓊᓗᓍᒘᓘᓛᒉᓙᓊᓜᓜᓠᓘᓛᓍᒗᒉ") + ex.ToString());
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Index is zero-based: 0 is sent as server number 1. Negative values throw POP3Exception
		/// before anything is sent.
		/// </summary>
		public void Delete(int messageNumber) //throws POP3Exception
		{
			int msgNumPos;
			if (messageNumber < 0)
			{
				throw new POP3Exception(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙ"));
			}
			msgNumPos = messageNumber + 1;
			this.ExecCommand(new StringHolder(11, new object[] { msgNumPos }));
		}

		/// <summary>
		/// Counts once and then deletes indexes 0 to count-1; with 3 messages it sends deletes for
		/// server numbers 1, 2 and 3.
		/// </summary>
		public void DeleteAll() //throws POP3Exception
		{
			int count = this.MessageCount();
			for (int i = 0; i < count; i++)
			{
				this.Delete(i);
			}
		}

		/// <summary>
		/// Sends code 3 and then drops the socket; any failure, including a missing socket, is
		/// swallowed. If the command throws, ClearSocket is skipped and the socket and isConnected
		/// stay as they were.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				this.ExecCommand(new StringHolder(3, null));
				this.ClearSocket();
			}
			catch
			{
				// Don't mind if an exception occurs while disconnecting
			}
		}

		/// <summary>
		/// Runs CheckLicense first, which may load the license, so the date comes from validated
		/// registration data.
		/// </summary>
		public string ExpirationDate() //throws POP3Exception
		{
			POP3.CheckLicense();
			return LicenseManager.GetExpirationDate(registration_data);
		}

		/// <summary>
		/// Sends code 10 with the one-based number and 0, and keeps the whole reply so its first
		/// part can be searched for the line count.
		/// </summary>
		public string GetHeaders(int messageNumber) //throws POP3Exception
		{
			int numSpaces;
			if (messageNumber < 0)
			{
				throw new POP3Exception(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙᒗ"));
			}

			int msgNumPos = messageNumber + 1;
			// Reset so a reply without the count leaves -1 instead of the value from the previous
			// message.
			numberOfLines = -1;

			byte[] bytes = this.ExecCommand(new StringHolder(10, new object[] { msgNumPos, 0 }));

			string s = this.CreateString(bytes);
			// Only the text before the first decrypted delimiter is examined, and only when its
			// lowercase form contains a decrypted token is its second integer stored in
			// numberOfLines.
			numSpaces = s.IndexOf(StringDecryptor.Decrypt("ᑶ"));
			if (numSpaces > -1)
			{
				string sMime;
				sMime = s.Substring(0, numSpaces);
				if (sMime.ToLower().IndexOf(StringDecryptor.Decrypt("ᓘᓌᓝᓎᓝᓜ")) > -1)
				{
					numberOfLines = ResponseHelper.ParseSecondInt(sMime);
				}
			}
			// The returned text comes from ResponseHelper.DecodeBody with requestEncoding, not
			// from ExtractBody as in the other download methods.
			string returnVal = ResponseHelper.DecodeBody(bytes, requestEncoding);
			// The event args are built only when a handler is subscribed.
			if (downloadHeaders != null)
			{
				DownloadHeadersEventArgs e = new DownloadHeadersEventArgs();
				e.Text = returnVal;
				this.OnDownloadHeaders(e);
			}
			return returnVal;
		}

		/// <summary>
		/// Downloads the raw bytes and parses them; the bytes are also decoded to text for
		/// DownloadMessage, but only when a handler exists.
		/// </summary>
		public MimeMessage GetMessage(int messageNumber) //throws POP3Exception
		{
			MimeMessage msg;
			byte[] bytes;

			bytes = this.GetMessageAsBinary(messageNumber);
			if (mimeDecoding != null)
			{
				msg = MimeMessage.ParseBinary(bytes, mimeDecoding);
			}
			else
			{
				msg = MimeMessage.ParseBinary(bytes);
			}
			if (downloadMessage != null)
			{
				string s = this.CreateString(bytes);
				DownloadMessageEventArgs e = new DownloadMessageEventArgs(msg, s);
				this.OnDownloadMessage(e);
			}
			return msg;
		}

		public MimePartCollection GetMessages(int startAt, int count) //throws POP3Exception
		{
			return this.GetMessages(startAt, count, true);
		}

		/// <summary>
		/// A negative count becomes MessageCount() minus one, whatever startAt is: with 5 messages
		/// count becomes 4 and indexes startAt to startAt+3 are fetched. With throwException false
		/// a failing message is logged and skipped, so the collection can hold fewer than count
		/// entries.
		/// </summary>
		public MimePartCollection GetMessages(int startAt, int count, bool throwException) //throws POP3Exception
		{
			if (startAt < 0)
			{
				throw new ArgumentException(StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙ"), StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝ"));
			}
			if (count < 0)
			{
				count = this.MessageCount();
				if (count > 0)
				{
					count--;
				}
			}
			MimePartCollection allMessages = new MimePartCollection();
			for (int i = 0; i < count; i++)
			{
				try
				{
					MimeMessage tmpMessage = this.GetMessage(startAt + i);
					allMessages.Add(tmpMessage);
				}
				catch (Exception ex)
				{
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᒰᓎᓝᒶᓎᓜᓜᓊᓐᓎᓜᒑᒉᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒗ") + ex.Message + StringDecryptor.Decrypt("ᑶᑳ"));
					if (throwException == true)
					{
						throw;
					}
				}
			}
			return allMessages;
		}

		/// <summary>
		/// Same download as GetMessageAsBinary, then decoded with requestEncoding; an empty result
		/// gives an empty string.
		/// </summary>
		public string GetMessageAsText(int messageNumber) //throws POP3Exception
		{
			if (messageNumber < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛ"), StringDecryptor.Decrypt("ᒽᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙᒗ"));
			}

			byte[] bytes = GetMessageAsBinary(messageNumber);
			string message = CreateString(bytes);
			return message;
		}

		/// <summary>
		/// Reads in multi-line mode and returns only what ResponseHelper.ExtractBody yields from
		/// the reply.
		/// </summary>
		public byte[] GetMessageAsBinary(int messageNumber) //throws POP3Exception
		{
			if (messageNumber < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛ"), StringDecryptor.Decrypt("ᒽᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙᒗ"));
			}

			// POP numbering starts from one
			int msgNumPos = messageNumber + 1;

			byte[] bytes = this.ExecCommand(new StringHolder(9, new object[] { msgNumPos }), true);
			bytes = ResponseHelper.ExtractBody(bytes);
			return bytes;
		}

		/// <summary>
		/// Sends code 10 with the one-based number and the caller's line count; the parameter hides
		/// the numberOfLines field, which this method leaves untouched. Unlike GetMessageAsBinary
		/// the read is not in multi-line mode.
		/// </summary>
		public string GetMessageLines(int messageNumber, int numberOfLines) //throws POP3Exception
		{
			if (messageNumber < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛ"), StringDecryptor.Decrypt("ᒽᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙᒗ"));
			}

			// POP numbering starts from one
			int msgNumPos = messageNumber + 1;

			byte[] bytes = this.ExecCommand(new StringHolder(10, new object[] { msgNumPos, numberOfLines }));
			bytes = ResponseHelper.ExtractBody(bytes);
			string s = CreateString(bytes);
			return s;
		}

		/// <summary>
		/// Starts at index 0 and lets the three-argument overload take the count from MessageCount.
		/// </summary>
		public ArrayList HeaderList() //throws POP3Exception
		{
			return this.HeaderList(0, -1);
		}

		public ArrayList HeaderList(int startAt, int count) //throws POP3Exception
		{
			return this.HeaderList(startAt, count, true);
		}

		/// <summary>
		/// A negative count becomes MessageCount() without subtracting startAt, so startAt 2 with 5
		/// messages asks for indexes 2 to 6. With throwException false failures are logged and
		/// skipped, so list positions stop matching message indexes.
		/// </summary>
		public ArrayList HeaderList(int startAt, int count, bool throwException) //throws POP3Exception
		{
			if (startAt < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝ"), StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙ"));
			}

			if (count < 0)
			{
				count = this.MessageCount();
			}
			ArrayList allHeaders = new ArrayList();
			for (int i = 0; i < count; i++)
			{
				try
				{
					allHeaders.Add(this.GetHeaders(startAt + i));
				}
				catch (Exception ex)
				{
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᒱᓎᓊᓍᓎᓛᒵᓒᓜᓝᒑᒉᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒗᒉ") + ex.Message + StringDecryptor.Decrypt("ᑶᑳ"));
					if (throwException == true)
					{
						throw;
					}
				}
			}
			return allHeaders;
		}

		public DataTable HeaderTable() // throws POP3Exception
		{
			return this.HeaderTable(0, -1, true);
		}

		public DataTable HeaderTable(int startAt, int count) // throws POP3Exception
		{
			return this.HeaderTable(startAt, count, true);
		}

		public DataTable HeaderTable(int startAt, int count, bool throwException) // throws POP3Exception
		{
			return this.HeaderTable(startAt, count, throwException, false);
		}

		public DataTable HeaderTable(int startAt, int count, bool throwException, bool htmlEncode) // throws POP3Exception
		{
			return this.HeaderTable(startAt, count, throwException, htmlEncode, false);
		}

		/// <summary>
		/// Builds one row per message from headers only. A negative count means all messages from
		/// startAt: with 5 messages and startAt 2, count is 3 and indexes 2, 3 and 4 are read. Each
		/// field is parsed in its own try block, so one bad header leaves only its column empty.
		/// </summary>
		public DataTable HeaderTable(int startAt, int count, bool throwException, bool htmlEncode, bool checkForSpam)
		{
			if (startAt < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝ"), StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙ"));
			}

			DataTable dt = this.GenerateHeaderTable(StringDecryptor.Decrypt("ᒹᒸᒹᒜᒱᓎᓊᓍᓎᓛᓜ"));
			if (count < 0)
			{
				count = this.MessageCount();
				count -= startAt;
			}

			for (int i = 0; i < count; i++)
			{
				DataRow dr = dt.NewRow();
				// The first two cells are written by position and depend on the column order set
				// in GenerateHeaderTable.
				dr[0] = startAt + i;
				string headers = null;
				try
				{
					// download message headers
					headers = this.GetHeaders(startAt + i);
					// GetHeaders has also just set numberOfLines, which is copied into its column
					// further down.
					dr[1] = headers;
					try
					{
						MimeMessage m;
						if (mimeDecoding != null)
						{
							m = new MimeMessage(headers, mimeDecoding);
						}
						else
						{
							m = new MimeMessage(headers);
						}
						try
						{
							if (m.From != null)
							{
								if (m.From.Name != null)
								{
									dr[StringDecryptor.Decrypt("ᒯᓛᓘᓖᒷᓊᓖᓎ")] = m.From.Name;
								}
								if (m.From.EmailAddress != null)
								{
									dr[StringDecryptor.Decrypt("ᒯᓛᓘᓖᒪᓍᓍᓛᓎᓜᓜ")] = m.From.EmailAddress;
								}
							}
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒐᒯᓛᓘᓖᒐᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓘᓏᒉᒱᓎᓊᓍᓎᓛᒽᓊᓋᓕᓎᒑᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒣᒉ") + ex.Message);
						}

						try
						{
							if (m.To != null)
							{
								dr[StringDecryptor.Decrypt("ᒽᓘ")] = m.To.ToString();
							}
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒐᒽᓘᒐᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓘᓏᒉᒱᓎᓊᓍᓎᓛᒽᓊᓋᓕᓎᒑᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒣᒉ") + ex.Message);
						}

						try
						{
							if (m.CC != null)
							{
								dr[StringDecryptor.Decrypt("ᒬᒬ")] = m.CC.ToString();
							}
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒐᒬᒬᒐᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓘᓏᒉᒱᓎᓊᓍᓎᓛᒽᓊᓋᓕᓎᒑᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒣᒉ") + ex.Message);
						}

						// Subject
						try
						{
							dr[StringDecryptor.Decrypt("ᒼᓞᓋᓓᓎᓌᓝ")] = Header.EmptyHeader(m.Subject).Value;
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒼᓞᓋᓓᓎᓌᓝᒉᓕᓒᓗᓎᒉᓘᓏᒉᒱᓎᓊᓍᓎᓛᒽᓊᓋᓕᓎᒑᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒣᒉ") + ex.Message);
						}

						// Date
						try
						{
							// FromEmailDate applies DateTimeOffset; if it throws, the raw Date
							// header is stored instead, and the raw value is also kept in its own
							// column below.
							dr[StringDecryptor.Decrypt("ᒭᓊᓝᓎ")] = Utility.FromEmailDate(m.Date, this.dateTimeOffset);
						}
						catch
						{
							if (m.Date != null)
							{
								dr[StringDecryptor.Decrypt("ᒭᓊᓝᓎ")] = m.Date;
							}
						}

						try
						{
							if (m.Date != null)
							{
								dr[StringDecryptor.Decrypt("ᒻᓊᓠᒭᓊᓝᓎ")] = m.Date;
							}
						}
						catch
						{
						}

						// Copied from the field GetHeaders just set; -1 when the reply carried no
						// count.
						dr[StringDecryptor.Decrypt("ᒼᓒᓣᓎ")] = numberOfLines;

						try
						{
							dr[StringDecryptor.Decrypt("ᒬᓘᓗᓝᓎᓗᓝᒽᓢᓙᓎ")] = Header.EmptyHeader(m.ContentType).Value;
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒐᒬᓘᓗᓝᓎᓗᓝᒽᓢᓙᓎᒐᒉᒉᓘᓏᒉᒱᓎᓊᓍᓎᓛᒽᓊᓋᓕᓎᒑᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒣᒉ") + ex.Message);
						}

						// The spam column is written only when requested; here the checker sees
						// the header text only.
						if (checkForSpam == true)
						{
							if (blackListChecker != null)
							{
								blackListChecker.LoadText(headers);
								bool isSpam = blackListChecker.IsBlackListed();
								dr[StringDecryptor.Decrypt("ᒫᓕᓊᓌᓔᒵᓒᓜᓝᓎᓍ")] = isSpam;
							}
							else
							{
								dr[StringDecryptor.Decrypt("ᒫᓕᓊᓌᓔᒵᓒᓜᓝᓎᓍ")] = false;
							}
						}
					}
					catch (Exception ex)
					{
						this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒶᓒᓖᓎᒶᓎᓜᓜᓊᓐᓎᒉᓘᓏᒉᒱᓎᓊᓍᓎᓛᒽᓊᓋᓕᓎᒑᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒣᒉ") + ex.Message);
					}
				}
				catch (Exception ex)
				{
					// A failed download lands here; with throwException false the loop goes on and
					// headers stays null for this index.
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓛᓎᓝᓛᓒᓎᓟᓒᓗᓐᒉᓖᓎᓜᓜᓊᓐᓎᒉ") + i.ToString() + StringDecryptor.Decrypt("ᒉᓘᓏᒉᒱᓎᓊᓍᓎᓛᒽᓊᓋᓕᓎᒑᓒᓗᓝᒕᒉᓒᓗᓝᒕᒉᓋᓘᓘᓕᒉᒒᒣᒉ") + ex.Message);
					if (throwException == true)
					{
						throw;
					}
				}

				// Raised for every index, including one whose download failed, in which case Text
				// is null and the row is never added.
				if (downloadHeadersRow != null)
				{
					DownloadHeadersRowEventArgs e = new DownloadHeadersRowEventArgs();
					e.Text = headers;
					e.HeaderRow = dr;
					this.OnDownloadHeadersRow(e);
				}
				// Rows are added only after a successful header download, so a parse failure still
				// yields a row but a download failure does not.
				if (headers != null)
				{
					dt.Rows.Add(dr);
				}
			}
			// Runs once after all rows exist, replacing every non-null cell with the encoded form
			// of its string value.
			if (htmlEncode == true)
			{
				dt = this.HtmlEncodeAllCells(dt);
			}
			return dt;
		}

		/// <summary>
		/// Reads application settings. Each expected key is built by formatting a decrypted
		/// template with a decrypted token and lowercasing it; setting keys are lowercased and
		/// trimmed before comparison, so matching ignores case and surrounding spaces. Keys that
		/// match none are ignored.
		/// </summary>
		public void LoadFromConfig(bool connect)
		{
			string baseEntry = StringDecryptor.Decrypt("ᒹᒸᒹᒜᒗᓤᒙᓦ");
			string detect8BitEmails = string.Format(baseEntry, StringDecryptor.Decrypt("ᒭᓎᓝᓎᓌᓝᒡᒫᓒᓝᒮᓖᓊᓒᓕᓜ")).ToLower();
			string logpath = string.Format(baseEntry, StringDecryptor.Decrypt("ᒵᓘᓐᒹᓊᓝᓑ")).ToLower();
			string server = string.Format(baseEntry, StringDecryptor.Decrypt("ᒼᓎᓛᓟᓎᓛ")).ToLower();
			string timeout = string.Format(baseEntry, StringDecryptor.Decrypt("ᒽᓒᓖᓎᒸᓞᓝ")).ToLower();
			string port = string.Format(baseEntry, StringDecryptor.Decrypt("ᒹᓘᓛᓝ")).ToLower();
			string username = string.Format(baseEntry, StringDecryptor.Decrypt("ᒾᓜᓎᓛᓗᓊᓖᓎ")).ToLower();
			string password = string.Format(baseEntry, StringDecryptor.Decrypt("ᒹᓊᓜᓜᓠᓘᓛᓍ")).ToLower();

			string[] keys = ConfigurationSettings.AppSettings.AllKeys;
			for (int i = 0; i < keys.Length; i++)
			{
				string keyname = keys[i].ToLower().Trim();
				// Read by position, which lines up with the order of AllKeys.
				string valueString = ConfigurationSettings.AppSettings[i];
				// Holds the key being applied so that a parse failure is reported with that key's
				// name; it is reset after each successful assignment.
				string lk = null;
				try
				{
					if (keyname == detect8BitEmails)
					{
						lk = detect8BitEmails;
						// Boolean.Parse throws on values other than true or false, which the catch
						// below wraps.
						this.Detect8BitEmails = Boolean.Parse(valueString);
						lk = null;
					}
					if (keyname == logpath)
					{
						lk = logpath;
						this.LogPath = valueString;
						lk = null;
					}
					if (keyname == server)
					{
						lk = server;
						this.Server = valueString;
						lk = null;
					}
					if (keyname == timeout)
					{
						lk = timeout;
						this.TimeOut = int.Parse(valueString);
						lk = null;
					}
					if (keyname == port)
					{
						lk = port;
						this.Port = int.Parse(valueString);
						lk = null;
					}
					if (keyname == username)
					{
						lk = username;
						this.Username = valueString;
						lk = null;
					}
					if (keyname == password)
					{
						lk = password;
						this.Password = valueString;
						lk = null;
					}
				}
				catch (Exception ex)
				{
					// Parse failures are wrapped with the key name and keep the original as inner
					// exception; other failures are rethrown as they are.
					if (lk != null)
					{
						throw new Exception(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉ") + lk + StringDecryptor.Decrypt("ᒉᓌᓘᓗᓏᓒᓐᒉᓔᓎᓢᒗ"), ex);
					}
					else
					{
						throw;
					}
				}
			}
			// Connecting only after every setting is applied means Server, Port and credentials
			// from the configuration are the ones used.
			if (connect == true)
			{
				this.Connect();
			}
		}

		/// <summary>
		/// Sends code 6 and parses the second space-separated word: reply words A 3 1200 give 3.
		/// Fewer than three words gives 0, and an unparsable word is logged and also gives 0.
		/// </summary>
		public int MessageCount() // throws POP3Exception
		{
			byte[] bytes = this.ExecCommand(new StringHolder(6, null));

			string s = this.CreateString(bytes);

			int num = 0;
			string[] words = s.Split(' ');
			if (words.Length > 2)
			{
				try
				{
					num = int.Parse(words[1]);
				}
				catch (Exception ex)
				{
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᒶᓎᓜᓜᓊᓐᓎᒬᓘᓞᓗᓝᒑᒒᒣᒉ") + ex.Message + StringDecryptor.Decrypt("ᒗᒉᒑᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓛᓊᓠᒉᓛᓎᓜᓞᓕᓝᓜᒉᓠᓎᓛᓎᒉᓛᓎᓝᓞᓛᓗᓎᓍᒣᒉ") + s + StringDecryptor.Decrypt("ᒒᑶᑳ"));
				}
			}

			return num;
		}

		/// <summary>
		/// Sends code 8 with the one-based number and returns the third word as an integer: words A
		/// 1 512 give 512. There is no check for negative indexes, and a parse failure silently
		/// returns 0.
		/// </summary>
		public int MessageSize(int messageNumber) // throws POP3Exception
		{
			int num = 0;
			int num2 = messageNumber + 1;
			byte[] bytes;
			object[] objArray1 = new object[1];
			objArray1[0] = num2;
			bytes = this.ExecCommand(new StringHolder(8, objArray1));

			string s = this.CreateString(bytes);
			string[] strArray1 = ResponseHelper.SplitWords(s);
			if ((strArray1 != null) && (strArray1.Length > 2))
			{
				try
				{
					num = int.Parse(strArray1[2]);
				}
				catch
				{
				}
			}
			return num;
		}

		/// <summary>
		/// Sends code 7, keeps what ExtractBody yields, and turns each non-empty line into a
		/// MessageStat; the result is an empty array, never null, when there are no lines.
		/// </summary>
		public MessageStat[] MessageSizeListing() // throws POP3Exception
		{
			MessageStat[] statArray1 = new MessageStat[0];
			byte[] bytes;

			bytes = this.ExecCommand(new StringHolder(7, null));
			bytes = ResponseHelper.ExtractBody(bytes);

			string s = this.CreateString(bytes);

			if (s.Length > 0)
			{
				string[] strArray1 = ResponseHelper.SplitLines(s);
				ArrayList list1 = new ArrayList();
				for (int i = 0; i < strArray1.Length; i++)
				{
					if (strArray1[i].Length > 0)
					{
						MessageStat statistic1 = new MessageStat(strArray1[i], false);
						list1.Add(statistic1);
					}
				}
				if (list1.Count > 0)
				{
					statArray1 = (MessageStat[])list1.ToArray(typeof(MessageStat));
				}
			}
			return statArray1;
		}
		
		public DataTable MessageTable() // throws POP3Exception
		{
			return this.MessageTable(0, -1);
		}

		public DataTable MessageTable(int startAt, int count) // throws POP3Exception
		{
			return this.MessageTable(startAt, count, true);
		}

		public DataTable MessageTable(int startAt, int count, bool throwException) // throws POP3Exception
		{
			return this.MessageTable(startAt, count, throwException, false);
		}

		/// <summary>
		/// Downloads full messages. A negative count means all from startAt: 5 messages and startAt
		/// 1 give 4 messages, indexes 1 to 4. A row is added only when MimeMessage parsing
		/// succeeded.
		/// </summary>
		public DataTable MessageTable(int startAt, int count, bool throwException, bool checkForSpam) // throws POP3Exception
		{
			if (startAt < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝ"), StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙ"));
			}

			DataTable dt = this.GeneratedMimeMessageTable(StringDecryptor.Decrypt("ᒹᒸᒹᒜᒶᓎᓜᓜᓊᓐᓎᓜ"));
			if (count < 0)
			{
				count = this.MessageCount();
				count -= startAt;
			}

			for (int i = 0; i < count; i++)
			{
				DataRow dr = dt.NewRow();
				dr[0] = startAt + i;
				MimeMessage m = null;
				string message = null;
				byte[] messageBytes = new byte[0];
				try
				{
					messageBytes = this.GetMessageAsBinary(startAt + i);
					message = CreateString(messageBytes);
					dr[StringDecryptor.Decrypt("ᒶᓎᓜᓜᓊᓐᓎ")] = message;
					
					try
					{
						// Header text is everything before the first decrypted separator plus the
						// separator again, and the complete-body column gets the text from the
						// separator on, separator included; with the separator at offset 120,
						// headers are characters 0 to 119 plus the separator and the body starts
						// at 120.
						int offsetToHeaderBodySeparator = message.IndexOf(StringDecryptor.Decrypt("ᑶᑳᑶᑳ"));
						if (offsetToHeaderBodySeparator > -1)
						{
							string headers = message.Substring(0, offsetToHeaderBodySeparator) + StringDecryptor.Decrypt("ᑶᑳᑶᑳ");
							dr[StringDecryptor.Decrypt("ᒱᓎᓊᓍᓎᓛᓜ")] = headers;
							if (message.Length > offsetToHeaderBodySeparator)
							{
								string body = message.Substring(offsetToHeaderBodySeparator);
								dr[StringDecryptor.Decrypt("ᒬᓘᓖᓙᓕᓎᓝᓎᒫᓘᓍᓢ")] = body;
							}
						}
					}
					catch (Exception ex)
					{
						this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓏᓒᓕᓕᓒᓗᓐᒉᓝᓑᓎᒉᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎᒉᓊᓗᓍᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒱᓎᓊᓍᓎᓛᓜᒉᓊᓗᓍᒉᒬᓘᓖᓙᓕᓎᓝᓎᒫᓘᓍᓢᒉᒣᒉ") + ex.Message);
					}

					try
					{
						if (mimeDecoding != null)
						{
							m = MimeMessage.ParseBinary(messageBytes, mimeDecoding);
						}
						else
						{
							m = MimeMessage.ParseBinary(messageBytes);
						}
						try
						{
							if (m.From != null)
							{
								if (m.From.Name != null)
								{
									dr[StringDecryptor.Decrypt("ᒯᓛᓘᓖᒷᓊᓖᓎ")] = m.From.Name;
								}
								if (m.From.EmailAddress != null)
								{
									dr[StringDecryptor.Decrypt("ᒯᓛᓘᓖᒪᓍᓍᓛᓎᓜᓜ")] = m.From.EmailAddress;
								}
							}
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒯᓛᓘᓖᒷᓊᓖᓎᒉᓊᓗᓍᒉᒯᓛᓘᓖᒪᓍᓍᓛᓎᓜᓜᒉᓘᓏᒉᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎᒣᒉ") + ex.Message);
						}
						
						try
						{
							if (m.To != null)
							{
								dr[StringDecryptor.Decrypt("ᒽᓘ")] = m.To.ToString();
							}
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒐᒽᓘᒐᒉᓊᓍᓍᓛᓎᓜᓜᓎᓜᒉᓘᓏᒉᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎᒣᒉ") + ex.Message);
						}

						try
						{
							if (m.CC != null)
							{
								dr[StringDecryptor.Decrypt("ᒬᒬ")] = m.CC.ToString();
							}
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒬᒬᒉᓊᓍᓍᓛᓎᓜᓜᒉᓕᓒᓜᓝᒉᓘᓏᒉᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎᒣᒉ") + ex.Message);
						}

						// Subject
						try
						{
							dr[StringDecryptor.Decrypt("ᒼᓞᓋᓓᓎᓌᓝ")] = Header.EmptyHeader(m.Subject).Value;
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒼᓞᓋᓓᓎᓌᓝᒉᓕᓒᓗᓎᒉᓘᓏᒉᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎᒣᒉ") + ex.Message);
						}
						
						// Date
						try
						{
							// Converted without DateTimeOffset here, unlike HeaderTable; on
							// failure the raw Date header is stored instead.
							dr[StringDecryptor.Decrypt("ᒭᓊᓝᓎ")] = Utility.FromEmailDate(m.Date);
						}
						catch
						{
							if (m.Date != null)
							{
								dr[StringDecryptor.Decrypt("ᒭᓊᓝᓎ")] = m.Date;
							}
						}

						try
						{
							if (m.Date != null)
							{
								dr[StringDecryptor.Decrypt("ᒻᓊᓠᒭᓊᓝᓎ")] = m.Date;
							}
						}
						catch
						{
						}

						try
						{
							dr[StringDecryptor.Decrypt("ᒬᓘᓗᓝᓎᓗᓝᒽᓢᓙᓎ")] = Header.EmptyHeader(m.ContentType).Value;
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒬᓘᓗᓝᓎᓗᓝᒖᒽᓢᓙᓎᒉᓘᓏᒉᓝᓑᓎᒉᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎᒣᒉ") + ex.Message);
						}

						try
						{
							dr[StringDecryptor.Decrypt("ᒶᓊᓒᓗᒫᓘᓍᓢ")] = m.MainBody;
						}
						catch (Exception ex)
						{
							this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᒶᓊᓒᓗᒫᓘᓍᓢᒉᓘᓏᒉᓝᓑᓎᒉᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎᒣᒉ") + ex.Message);
						}

						// Here the checker is given the whole message text, not only the headers.
						if (checkForSpam == true)
						{
							if (blackListChecker == null)
							{
								dr[StringDecryptor.Decrypt("ᒫᓕᓊᓌᓔᒵᓒᓜᓝᓎᓍ")] = false;
							}
							else
							{
								blackListChecker.LoadText(message);
								bool isSpam = blackListChecker.IsBlackListed();
								dr[StringDecryptor.Decrypt("ᒫᓕᓊᓌᓔᒵᓒᓜᓝᓎᓍ")] = isSpam;
							}
						}
					}
					catch (Exception ex)
					{
						this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓙᓊᓛᓜᓒᓗᓐᒉᓝᓑᓎᒉᓝᓎᓡᓝᒉᓒᓗᓝᓘᒉᓊᓗᒉᓊᓜᓙᒷᓎᓝᒶᓒᓖᓎᒉᒶᓒᓖᓎᒶᓎᓜᓜᓊᓐᓎᒣᒉ") + ex.Message);
					}
				}
				catch (Exception ex)
				{
					// A failed download leaves m and message null; with throwException false the
					// loop continues.
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓛᓎᓝᓛᓒᓎᓟᓒᓗᓐᒉᓝᓑᓎᒉᓖᓎᓜᓜᓊᓐᓎᒉᓏᓛᓘᓖᒉᓝᓑᓎᒉᒹᒸᒹᒜᒉᓜᓎᓛᓟᓎᓛᒣᒉ") + ex.Message);
					if (throwException == true)
					{
						throw;
					}
				}
				
				// Raised for every index, with a null message and MimeMessage when the download or
				// parse failed.
				if (downloadMessageRow != null)
				{
					DownloadMessageRowEventArgs e = new DownloadMessageRowEventArgs(m, dr, message);
					this.OnDownloadMessageRow(e);
				}
				if (m != null)
				{
					dt.Rows.Add(dr);
				}
			}
			return dt;
		}
		
		public ArrayList MessageList() // throws POP3Exception
		{
			return this.MessageList(0, -1);
		}

		public ArrayList MessageList(int startAt, int count) // throws POP3Exception
		{
			return this.MessageList(startAt, count, true);
		}

		/// <summary>
		/// A negative count becomes MessageCount() minus startAt. With throwException false failing
		/// messages are logged and skipped, so positions in the list can differ from message
		/// indexes.
		/// </summary>
		public ArrayList MessageList(int startAt, int count, bool throwException) // throws POP3Exception
		{
			if (startAt < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝ"), StringDecryptor.Decrypt("ᓜᓝᓊᓛᓝᒪᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙ"));
			}

			ArrayList allMessages = new ArrayList();
			if (count < 0)
			{
				count = this.MessageCount();
				count -= startAt;
			}

			for (int i = 0; i < count; i++)
			{
				try
				{
					allMessages.Add(this.GetMessage(startAt + i));
				}
				catch (Exception ex)
				{
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᒶᓎᓜᓜᓊᓐᓎᒵᓒᓜᓝᒗᒉ") + ex.Message + StringDecryptor.Decrypt("ᑶᑳ"));
					if (throwException == true)
					{
						throw;
					}
				}
			}
			return allMessages;
		}

		/// <summary>
		/// Sends code 13 with the one-based number and returns the trimmed third word, or null when
		/// the reply has fewer than three words.
		/// </summary>
		public string MessageUniqueId(int messageNumber) // throws POP3Exception
		{
			if (messageNumber < 0)
			{
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛ"), StringDecryptor.Decrypt("ᓖᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓕᓎᓜᓜᒉᓝᓑᓊᓗᒉᒙ"));
			}
			string uniqueId = null;
			int msgNumPos = messageNumber + 1;
			byte[] bytes;
			object[] objArray1 = new object[1];
			objArray1[0] = msgNumPos;
			bytes = this.ExecCommand(new StringHolder(13, objArray1));

			string s = this.CreateString(bytes);

			string[] words = ResponseHelper.SplitWords(s);
			if ((words != null) && (words.Length > 2))
			{
				uniqueId = words[2].Trim();
			}
			return uniqueId;
		}

		/// <summary>
		/// Works like MessageSizeListing with MessageStat built in the second mode, but returns
		/// null rather than an empty array when there are no lines.
		/// </summary>
		public MessageStat[] MessageUniqueIdListing() // throws POP3Exception
		{
			MessageStat[] msl2 = null;
			byte[] bytes;

			bytes = this.ExecCommand(new StringHolder(14, null));
			bytes = ResponseHelper.ExtractBody(bytes);

			string s = CreateString(bytes);
			if (s.Length > 0)
			{
				string[] lines = ResponseHelper.SplitLines(s);
				ArrayList msl = new ArrayList();
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i].Length > 0)
					{
						MessageStat ms = new MessageStat(lines[i], true);
						msl.Add(ms);
					}
				}
				if (msl.Count > 0)
				{
					msl2 = (MessageStat[])msl.ToArray(typeof(MessageStat));
				}
			}
			return msl2;
		}

		/// <summary>
		/// Sends code 12; the reply is discarded, so only failures are visible to the caller.
		/// </summary>
		public void Noop() // throws POP3Exception
		{
			this.ExecCommand(new StringHolder(12, null));
		}

		/// <summary>
		/// Same request as MessageCount, but stores both numbers: words A 3 1200 give a count of 3
		/// and a size of 1200. Both are zeroed first, so a short reply leaves zeros; if only the
		/// size fails to parse, the count already set remains.
		/// </summary>
		public void PopulateInboxStats() // throws POP3Exception
		{
			byte[] bytes = this.ExecCommand(new StringHolder(6, null));

			string s = this.CreateString(bytes);

			this.inboxmessagecount = 0;
			this.inboxsize = 0;
			string[] words = s.Split(' ');
			if (words.Length > 2)
			{
				try
				{
					this.inboxmessagecount = int.Parse(words[1]);
					this.inboxsize = int.Parse(words[2]);
				}
				catch (Exception ex)
				{
					this.LogToMemory(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓍᓞᓛᓒᓗᓐᒉᒲᓗᓋᓘᓡᒉᒼᓝᓊᓝᓜᒉᓙᓘᓙᓞᓕᓊᓝᓒᓘᓗᒣᒉ") + ex.Message + StringDecryptor.Decrypt("ᒗᒉᒑᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓛᓊᓠᒉᓛᓎᓜᓞᓕᓝᓜᒉᓠᓎᓛᓎᒉᓛᓎᓝᓞᓛᓗᓎᓍᒣᒉ") + s + StringDecryptor.Decrypt("ᒒᑶᑳ"));
				}
			}
		}

		/// <summary>
		/// Disconnect is followed by an explicit ClearSocket because Disconnect skips clearing when
		/// its command throws; Connect then normally takes the path that opens a new socket.
		/// </summary>
		public void Reconnect() // throws POP3Exception
		{
			try
			{
				this.Disconnect();
			}
			catch
			{
				// Don't mind if an exception occurs while disconnecting
			}
			// Now clear our variable
			this.ClearSocket();
			// Now reconnect
			this.Connect(this.username, this.password, this.server);
		}

		/// <summary>
		/// Sends code 5; failures propagate, which Connect relies on to fall back to Reconnect.
		/// </summary>
		public void Reset()
		{
			this.ExecCommand(new StringHolder(5, null));
		}

		/// <summary>
		/// Writes the decoded message text to path with StreamWriter's default UTF-8 encoding,
		/// replacing any existing file.
		/// </summary>
		public void SaveToFile(int messageNumber, string path)
		{
			string s = this.GetMessageAsText(messageNumber);
			StreamWriter writer = new StreamWriter(path);
			writer.Write(s);
			writer.Close();
		}

		/// <summary>
		/// Version of the executing assembly; also written into the first log entry.
		/// </summary>
		public string VersionNumber()
		{
			Version vs = Assembly.GetExecutingAssembly().GetName().Version;
			string s = vs.ToString();
			return s;
		}

		/// <summary>
		/// Appends the same decrypted suffix that other log entries end with before logging.
		/// </summary>
		public void WriteLineToLog(string line)
		{
			this.WriteToLog(line + StringDecryptor.Decrypt("ᑶᑳ"));
		}

		/// <summary>
		/// Goes through the same sinks as internal logging, so nothing is written unless in-memory
		/// logging, a log path or a LogEvent handler is active.
		/// </summary>
		public void WriteToLog(string text)
		{
			this.LogToMemory(text);
		}
		#endregion Public Methods

		#region Public Asynchronous Methods
		/// <summary>
		/// Runs Connect on a thread-pool thread through delegate BeginInvoke; the instance is not
		/// locked, so other calls made meanwhile share the same socket and fields.
		/// </summary>
		public IAsyncResult BeginConnect(AsyncCallback callback, object state)
		{
			ConnectDelegate connect = new ConnectDelegate(this.Connect);
			IAsyncResult ia = connect.BeginInvoke(callback, state);
			return ia;
		}

		/// <summary>
		/// result has to come from BeginConnect, since the delegate is recovered from
		/// AsyncResult.AsyncDelegate; EndInvoke rethrows any exception Connect threw.
		/// </summary>
		public void EndConnect(IAsyncResult result) // throws POP3Exception
		{
			ConnectDelegate connect = (ConnectDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			connect.EndInvoke(result);
		}

		/// <summary>
		/// Same pattern as BeginConnect, running GetHeaders with the given index.
		/// </summary>
		public IAsyncResult BeginGetHeaders(int messageNumber, AsyncCallback callback, object state)
		{
			GetHeadersDelegate getHeaders = new GetHeadersDelegate(this.GetHeaders);
			IAsyncResult ia = getHeaders.BeginInvoke(messageNumber, callback, state);
			return ia;
		}

		/// <summary>
		/// Waits for completion and returns the headers; exceptions from GetHeaders surface here.
		/// </summary>
		public string EndGetHeaders(IAsyncResult result) // throws POP3Exception
		{
			GetHeadersDelegate getHeaders = (GetHeadersDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return getHeaders.EndInvoke(result);
		}

		public IAsyncResult BeginGetMessage(int messageNumber, AsyncCallback callback, object state)
		{
			GetMessageDelegate getMessage = new GetMessageDelegate(this.GetMessage);
			IAsyncResult ia = getMessage.BeginInvoke(messageNumber, callback, state);
			return ia;
		}

		public MimeMessage EndGetMessage(IAsyncResult result) // throws POP3Exception
		{
			GetMessageDelegate getMessage = (GetMessageDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return getMessage.EndInvoke(result);
		}

		public IAsyncResult BeginGetMessageAsText(int messageNumber, AsyncCallback callback, object state)
		{
			GetMessageAsTextDelegate getMessageAsText = new GetMessageAsTextDelegate(this.GetMessageAsText);
			IAsyncResult ia = getMessageAsText.BeginInvoke(messageNumber, callback, state);
			return ia;
		}

		public string EndGetMessageAsText(IAsyncResult result) // throws POP3Exception
		{
			GetMessageAsTextDelegate getMessageAsText = (GetMessageAsTextDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return getMessageAsText.EndInvoke(result);
		}

		/// <summary>
		/// Binds to the three-argument GetMessages, so a negative count follows that method's
		/// MessageCount-minus-one rule.
		/// </summary>
		public IAsyncResult BeginGetMessages(int startAt, int count, bool throwException, AsyncCallback callback, object state)
		{
			GetMessagesDelegate getMessages = new GetMessagesDelegate(this.GetMessages);
			IAsyncResult ia = getMessages.BeginInvoke(startAt, count, throwException, callback, state);
			return ia;
		}

		public MimePartCollection EndGetMessages(IAsyncResult result) // throws POP3Exception
		{
			GetMessagesDelegate getMessages = (GetMessagesDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return getMessages.EndInvoke(result);
		}

		public IAsyncResult BeginHeaderList(int startAt, int count, bool throwException, AsyncCallback callback, object state)
		{
			HeaderListDelegate headerList = new HeaderListDelegate(this.HeaderList);
			IAsyncResult ia = headerList.BeginInvoke(startAt, count, throwException, callback, state);
			return ia;
		}

		public ArrayList EndHeaderList(IAsyncResult result) // throws POP3Exception
		{
			HeaderListDelegate headerList = (HeaderListDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return headerList.EndInvoke(result);
		}

		/// <summary>
		/// Binds to the four-argument HeaderTable overload, so no spam check is done on this path.
		/// </summary>
		public IAsyncResult BeginHeaderTable(int startAt, int count, bool throwException, bool htmlEncode, AsyncCallback callback, object state)
		{
			HeaderTableDelegate headerTable = new HeaderTableDelegate(this.HeaderTable);
			IAsyncResult ia = headerTable.BeginInvoke(startAt, count, throwException, htmlEncode, callback, state);
			return ia;
		}

		public DataTable EndHeaderTable(IAsyncResult result) // throws POP3Exception
		{
			HeaderTableDelegate headerTable = (HeaderTableDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return headerTable.EndInvoke(result);
		}

		/// <summary>
		/// Binds to the three-argument MessageTable overload, so the spam column is never filled on
		/// this path.
		/// </summary>
		public IAsyncResult BeginMessageTable(int startAt, int count, bool throwException, AsyncCallback callback, object state)
		{
			MessageTableDelegate messageTable = new MessageTableDelegate(this.MessageTable);
			IAsyncResult ia = messageTable.BeginInvoke(startAt, count, throwException, callback, state);
			return ia;
		}

		public DataTable EndMessageTable(IAsyncResult result) // throws POP3Exception
		{
			MessageTableDelegate messageTable = (MessageTableDelegate)((AsyncResult)result).AsyncDelegate;
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return messageTable.EndInvoke(result);
		}
		#endregion Public Asynchronous Methods

		#region Public Static Methods
		/// <summary>
		/// A failure loading the file here propagates; the MIME library is then given the same path
		/// and any failure there is ignored.
		/// </summary>
		public static void LoadLicenseFile(string path) // throws POP3LicenseKeyException
		{
			POP3.registration_data = LicenseManager.Load(path);
			try
			{
				MimeMessage.LoadLicenseFile(path);
			}
			catch
			{
			}			
		}

		/// <summary>
		/// Same order as LoadLicenseFile, with the string passed to both loaders.
		/// </summary>
		public static void LoadLicenseString(string xmlString) // throws POP3LicenseKeyException
		{
			POP3.registration_data = LicenseManager.Load(xmlString, null);
			try
			{
				MimeMessage.LoadLicenseString(xmlString);	
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads the whole stream, detecting the encoding from any byte order mark, and loads it as
		/// a string; the stream is left open.
		/// </summary>
		public static void LoadLicenseStream(Stream stream) // throws POP3LicenseKeyException
		{
			StreamReader reader = new StreamReader(stream, true);
			string s = reader.ReadToEnd();
			POP3.LoadLicenseString(s);
		}

		public static void LoadLicenseResource() // throws POP3LicenseKeyException
		{
			POP3.LoadLicenseResource(null);
		}

		/// <summary>
		/// Searches the manifest resources of every loaded assembly for a name containing
		/// resourceName, loads the first match and stops. Caller names are trimmed and lowercased,
		/// the default name is used as stored. Assemblies whose resource list throws are skipped,
		/// and no match returns without error, leaving registration_data unchanged.
		/// </summary>
		public static void LoadLicenseResource(string resourceName) //throws POP3LicenseKeyException
		{
			if (resourceName == null || resourceName.Trim().Length == 0)
			{
				resourceName = ConstantStrings.EncodedTextTen;
			}
			else
			{
				resourceName = resourceName.Trim().ToLower();
			}
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			bool success = false;
			for (int i = 0; i < assemblies.Length; i++)
			{
				Assembly ass = assemblies[i];
				string[] resourceNames = new string[0];
				try
				{
					resourceNames = ass.GetManifestResourceNames();
				}
				catch
				{
					continue;
				}
				foreach (string theName in resourceNames)
				{
					if (theName.ToLower().IndexOf(resourceName) > -1)
					{
						Stream resStream = ass.GetManifestResourceStream(theName);
						try
						{
							POP3.LoadLicenseStream(resStream);
						}
						catch (Exception ex)
						{
							// A load failure is wrapped with the original exception as inner, so
							// the search stops at the first match that fails.
							throw new Exception(StringDecryptor.Decrypt("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓕᓘᓊᓍᓒᓗᓐᒉᓝᓑᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓊᓜᒉᓊᓗᒉᓎᓖᓋᓎᓍᓍᓎᓍᒉᓛᓎᓜᓘᓞᓛᓌᓎᒗᒉᓄ") + ex.ToString() + StringDecryptor.Decrypt("ᓆ"), ex);
						}
						resStream.Close();
						success = true;
					}
					if (success == true)
					{
						break;
					}
				}
				if (success == true)
				{
					break;
				}
			}
			return;
		}
		#endregion Public Static Methods

		#region Private Static Methods
		/// <summary>
		/// Runs on construction and before every command. It tries LicenseManager.Load(null), then
		/// embedded resources, and throws with any collected load error text if both fail. The MIME
		/// license is loaded at most once per process, preferring the string over the file, while
		/// expiration and validation are checked on every call.
		/// </summary>
		private static void CheckLicense() // throws POP3LicenseKeyException
		{
			string errorMsg = string.Empty;
			if (POP3.registration_data == null)
			{
				try
				{
					POP3.registration_data = LicenseManager.Load(null);
				}
				catch (Exception ex)
				{
					errorMsg += ex.ToString();
				}
			}
			if (POP3.registration_data == null)
			{
				POP3.LoadLicenseResource();
			}
			if (POP3.registration_data == null)
			{
				throw new Exception(StringDecryptor.Decrypt("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓁᓖᓕᒉᒵᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒗ") + errorMsg);
			}

			// Load the MIME library license once, if it is part of the license information
			if (POP3.loadMimeLicense)
			{
				if (POP3.registration_data.MimeLicenseString != null && POP3.registration_data.MimeLicenseString.Length > 0)
				{
					MimeMessage.LoadLicenseString(POP3.registration_data.MimeLicenseString);
				}
				else if (POP3.registration_data.MimeLicenseFile != null && POP3.registration_data.MimeLicenseFile.Length > 0)
				{
					MimeMessage.LoadLicenseFile(POP3.registration_data.MimeLicenseFile);
				}

				// Cleared even when neither MIME license value is set, so no later call tries
				// again.
				POP3.loadMimeLicense = false;
			}
			LicenseManager.CheckExpiration(POP3.registration_data);
			LicenseManager.Validate(POP3.registration_data);
		}

		/// <summary>
		/// Builds the twelve-column schema that HeaderTable fills; column names and type names come
		/// from decrypted strings resolved with Type.GetType. Order matters because HeaderTable
		/// writes the first two columns by index.
		/// </summary>
		private DataTable GenerateHeaderTable(string tableName)
		{
			DataTable theTable = new DataTable(tableName);
			DataColumn dc;
			Type type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒲᓗᓝᒜᒛ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒶᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒱᓎᓊᓍᓎᓛᓜ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒯᓛᓘᓖᒷᓊᓖᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒯᓛᓘᓖᒪᓍᓍᓛᓎᓜᓜ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒽᓘ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒬᒬ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒼᓞᓋᓓᓎᓌᓝ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒭᓊᓝᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒻᓊᓠᒭᓊᓝᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒲᓗᓝᒜᒛ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒼᓒᓣᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒬᓘᓗᓝᓎᓗᓝᒽᓢᓙᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒫᓘᓘᓕᓎᓊᓗ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒫᓕᓊᓌᓔᒵᓒᓜᓝᓎᓍ"), type);
			theTable.Columns.Add(dc);
			return theTable;
		}

		/// <summary>
		/// Changes dt in place and returns the same table; DBNull cells are left alone and every
		/// other cell is replaced by the encoded form of its ToString value.
		/// </summary>
		private DataTable HtmlEncodeAllCells(DataTable dt)
		{
			int i;
			int j;
			DataRow dr;
			int rowCount = dt.Rows.Count;
			int colCount = dt.Columns.Count;
			for (i = 0; i < rowCount; i++)
			{
				dr = dt.Rows[i];
				for (j = 0; j < colCount; j++)
				{
					if (dr[j] != DBNull.Value)
					{
						dr[j] = HtmlEncodeString(dr[j].ToString());
					}
				}
			}
			return dt;
		}

		/// <summary>
		/// Null, empty or whitespace-only input gives an empty string. Characters below 32 or above
		/// 127 are written as their decimal code between two decrypted strings, so a character with
		/// code 233 is written as 233 between them; four punctuation characters get fixed
		/// replacement strings, and other characters up to 127 pass through.
		/// </summary>
		private string HtmlEncodeString(string s)
		{
			if ((string.IsNullOrEmpty(s) == true) || (s.Trim().Length == 0))
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder(s.Length);
			int i;
			for (i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if ((c < 32) || (c > 127))
				{
					sb.Append(StringDecryptor.Decrypt("ᒏᒌ"));
					sb.Append((int)c);
					sb.Append(StringDecryptor.Decrypt("ᒤ"));
				}
				else
				{
					switch (c)
					{
						case '"':
							sb.Append(StringDecryptor.Decrypt("ᒏᓚᓞᓘᓝᒤ"));
							// continue moves to the next character and skips the Append(c) after
							// the switch.
							continue;
						case '&':
							sb.Append(StringDecryptor.Decrypt("ᒏᓊᓖᓙᒤ"));
							continue;
						case '<':
							sb.Append(StringDecryptor.Decrypt("ᒏᓕᓝᒤ"));
							continue;
						case '>':
							sb.Append(StringDecryptor.Decrypt("ᒏᓐᓝᒤ"));
							continue;
					}
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds the fourteen-column schema for MessageTable; only the first column is written by
		/// index, the rest by name.
		/// </summary>
		private DataTable GeneratedMimeMessageTable(string tableName)
		{
			DataTable theTable = new DataTable(tableName);
			DataColumn dc;
			Type type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒲᓗᓝᒜᒛ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒶᓎᓜᓜᓊᓐᓎᒷᓞᓖᓋᓎᓛ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒱᓎᓊᓍᓎᓛᓜ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒶᓎᓜᓜᓊᓐᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒯᓛᓘᓖᒷᓊᓖᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒯᓛᓘᓖᒪᓍᓍᓛᓎᓜᓜ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒽᓘ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒬᒬ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒼᓞᓋᓓᓎᓌᓝ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒭᓊᓝᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒻᓊᓠᒭᓊᓝᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒬᓘᓗᓝᓎᓗᓝᒽᓢᓙᓎ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒶᓊᓒᓗᒫᓘᓍᓢ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒬᓘᓖᓙᓕᓎᓝᓎᒫᓘᓍᓢ"), type);
			theTable.Columns.Add(dc);
			type = Type.GetType(StringDecryptor.Decrypt("ᒼᓢᓜᓝᓎᓖᒗᒫᓘᓘᓕᓎᓊᓗ"));
			dc = new DataColumn(StringDecryptor.Decrypt("ᒫᓕᓊᓌᓔᒵᓒᓜᓝᓎᓍ"), type);
			theTable.Columns.Add(dc);
			return theTable;
		}

		[Obsolete()]
		private void LoadFromLicense()
		{
			POP3.CheckLicense();
		}

		/// <summary>
		/// Drops any existing socket, trims the hostname, resolves it, opens the socket through the
		/// proxy object, applies the timeouts, connects and reads the server's first reply.
		/// </summary>
		private void CreateConnection(string hostname, int port) // throws POP3Exception
		{
			if (this.socket != null)
			{
				this.ClearSocket();
			}
			hostname = hostname.Trim();
			if (proxyObject == null)
			{
				proxyObject = new POP3Proxy();
			}
			IPAddress remoteIPAddress = this.GetIPAddressFromHostname(hostname);
			IPEndPoint remoteEp = new IPEndPoint(remoteIPAddress, port);
			socket = proxyObject.CreateConnection(this);
			// The proxy socket is given the target hostname through ProxyUsername.
			socket.ProxyUsername = hostname;
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, timeOut);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeOut);
			try
			{
				this.LogToMemory(StringDecryptor.Decrypt("ᒬᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᒹᒸᒹᒜᒉᓜᓎᓛᓟᓎᓛᒉᓄ") + hostname + StringDecryptor.Decrypt("ᓆᒉᓊᓝᒉᓊᓍᓍᓛᓎᓜᓜᒉ") + remoteIPAddress + StringDecryptor.Decrypt("ᒗᑶᑳ"));
				socket.Connect(remoteEp);
				// Reads the first reply with code 4 before any command is sent; isConnected turns
				// true only after this succeeds.
				this.ReadResponse(new StringHolder(4, null));
			}
			catch (POP3ProxyException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new POP3ConnectionException(StringDecryptor.Decrypt("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓘᓗᓝᓊᓌᓝᒉᓝᓑᓎᒉᒹᒸᒹᒜᒉᓜᓎᓛᓟᓎᓛᒕᒉᓘᓛᒉᓊᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓛᓎᓜᓙᓘᓗᓜᓎᒉᓠᓊᓜᒉᓛᓎᓌᓒᓎᓟᓎᓍᒗᒉᒽᓑᓎᒉᓞᓗᓍᓎᓛᓕᓢᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓛᓎᓙᓘᓛᓝᓎᓍᒣᒉ") + ex.Message);
			}
			isConnected = true;
		}

		/// <summary>
		/// Input matching the decrypted address pattern is parsed directly; anything else goes to
		/// DNS and the first returned address is used even when several exist. DNS failures are
		/// logged and thrown as POP3ConnectionException.
		/// </summary>
		private IPAddress GetIPAddressFromHostname(string hostname)
		{
			IPAddress remoteIPAddress = null;
			if (this.IsValidIpAddress(hostname) == false)
			{
				this.LogToMemory(StringDecryptor.Decrypt("ᒼᓎᓛᓟᓎᓛᒉᓄ") + hostname + StringDecryptor.Decrypt("ᓆᒉᓒᓜᒉᓗᓘᓝᒉᓊᓗᒉᒲᒹᒉᓊᓍᓍᓛᓎᓜᓜᒗᒉᒹᓎᓛᓏᓘᓛᓖᓒᓗᓐᒉᒭᒷᒼᒉᓛᓎᓜᓘᓕᓞᓝᓒᓘᓗᒗᑶᑳ"));
				string msg;
				try
				{
					remoteIPAddress = Dns.Resolve(hostname).AddressList[0];
					this.LogToMemory(StringDecryptor.Decrypt("ᒼᓎᓛᓟᓎᓛᒉᓄ") + hostname + StringDecryptor.Decrypt("ᓆᒉᓛᓎᓜᓘᓕᓟᓎᓍᒉᓝᓘᒉᒲᒹᒉᓊᓍᓍᓛᓎᓜᓜᒉ") + remoteIPAddress.ToString() + StringDecryptor.Decrypt("ᑶᑳ"));
				}
				catch (Exception ex)
				{
					msg = StringDecryptor.Decrypt("ᒼᓎᓛᓟᓎᓛᒉᓄ") + hostname + StringDecryptor.Decrypt("ᓆᒉᓏᓊᓒᓕᓎᓍᒉᒭᒷᒼᒉᓛᓎᓜᓘᓕᓞᓝᓒᓘᓗᒗᑶᑳ");
					this.LogToMemory(msg);
					throw new POP3ConnectionException(msg + StringDecryptor.Decrypt("ᓄᒉ") + ex.ToString() + StringDecryptor.Decrypt("ᒉᓆ"));
				}
			}
			else
			{
				remoteIPAddress = IPAddress.Parse(hostname);
			}
			return remoteIPAddress;
		}

		private bool IsValidIpAddress(string ipAddress)
		{
			return Regex.IsMatch(ipAddress, StringDecryptor.Decrypt("ᓇᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᓥᒙᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᓥᒙᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒙᒖᒢᓆᒒᒍ"));
		}

		/// <summary>
		/// isConnected is cleared first so it ends false even if Shutdown throws; in that case
		/// socket keeps its reference and is cleared again by the next CreateConnection.
		/// </summary>
		private void ClearSocket()
		{
			if (socket != null)
			{
				try
				{
					isConnected = false;
					socket.Shutdown(SocketShutdown.Both);
					socket.Close();
					socket = null;
				}
				catch
				{
					// Don't mind if an exception occurs while closing the client connection
				}
			}
		}

		/// <summary>
		/// Builds one log entry from the message, ex.Message and the full ToString of each inner
		/// exception, separated by decrypted banners; a null message counts as empty.
		/// </summary>
		private void LogException(string message, Exception ex)
		{
			if (message == null)
			{
				message = string.Empty;
			}
			if (ex != null)
			{
				if (ex.Message != null)
				{
					message = message + StringDecryptor.Decrypt("ᑶᑳ") + ex.Message;
				}
				while (ex.InnerException != null)
				{
					message += StringDecryptor.Decrypt("ᑶᑳᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒉᒲᒷᒷᒮᒻᒉᒮᓁᒬᒮᒹᒽᒲᒸᒷᒉᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᑶᑳ");
					message += ex.InnerException.ToString();
					message += StringDecryptor.Decrypt("ᑶᑳ");
					ex = ex.InnerException;
				}
			}
			this.LogToMemory(message);
		}

		/// <summary>
		/// Does nothing unless at least one sink is active: in-memory logging, a non-empty log
		/// path, or a LogEvent handler. Each entry gets a timestamp with milliseconds, and the
		/// first entry per instance also gets a version header.
		/// </summary>
		private void LogToMemory(byte[] bytes, int offset, int count, bool detectEmbeddedImage)
		{
			if ((logInMemory == true) ||
				((logPath != null) && (logPath.Length > 0)) ||
				(logEvent != null))
			{
				System.DateTime now = System.DateTime.Now;
				string timeStamp = StringDecryptor.Decrypt("ᓄᒉ") + now.ToString(StringDecryptor.Decrypt("ᒽ"), System.Globalization.DateTimeFormatInfo.InvariantInfo) + StringDecryptor.Decrypt("ᒗ") + now.Millisecond.ToString(StringDecryptor.Decrypt("ᒙᒙᒙ")) + StringDecryptor.Decrypt("ᒉᓆ");
				string stringToWrite = string.Empty;
				if (logHeaderWritten == false)
				{
					stringToWrite = timeStamp + StringDecryptor.Decrypt("ᒉᒼᓝᓊᓛᓝᓒᓗᓐᒉᓊᓜᓙᒷᓎᓝᒹᒸᒹᒜᒉᒑ") + this.VersionNumber() + StringDecryptor.Decrypt("ᒒᒉᒉᒵᓘᓐᒉᑶᑳ");
					this.logHeaderWritten = true;
				}
				stringToWrite += timeStamp;
				// Decodes the whole array rather than only offset to count; LogToMemory(string)
				// passes the full array, so both views agree there.
				string text = encoding.GetString(bytes);
				if (logInMemory == true)
				{
					logStringBuilder.Append(stringToWrite);
					logStringBuilder.Append(text);
				}
				if ((logPath != null) && (logPath.Length > 0))
				{
					if (logOverwrite == true)
					{
						// Happens once per instance: the old file is deleted, logOverwrite is
						// cleared, and later entries append.
						System.IO.File.Delete(logPath);
						logOverwrite = false;
					}
					FileStream fs = new FileStream(logPath, FileMode.Append, FileAccess.Write);
					
					if (detectEmbeddedImage == true)
					{
						// The count marker is added to stringToWrite itself, so LogEvent entries
						// below also carry it when file logging is on.
						stringToWrite = stringToWrite + StringDecryptor.Decrypt("ᓤ") + count.ToString() + StringDecryptor.Decrypt("ᓦᒉ");
					}
					byte[] stringBytes = encoding.GetBytes(stringToWrite);
					fs.Write(stringBytes, 0, stringBytes.Length);
					// The file receives the raw bytes unchanged, while the memory log and the
					// event get decoded text.
					fs.Write(bytes, offset, count);
					fs.Flush();
					fs.Close();
				}
				if (logEvent != null)
				{
					POP3LogEventArgs e = new POP3LogEventArgs();
					e.LogEntry = stringToWrite + text;
					this.OnLogEvent(e);
				}
			}
		}

		private void LogToMemory(string text)
		{
			byte[] bytes = encoding.GetBytes(text);
			this.LogToMemory(bytes, 0, bytes.Length, false);
		}

		private byte[] ReadResponse(StringHolder command)
		{
			return this.ReadResponse(command, false);
		}

		/// <summary>
		/// True when the first length bytes end in CR LF, a dot, CR LF (13, 10, 46, 13, 10); an
		/// array ending in those five bytes with length equal to its size returns true. Arrays
		/// shorter than five bytes return false.
		/// </summary>
		private bool EndsWithTerminator(byte[] bytes, int length)
		{
			if (bytes == null || bytes.Length < 5)
			{
				return false;
			}
			int i = length - 1;
			if ((bytes[i] == 10) &&
				(bytes[i - 1] == 13) &&
				(bytes[i - 2] == 46) &&
				(bytes[i - 3] == 10) &&
				(bytes[i - 4] == 13))
			{
				return true;
			}
			return false;
		}

		private byte[] ExecCommand(StringHolder command)
		{
			return this.ExecCommand(command, false);
		}

		/// <summary>
		/// Logs the exception chain and rethrows with a bare throw, so callers see the original
		/// exception and stack trace.
		/// </summary>
		private byte[] ExecCommand(StringHolder command, bool isMultiLineMode) // throws POP3Exception
		{
			byte[] returnBytes = new byte[0];
			try
			{
				returnBytes = this.ExecCommandPrivate(command, isMultiLineMode);
			}
			catch (Exception ex)
			{
				this.LogException(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓒᓗᓝᓎᓛᓗᓊᓕᒉᓀᓛᓒᓝᓎᒶᓎᓜᓜᓊᓐᓎᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒗ"), ex);
				throw;
			}
			return returnBytes;
		}
		
		/// <summary>
		/// Checks the license before each command, so expiry stops an open session at its next
		/// command.
		/// </summary>
		private byte[] ExecCommandPrivate(StringHolder command, bool isMultiLineMode)// throws POP3Exception
		{
			POP3.CheckLicense();
			string logText = command.Text;
			// Only the logged copy is masked; the real command text is still sent.
			if ((logText != null) && logText.StartsWith("PASS ", StringComparison.OrdinalIgnoreCase))
			{
				logText = "PASS ********\r\n";
			}
			this.LogToMemory(logText);
			byte[] commandBytes = this.responseEncoding.GetBytes(command.Text);
			if (socket != null)
			{
				socket.Send(commandBytes);
			}
			else
			{
				throw new POP3Exception(StringDecryptor.Decrypt("ᒪᓗᒉᓎᓛᓛᓘᓛᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓌᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓝᓑᓎᒉᒹᒸᒹᒜᒉᓜᓎᓛᓟᓎᓛᒗᒉᒽᓘᒉᓟᓎᓛᓒᓏᓢᒉᓝᓑᓎᒉᒹᒸᒹᒜᒉᓌᓘᓗᓗᓎᓌᓝᓒᓘᓗᒕᒉᓌᓑᓎᓌᓔᒉᒹᒸᒹᒜᒗᒲᓜᒬᓘᓗᓗᓎᓌᓝᓎᓍᒕᒉᓊᓗᓍᒘᓘᓛᒉᓞᓜᓎᒉᓘᓗᓎᒉᓘᓏᒉᓝᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓖᓎᓝᓑᓘᓍᓜᒣᒉᒹᒸᒹᒜᒗᒬᓘᓗᓗᓎᓌᓝᒑᒒᒕᒉᒹᒸᒹᒜᒗᒻᓎᓌᓘᓗᓗᓎᓌᓝᒑᒒᒕᒉᓘᓛᒉᒹᒸᒹᒜᒗᒷᓘᓘᓙᒑᒒᒗ"));
			}
			return this.ReadResponse(command, isMultiLineMode);
		}

		/// <summary>
		/// True only in multi-line mode with Detect8BitEmails enabled.
		/// </summary>
		private bool IsDetectEightBitEmailsEnabled(bool expectMultiLine)
		{
			if ((expectMultiLine == true) && (detect8BitEmails == true))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses the text before the first decrypted separator, plus one character, as headers and
		/// returns the charset in upper case only when Content-Transfer-Encoding matches a
		/// decrypted token; otherwise, including when no separator exists, it returns null.
		/// </summary>
		private string DetectWhetherToExtractContentBuffer(string response)
		{
			bool isEncodingMatched = false;
			string contentBuufer = null;
			int offset = response.IndexOf(StringDecryptor.Decrypt("ᑶᑳᑶᑳ"));
			if (offset > -1)
			{
				// Yes there are headers, we remove them
				string headersOnly = response.Substring(0, offset + 1);
				MimeMessage msg = new MimeMessage(headersOnly);
				if (msg.CharSet != null)
				{
					contentBuufer = msg.CharSet;
				}
				if (Header.EmptyHeader(msg.ContentTransferEncoding).Value.ToLower() == StringDecryptor.Decrypt("ᒡᓋᓒᓝ"))
				{
					isEncodingMatched = true;
				}
			}
			if ((isEncodingMatched == true) && (contentBuufer != null))
			{
				return contentBuufer.ToUpper();
			}
			return null;
		}

		/// <summary>
		/// Null or empty input returns an empty string instead of throwing; anything else is
		/// decoded with requestEncoding.
		/// </summary>
		private string CreateString(byte[] bytes)
		{
			string s = String.Empty;

			if (bytes == null || bytes.Length == 0)
			{
				return s;
			}

			s = requestEncoding.GetString(bytes);
			return s;
		}
		#endregion Private Methods

		#region Private Variables
		/// <summary>
		/// Process-wide flag so that CheckLicense hands the MIME license to MimeMessage only on its
		/// first successful run.
		/// </summary>
		private static bool loadMimeLicense = true;

		#region Asynchronous delegates
		/// <summary>
		/// Signatures matching the methods the Begin methods run; each End method recovers its
		/// delegate from the AsyncResult to call EndInvoke.
		/// </summary>
		private delegate void ConnectDelegate();
		private delegate string GetHeadersDelegate(int messageNumber);
		private delegate MimeMessage GetMessageDelegate(int messageNumber);
		private delegate string GetMessageAsTextDelegate(int messageNumber);
		private delegate MimePartCollection GetMessagesDelegate(int startAt, int count, bool throwException);
		private delegate ArrayList HeaderListDelegate(int startAt, int count, bool throwException);
		private delegate DataTable HeaderTableDelegate(int startAt, int count, bool throwException, bool htmlEncode);
		private delegate DataTable MessageTableDelegate(int startAt, int count, bool throwException);
		#endregion Asynchronous delegates
		#endregion Private Variables
	}
}
#endregion aspNetPOP3 namespace
