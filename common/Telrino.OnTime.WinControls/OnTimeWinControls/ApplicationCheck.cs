using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// The checks a desktop product runs before it shows any data.
	/// </summary>
	public sealed class ApplicationCheck {
		private ApplicationCheck() {
		}

		/// <summary>
		/// Runs the checks in order, each with its own dialog, and returns true only when all pass:
		/// the database can be reached (else DatabaseConnectionForm, titled for the Enterprise
		/// Server when isEnterprise); its schema is current (else UpgradeDbWizard) and not newer;
		/// a user signs in (a user set up for this Windows login at once, else
		/// LoginForm), after which Thread.CurrentPrincipal is named by the user's id; and an
		/// activation key licenses the product (else ProductActivationForm). The settings are
		/// shared with the data classes through the AppDomain slot "AppSettings" and saved to
		/// settingsPath by the dialogs that change them. owner (or null) owns the dialogs;
		/// skipSignIn leaves the sign-in out.
		/// </summary>
		public static bool DoAppChecks( bool isEnterprise, AppSettings settings, string settingsPath, IWin32Window owner, bool skipSignIn, ValidProducts product ) {
			AppDomain.CurrentDomain.SetData( "AppSettings", settings );

			if( !CheckDatabase( isEnterprise, settings, settingsPath, owner ) ) {
				return false;
			}
			if( !CheckDatabaseVersion( settings, owner ) ) {
				return false;
			}
			if( !skipSignIn && !SignIn( settings, settingsPath, owner ) ) {
				return false;
			}
			return CheckProduct( settings, owner, product );
		}

		/// <summary>
		/// A reachable database, or the connection dialog until it returns OK with one.
		/// </summary>
		internal static bool CheckDatabase( bool isEnterprise, AppSettings settings, string settingsPath, IWin32Window owner ) {
			if( !string.IsNullOrEmpty( settings.ConString ) && new OnTimeDatabase( settings.ConString ).CanConnect() ) {
				return true;
			}
			using( DatabaseConnectionForm form = new DatabaseConnectionForm() ) {
				form.Settings = settings;
				form.SettingsPath = settingsPath;
				form.IsEnterprise = isEnterprise;
				return form.ShowDialog( owner ) == DialogResult.OK;
			}
		}

		/// <summary>
		/// An older schema is brought up to date by the upgrade wizard. A newer one is refused
		/// with a message.
		/// </summary>
		internal static bool CheckDatabaseVersion( AppSettings settings, IWin32Window owner ) {
			OnTimeDatabase database = new OnTimeDatabase( settings.ConString );
			int version = database.GetDatabaseVersion();
			if( version < OnTimeConstants.CurrentDBVersion ) {
				using( UpgradeDbWizard wizard = new UpgradeDbWizard() ) {
					wizard.Database = database;
					if( wizard.ShowDialog( owner ) != DialogResult.Yes ) {
						return false;
					}
				}
			}

			if( database.GetDatabaseVersion() > OnTimeConstants.CurrentDBVersion ) {
				MessageBox.Show( owner, DialogResources.Manager.GetString( "appCheck_DatabaseTooNew" ), DialogResources.Manager.GetString( "appCheck_Title" ) );
				return false;
			}
			return true;
		}

		/// <summary>
		/// The active user set up for this Windows login signs in without a dialog; else the
		/// sign-in dialog. The thread's principal is then named by the user's id.
		/// </summary>
		internal static bool SignIn( AppSettings settings, string settingsPath, IWin32Window owner ) {
			User user = new Users( settings.ConString ).GetByWindowsId( Environment.UserDomainName + "\\" + Environment.UserName );
			if( user == null || !user.IsActive || !user.UseWindowsAuth ) {
				using( LoginForm form = new LoginForm() ) {
					form.Settings = settings;
					form.SettingsPath = settingsPath;
					if( form.ShowDialog( owner ) != DialogResult.OK || form.CurrentUser == null ) {
						return false;
					}
					user = form.CurrentUser;
				}
			}

			Thread.CurrentPrincipal = new GenericPrincipal( new GenericIdentity( user.UserId.ToString() ), new string[0] );
			return true;
		}

		/// <summary>
		/// The installation's activation key must license the product; without one the
		/// activation dialog is shown, and the key it takes is checked again.
		/// </summary>
		internal static bool CheckProduct( AppSettings settings, IWin32Window owner, ValidProducts product ) {
			ActivationKey key = ActivationKey.Deserialize();
			if( key != null && key.VerifyClientAccess( product ) ) {
				return true;
			}
			using( ProductActivationForm form = new ProductActivationForm() ) {
				form.Settings = settings;
				form.ProductToActivate = product;
				if( form.ShowDialog( owner ) != DialogResult.OK ) {
					return false;
				}
			}
			key = ActivationKey.Deserialize();
			return key != null && key.VerifyClientAccess( product );
		}
	}
}
