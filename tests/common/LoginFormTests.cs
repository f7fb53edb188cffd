/*
 * Checks LoginForm.SignIn against a database of its own. A wrong password and a user marked for
 * Windows authentication are each refused with a message box, while a padded login ID in different
 * case still signs in the administrator. The accepted login ID is then written, trimmed, to a
 * temporary settings file, which the finally block deletes along with the database.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;
using Xunit;

namespace Telrino.Tests.Common {
	/// <summary>
	/// Who the sign-in dialog lets in.
	/// </summary>
	public class LoginFormTests {

		[Fact]
		public void SignsInActivePasswordUsersOnlyAndRemembersTheLogin() {
			string conString = TestDatabase.Create( true );
			string settingsPath = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".config" );
			try {
				User windowsUser = new User();
				windowsUser.LoginId = "win";
				windowsUser.Password = Security.ComputeHash( "pw" );
				// Marked for Windows authentication, so the correct password alone must not let
				// this user in.
				windowsUser.UseWindowsAuth = true;
				new Users( conString ).AddUser( windowsUser );
				AppSettings settings = new AppSettings();
				settings.ConString = conString;

				using( LoginForm form = new LoginForm() )
				using( ModalDriver driver = new ModalDriver( ModalDriver.Answer( DialogResult.OK ), ModalDriver.Answer( DialogResult.OK ) ) ) {
					form.Settings = settings;
					form.SettingsPath = settingsPath;
					Assert.False( form.SignIn( "admin", "wrong" ) );
					Assert.False( form.SignIn( "win", "pw" ) );
					Assert.Null( form.CurrentUser );
					// Spaces are trimmed and case is ignored when the login ID is matched, while
					// CurrentUser carries the ID as stored.
					Assert.True( form.SignIn( " Admin ", "admin" ) );
					Assert.Equal( "admin", form.CurrentUser.LoginId );
					Assert.Equal( new[] { "The login ID or password is not valid.", "The login ID or password is not valid." }, driver.Messages );
				}
				// The remembered ID keeps the case as typed but drops the spaces.
				Assert.Equal( "Admin", AppSettings.Deserialize( settingsPath ).LastLoginId );
			}
			finally {
				File.Delete( settingsPath );
				TestDatabase.Drop( conString );
			}
		}
	}
}
