using System;

namespace aspNetPOP3
{
	/// <summary>
	/// HeaderAction delegate; needed for runtime added events.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void DownloadHeadersRowEventHandler(object sender, DownloadHeadersRowEventArgs e);

	/// <summary>
	/// MessageAction delegate; needed for runtime added events.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void DownloadMessageRowEventHandler(object sender, DownloadMessageRowEventArgs e);

	/// <summary>
	/// HeaderCompleteEventArgs delegate; needed for runtime added events.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void DownloadHeadersEventHandler(object sender, DownloadHeadersEventArgs e);

	/// <summary>
	/// DownloadMessageEventArgs delegate; needed for runtime added events.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void DownloadMessageEventHandler(object sender, DownloadMessageEventArgs e);

	/// <summary>
	/// LogEvent delegate; needed for runtime added events.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void LogEventHandler(object sender, POP3LogEventArgs e);

	/// <summary>
	/// ServerResponseEvent delegate; needed for runtime added events.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public delegate void ServerResponseEventHandler(object sender, ServerResponseEventArgs e);
}
