/*
 * Builds an outgoing e-mail and sends it over SMTP with System.Net.Mail. CreateInstance reads the
 * server and port from customerportalsettings into a Mail, and SendEmail copies a MailMessage's
 * sender, recipients, subject, body and format into a framework message and sends it
 * synchronously.
 */
using System;
using System.Collections;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// An e-mail to send through Mail.
	/// </summary>
	public class MailMessage {
		private string _emailFrom = "";
		private ArrayList _emailTo = new ArrayList();
		private string _emailSubject = "";
		private string _emailMessage = "";
		private Telrino.Plugins.Mail.MessageType _messageType = Telrino.Plugins.Mail.MessageType.Plain;

		public string EmailFrom {
			get { return _emailFrom; }
			set { _emailFrom = value; }
		}

		/// <summary>
		/// Hands out this same list, so callers can add recipients to it directly, as AddEmailTo
		/// does.
		/// </summary>
		public ArrayList EmailTo {
			get { return _emailTo; }
		}

		public void AddEmailTo( string address ) {
			_emailTo.Add( address );
		}

		public string EmailSubject {
			get { return _emailSubject; }
			set { _emailSubject = value; }
		}

		public string EmailMessage {
			get { return _emailMessage; }
			set { _emailMessage = value; }
		}

		public Telrino.Plugins.Mail.MessageType MessageType {
			get { return _messageType; }
			set { _messageType = value; }
		}
	}

	/// <summary>
	/// Sends e-mail over SMTP to the server named by the SmtpServer and SmtpPort rows of
	/// customerportalsettings (default localhost:25).
	/// </summary>
	public class Mail : DataAccess {
		private string _smtpServer = "localhost";
		private int _smtpPort = 25;

		/// <summary>
		/// A Mail set up from the stored settings.
		/// </summary>
		public static Mail CreateInstance() {
			Mail mail = new Mail();
			DataSet ds = mail.GetDataSet( "SELECT name, value FROM customerportalsettings WHERE name IN ('SmtpServer', 'SmtpPort')" );
			foreach( DataRow dr in ds.Tables[0].Rows ) {
				string value = dr["value"].ToString().Trim();
				// A blank or absent setting keeps the default of localhost and port 25.
				if( value == "" ) {
					continue;
				}
				if( (string)dr["name"] == "SmtpServer" ) {
					mail._smtpServer = value;
				}
				else {
					// The query returns only these two names, so any other row is SmtpPort;
					// int.Parse throws FormatException on a value that isn't a number.
					mail._smtpPort = int.Parse( value );
				}
			}
			return mail;
		}

		public void SendEmail( MailMessage message ) {
			using( System.Net.Mail.MailMessage mailMessage = new System.Net.Mail.MailMessage() ) {
				mailMessage.From = new System.Net.Mail.MailAddress( message.EmailFrom );
				foreach( string address in message.EmailTo ) {
					mailMessage.To.Add( address );
				}
				mailMessage.Subject = message.EmailSubject;
				mailMessage.Body = message.EmailMessage;
				// Only Html gives an HTML body; every other type is sent as plain text.
				mailMessage.IsBodyHtml = message.MessageType == Telrino.Plugins.Mail.MessageType.Html;

				System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient( _smtpServer, _smtpPort );
				client.Send( mailMessage );
			}
		}
	}
}
