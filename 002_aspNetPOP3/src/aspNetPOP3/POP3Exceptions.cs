using System;

namespace aspNetPOP3
{
	#region POP3Exception
	/// <summary>
	/// Thrown when the POP3 server answers a command with an error reply, or when a command cannot
	/// be carried out on the session.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class POP3Exception : Exception
	{
		public POP3Exception(string message) : base(message)
		{
		}
	}
	#endregion POP3Exception

	#region POP3AuthenticationException
	/// <summary>
	/// Thrown by Connect when the server refuses the username or the password.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class POP3AuthenticationException : Exception
	{
		public POP3AuthenticationException(string message) : base(message)
		{
		}
	}
	#endregion POP3AuthenticationException

	#region POP3ConnectionException
	/// <summary>
	/// Thrown when the server or proxy host cannot be resolved, or the connection to the POP3
	/// server cannot be opened or its greeting read.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class POP3ConnectionException : Exception
	{
		public POP3ConnectionException(string message) : base(message)
		{
		}
	}
	#endregion POP3ConnectionException

	#region POP3ProxyException
	/// <summary>
	/// Thrown when the SOCKS proxy cannot be reached or refuses the connection.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public class POP3ProxyException : Exception
	{
		public POP3ProxyException(string message) : base(message)
		{
		}

		public POP3ProxyException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
	#endregion POP3ProxyException
}
