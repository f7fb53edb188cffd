using System;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.Tests.Common;

namespace Telrino.Tests.EmailServiceControl {
	/// <summary>
	/// The test database (scripts/test.sh) and the answers to the dialogs.
	/// </summary>
	internal static class Fixture {
		public static string ConString {
			get { return Environment.GetEnvironmentVariable( "ONTIME_TEST_CONSTRING" ); }
		}

		/// <summary>
		/// Points the classes that take no connection string at the test database, as MainForm does.
		/// </summary>
		public static void UseTestDatabase() {
			AppSettings settings = new AppSettings();
			settings.ConString = ConString;
			AppDomain.CurrentDomain.SetData( "AppSettings", settings );
		}

		public static int SaveAccount( string server, int interval, bool active ) {
			MailAccount account = new MailAccount();
			account.Server = server;
			account.UserName = "bob";
			account.Password = "secret";
			account.TimerInterval = interval;
			account.IsActive = active;
			new MailAccounts().Save( account );
			return account.AccountId;
		}

		/// <summary>
		/// Answers the modal dialogs a test opens: message boxes with Yes, other forms with answer.
		/// </summary>
		public static ModalDriver Dialogs( Action<Form> answer ) {
			ModalDriver driver = new ModalDriver();
			driver.Answers["MessageBoxForm"] = ModalDriver.Answer( DialogResult.Yes );
			driver.Otherwise = answer;
			return driver;
		}
	}
}
