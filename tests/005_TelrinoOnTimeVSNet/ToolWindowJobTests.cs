/*
 * Runs the tool window's startup checks and toolbar jobs in a PaneHost, each with its own settings
 * folder. The host's Answers map fills in a dialog by its form type name, and Dialogs records the
 * order in which dialogs appeared. Startup goes from the database connection to sign-in and then
 * to product activation. The tests follow how far it gets, which toolbar items each stage leaves
 * enabled, and what is written to the settings file on open and close.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TD.SandBar;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;
using Xunit;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The tool window's jobs as a new user meets them in the host: each starts the pane in a
	/// fresh config folder and answers the dialogs as a person would.
	/// </summary>
	public class ToolWindowJobTests
	{
		/// <summary>
		/// With no answer registered, this string stops the checks at the database dialog, as
		/// ManageDatabase_SavesTheChosenDatabaseAndRunsTheChecksAgain shows on open.
		/// </summary>
		private const string Unreachable = "Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2";

		private static bool SignInAdmin(Form f)
		{
			// Returns whether LoginForm accepted admin/admin; the answer delegate turns that into
			// OK or Cancel.
			return ((LoginForm)f).SignIn("admin", "admin");
		}

		[Fact]
		public void OpenPane_ShowsTheLocalizedToolbarInTheHostForm()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				host.Open();

				Assert.Same(host.Form, host.Control.Parent);
				Assert.Equal("Project:", host.Field<LabelItem>("projectLabelItem").Text);
				Assert.Equal("Manage Database", host.Field<ButtonItem>("manageDbButtonItem").ToolTipText);
				// A non-empty ButtonBounds shows the toolbar was laid out inside the host form,
				// not just created.
				Assert.False(host.Field<ButtonItem>("manageDbButtonItem").ButtonBounds.IsEmpty);
			}
		}

		[Fact]
		public void FirstStart_CreatesTheSettingsFile()
		{
			// With a null connection string, the first open finds no settings file and writes one
			// whose ConString is empty.
			using (PaneHost host = new PaneHost(null))
			{
				Assert.False(File.Exists(host.SettingsPath));

				host.Open();

				Assert.True(File.Exists(host.SettingsPath));
				Assert.Equal("", AppSettings.Deserialize(host.SettingsPath).ConString);
			}
		}

		[Fact]
		public void Checks_AskForTheDatabaseThenSignInAndEndAtTheProductRefusal()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				host.Answers["DatabaseConnectionForm"] = delegate(Form f)
				{
					Call(f, "ShowConnectionString", PaneHost.TestConString);
					f.DialogResult = ((DatabaseConnectionForm)f).SaveConnection() ? DialogResult.OK : DialogResult.Cancel;
				};
				host.Answers["LoginForm"] = delegate(Form f) { f.DialogResult = SignInAdmin(f) ? DialogResult.OK : DialogResult.Cancel; };

				host.Open();

				// Only the first three dialogs are compared. The product check refuses without a
				// key, so the principal carries the admin's user id but _currentUser stays null,
				// and of the checked items only Manage Database is enabled.
				Assert.Equal(new[] { "DatabaseConnectionForm", "LoginForm", "ProductActivationForm" }, host.Dialogs.GetRange(0, 3).ToArray());
				Assert.Equal(new Users(PaneHost.TestConString).GetByLoginId("admin").UserId.ToString(), Thread.CurrentPrincipal.Identity.Name);
				Assert.Null(host.Field<User>("_currentUser"));
				Assert.True(host.Field<ButtonItem>("manageDbButtonItem").Enabled);
				Assert.False(host.Field<ButtonItem>("addTaskButtonItem").Enabled);
				Assert.False(host.Field<ButtonItem>("refreshButtonItem").Enabled);
				Assert.False(host.Field<ComboBoxItem>("searchComboBoxItem").ComboBox.Enabled);
				Assert.True(host.Field<ComboBoxItem>("projectsComboBoxItem").Visible);
			}
		}

		[Fact]
		public void ManageDatabase_SavesTheChosenDatabaseAndRunsTheChecksAgain()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				host.Open();
				Assert.Equal(new[] { "DatabaseConnectionForm" }, host.Dialogs.ToArray());
				string title = null;
				host.Answers["DatabaseConnectionForm"] = delegate(Form f)
				{
					title = f.Text;
					Call(f, "ShowConnectionString", PaneHost.TestConString);
					// it asks whether to add a user for this Windows login: the answer is no
					f.DialogResult = ((DatabaseConnectionForm)f).SaveConnection() ? DialogResult.OK : DialogResult.Cancel;
				};

				TD.SandBar.ToolBar toolBar = host.Field<TD.SandBar.ToolBar>("toolBar");
				// The button is clicked through the toolbar so its handler runs as it would for a
				// user; Pump gives the dialogs time to show and be answered.
				toolBar.PerformClick(host.Field<ButtonItem>("manageDbButtonItem"));
				PaneHost.Pump(300);

				Assert.Equal("Tool Window Database Setup", title);
				// Saving a working connection runs the checks again, which move on to the login
				// dialog, and the test connection is written to the settings file.
				Assert.Equal("LoginForm", host.Dialogs[host.Dialogs.Count - 1]);
				Assert.Equal(PaneHost.TestConString, AppSettings.Deserialize(host.SettingsPath).ConString);
			}
		}

		[Fact]
		public void HelpAndAbout_ShowTheGuidesThatExistAndTheAboutBox()
		{
			// A dummy user guide is written next to the control's assembly, so the user guide item
			// becomes visible while the absent admin guide stays hidden; the finally block deletes
			// the file so other tests see no guide.
			string guide = Path.Combine(Path.GetDirectoryName(typeof(Telrino.OnTimeVSNet.OnTimeVSNetControl).Assembly.Location), OnTimeConstants.HelpFileVsNetUserGuide);
			File.WriteAllText(guide, "guide");
			try
			{
				using (PaneHost host = new PaneHost(Unreachable))
				{
					host.Open();

					Assert.True(host.Field<MenuButtonItem>("userGuideMenuButtonItem").Visible);
					Assert.False(host.Field<MenuButtonItem>("adminGuideMenuButtonItem").Visible);
					Assert.True(host.Field<DropDownMenuItem>("helpDropDownMenuItem").Enabled);

					host.Field<MenuButtonItem>("aboutMenuButtonItem").PerformActivate();
					Assert.Equal("About", host.Dialogs[host.Dialogs.Count - 1]);
				}
			}
			finally
			{
				File.Delete(guide);
			}
		}

		[Fact]
		public void ClosePane_SavesTheSettingsAndTheUsersGrid()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				host.Open();
				// Deleting the file first shows that Close writes it again. The AppDomain's
				// AppSettings point at the test database so the user's grid can be stored there,
				// while the file still gets the pane's own Unreachable string.
				File.Delete(host.SettingsPath);
				// behind the check: the signed-in user the check would have given
				AppDomain.CurrentDomain.SetData("AppSettings", new AppSettings { ConString = PaneHost.TestConString });
				User user = VsDb.AddUser();
				host.SetField("_currentUser", user);

				host.Close();

				Assert.Equal(Unreachable, AppSettings.Deserialize(host.SettingsPath).ConString);
				string saved = new Users(PaneHost.TestConString).GetByUserId(user.UserId).Settings.AddInSettings.ItemGridSettings;
				AddInItemGridSettings grid = new AddInItemGridSettings();
				grid.SetSettings(saved);
				Assert.Contains("gridHeader_Name", saved);
				// The saved grid string parses back into 24 column settings, and the Name header
				// is stored by its resource key.
				Assert.Equal(24, grid.ColumnSettings.Count);
			}
		}
	}
}
