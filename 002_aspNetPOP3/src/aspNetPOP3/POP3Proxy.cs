using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace aspNetPOP3
{
	/// <summary>
	/// This object is an internal representation of a proxy server for the POP3 object
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class POP3Proxy
	{

		#region Private Variables
		private POP3ProxyAuthentication authentication = POP3ProxyAuthentication.None;
		private bool enabled = false;
		private string password = String.Empty;
		/// <summary>
		/// The default of 1080 holds until a constructor or Port sets another value.
		/// </summary>
		private int port = 1080;
		private string server;
		private POP3ProxyType type = POP3ProxyType.None;
		private string username = String.Empty; // SOCKS username
		private bool useRemoteDNS = false;

		#endregion Private Variables

		#region Public Properties
		/// <summary>
		/// The type of authentication used on the proxy server
		/// </summary>
		public POP3ProxyAuthentication Authentication
		{
			get { return authentication; }
			set { authentication = value; }
		}

		/// <summary>
		/// Determines if the proxy is active or not.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// The password for this Proxy Server
		/// </summary>
		public string Password
		{
			get 
			{
				if(password == null)
					return String.Empty;
				return password;
			}
			set 
			{
				// Any non-null value, even an empty string, switches authentication to
				// UsernamePassword; assigning null stores an empty string but never switches
				// authentication back to None.
				if(value != null)
					authentication = POP3ProxyAuthentication.UsernamePassword;
				if(value == null)
					password = String.Empty;
				else
					password = value;
			}
		}

		/// <summary>
		/// The port for this Proxy Server
		/// </summary>
		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		/// <summary>
		/// The IP address or hostname of the Proxy Server
		/// </summary>
		public string Server
		{
			get { return server; }
			set { server = value; }
		}

		/// <summary>
		/// The type of proxy that this object represents
		/// </summary>
		public POP3ProxyType Type
		{
			get { return type; }
			set 
			{
				// Setting Type also sets Enabled, so set Enabled afterwards if it must differ from
				// "type is not None".
				if(value != POP3ProxyType.None)
					Enabled = true;
				else
					Enabled = false;
				type = value; 
			}
		}

		/// <summary>
		/// The username for this Proxy Server
		/// </summary>
		public string Username
		{
			get 
			{
				if(username == null)
					return String.Empty;
				return username;
			}
			set 
			{
				// Like Password, any non-null username forces UsernamePassword authentication.
				if(value != null)
					authentication = POP3ProxyAuthentication.UsernamePassword;
				if(value == null)
					username = String.Empty;
				else
					username = value;
			}
		}

		/// <summary>
		/// Determines if remote DNS resolution is used
		/// </summary>
		public bool UseRemoteDNS
		{
			get { return useRemoteDNS; }
			set { useRemoteDNS = value; }
		}
		#endregion Public Properties

		/// <summary>
		/// Create a new POP3 Proxy object
		/// </summary>
		public POP3Proxy()
		{
		}
		/// <summary>
		/// Create a new POP3 Proxy object
		/// </summary>
		public POP3Proxy(string server)
		{
			this.server = server;
		}

		/// <summary>
		/// Create a new POP3 Proxy object
		/// </summary>
		public POP3Proxy(string server, Int32 port)
		{
			this.server = server;
			this.port = port;
		}

		#region Private Methods
		private IPAddress GetIPAddress(string server)
		{
			IPAddress ret = null;
			// Literal addresses are parsed directly and skip the DNS lookup.
			if(!IsIpAddress(server))
			{
				try
				{
					// Only the first resolved address is used. Any lookup failure is rethrown as
					// POP3ConnectionException with the original exception text appended.
					ret = Dns.Resolve(server).AddressList[0];				
				}
				catch(Exception ex)
				{
					string msg = StringDecryptor.Decrypt("ᒼᓎᓛᓟᓎᓛᒉᓄ") + server + StringDecryptor.Decrypt("ᓆᒉᓏᓊᓒᓕᓎᓍᒉᒭᒷᒼᒉᓛᓎᓜᓘᓕᓞᓝᓒᓘᓗᒗᑶᑳ");
					throw new POP3ConnectionException(msg + StringDecryptor.Decrypt("ᓄᒉ") + ex.ToString() + StringDecryptor.Decrypt("ᒉᓆ"));
				}
			}
			else
			{
				ret = IPAddress.Parse(server);
			}
			return ret;

		}

		private bool IsIpAddress(string iparg)
		{
			return Regex.IsMatch(iparg, StringDecryptor.Decrypt("ᓇᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᓥᒙᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒚᒖᒢᓆᓥᒙᒒᓅᒗᒑᒛᒞᓄᒙᒖᒞᓆᓥᒛᓄᒙᒖᒝᓆᓄᒙᒖᒢᓆᓥᓄᒙᒖᒚᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒛᓦᓥᓄᒚᒖᒢᓆᓤᒚᓦᓄᒙᒖᒢᓆᓤᒚᓦᓥᓄᒙᒖᒢᓆᒒᒍ"));
		}
		private IPEndPoint GetProxyEndPoint()
		{
			// With no proxy type there is no endpoint, and CreateConnection passes that null on to
			// the socket.
			if(Type == POP3ProxyType.None)
				return null;
			if(this.server == null || this.server.Length == 0)
				throw new ArgumentNullException(StringDecryptor.Decrypt("ᒼᓎᓛᓟᓎᓛ"), StringDecryptor.Decrypt("ᒼᓎᓛᓟᓎᓛᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
			// Only the lower bound is checked here. IPEndPoint rejects values above 65535.
			if(port < 1)
				throw new ArgumentOutOfRangeException(StringDecryptor.Decrypt("ᒹᓘᓛᓝ"), StringDecryptor.Decrypt("ᒹᓘᓛᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓣᓎᓛᓘᒉᓘᓛᒉᓕᓎᓜᓜᒗ"));

			IPAddress ipAddress = GetIPAddress(this.server);
			return new IPEndPoint(ipAddress, this.port);
		}
		#endregion Private Method
		#region Friend Methods
		/// <summary>
		/// This internal function creates a fully configured proxy socket
		/// suitable for POP3 connections
		/// </summary>
		internal PopProxySocket CreateConnection(POP3 parent)
		{
			// The socket is always IPv4 TCP, whatever address the proxy host resolves to.
			PopProxySocket ret = new PopProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			ret.ProxyAuthentication = this.Authentication;
			ret.ProxyEnabled = this.Enabled;
			ret.ProxyPassword = this.Password;
			// This can throw for an empty server, a port below 1, or a failed lookup, after the
			// socket has already been created.
			ret.ProxyEndPoint = GetProxyEndPoint();
			ret.ProxyType = this.Type;
			ret.UseDomainName = this.UseRemoteDNS;
			ret.DestinationHost = this.Username;
			ret.Pop3Session = parent;
			return ret;
		}
		#endregion Friend Methods
	}
}
