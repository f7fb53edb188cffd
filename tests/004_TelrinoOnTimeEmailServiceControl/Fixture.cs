using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;

namespace Telrino.Tests.EmailServiceControl {
	/// <summary>
	/// The test database (scripts/test.sh) and access to the forms' designer fields.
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
			new MailAccounts( ConString ).Save( account );
			return account.AccountId;
		}

		public static T Field<T>( object owner, string name ) {
			return (T)owner.GetType().GetField( name, BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( owner );
		}

		public static object Call( object owner, string name ) {
			return owner.GetType().GetMethod( name, BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( owner, null );
		}

		public static void Click( Form form, string button ) {
			Field<Button>( form, button ).PerformClick();
		}
	}

	/// <summary>
	/// Answers the modal dialogs a test opens on its thread: a timer running inside their modal
	/// loops hands each new modal form once to the answer, and message boxes get Yes (or OK).
	/// Seen lists "type: caption: text" of each.
	/// </summary>
	internal sealed class DialogDriver : IDisposable {
		private readonly Timer _timer = new Timer();
		private readonly Action<Form> _answer;
		private readonly List<Form> _answered = new List<Form>();
		public readonly List<string> Seen = new List<string>();

		public DialogDriver( Action<Form> answer ) {
			_answer = answer;
			_timer.Interval = 100;
			_timer.Tick += Tick;
			_timer.Start();
		}

		private void Tick( object sender, EventArgs e ) {
			foreach( Form form in new List<Form>( EnumerateForms() ) ) {
				if( !form.Modal || !form.Visible || _answered.Contains( form ) ) {
					continue;
				}
				_answered.Add( form );
				FieldInfo text = form.GetType().GetField( "msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic );
				Seen.Add( form.GetType().Name + ": " + form.Text + ": " + ( text == null ? "" : text.GetValue( form ) ) );
				if( text != null ) {
					form.DialogResult = DialogResult.Yes;
				}
				else if( _answer != null ) {
					_answer( form );
				}
				return;
			}
		}

		private static IEnumerable<Form> EnumerateForms() {
			foreach( Form form in Application.OpenForms ) {
				yield return form;
			}
		}

		public void Dispose() {
			_timer.Dispose();
		}
	}
}
