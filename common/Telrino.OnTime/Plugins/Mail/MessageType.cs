namespace Telrino.Plugins.Mail {
	/// <summary>
	/// Body format of an e-mail sent through Telrino.OnTime.DataLayer.Mail.
	/// </summary>
	public enum MessageType {
		Plain = 0,
		Html = 1
	}
}
