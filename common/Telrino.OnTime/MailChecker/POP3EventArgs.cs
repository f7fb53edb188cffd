using System;

namespace Telrino.OnTime.MailChecker {
	/// <summary>
	/// One line of progress from POP3Checker: a step of a check or its failure.
	/// </summary>
	public class POP3EventArgs : EventArgs {

		private string _message;

		public POP3EventArgs( string message ) {
			this._message = message;
		}

		public string Message {
			get {
				return this._message;
			}
		}
	}
}
