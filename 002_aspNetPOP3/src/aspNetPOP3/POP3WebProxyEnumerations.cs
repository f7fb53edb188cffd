using System;
using System.Net.Sockets;

namespace aspNetPOP3
{
	#region Enumerations
	/// <summary>
	/// Determines which type of Authentication is required.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum POP3ProxyAuthentication : byte
	{
		/// <summary>
		/// Use No Authentication
		/// </summary>
		None = 0,
        
		/// <summary>
		/// Use Username and Password Authentication
		/// </summary>
		UsernamePassword = 2
	}

	/// <summary>
	/// Determines which type of proxy connection is used.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public enum POP3ProxyType : byte
	{
		/// <summary>
		/// No Proxy Connection is used
		/// </summary>
		None = 0,
        
		/// <summary>
		/// Use a Socks 4 type proxy connection
		/// </summary>
		Socks4 = 1,

		/// <summary>
		/// Use a Socks 5 type proxy connection
		/// </summary>
		Socks5 = 2
	}
	#endregion Enumerations
}
