/*
 * Drives the user management dialog of the tool window and checks what it stores through the
 * database, sign-in and the permission rules. Each test fills PaneHost.Answers with a delegate per
 * dialog type name, so that delegate plays the person at that dialog when it opens modally. The
 * tests then read back through fresh Users instances, a LoginForm sign-in and Permissions queries,
 * not through the form's own objects. The permission test uses no window at all and shows how
 * project rows, the project 0 row and ResetCache decide the answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeConfiguration;
using Telrino.OnTimeWinControls;
using Xunit;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// Managing users from the tool window past the licence check, and the permission rules the
	/// window and sign-in read what it stores through.
	/// </summary>
	public class ManageUsersTests
	{
		/// <summary>
		/// Written to the settings file by PaneHost, so the control's own start has no reachable
		/// database; the tests reach the test database only through PaneHost.SignIn.
		/// </summary>
		private const string Unreachable = "Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2";

		/// <summary>
		/// Signs in through a new LoginForm whose settings point at the test database, so the
		/// result reflects only what is stored, such as a new password or a deactivation.
		/// </summary>
		private static bool SignIn(string login, string password)
		{
			return new LoginForm { Settings = new AppSettings { ConString = PaneHost.TestConString } }.SignIn(login, password);
		}

		/// <summary>
		/// Single throws when the user is listed zero or several times, which fails the test rather
		/// than selecting the wrong row.
		/// </summary>
		private static void Choose(Form f, int userId)
		{
			Field<ListView>(f, "usersListView").Items.Cast<ListViewItem>().Single(i => (int)i.Tag == userId).Selected = true;
		}

		/// <summary>
		/// The list index is the feature's position in Enum.GetValues, which orders by underlying
		/// value, so this holds only while the list shows the features in that order.
		/// </summary>
		private static void Tick(Form f, string list, Enum feature)
		{
			Field<CheckedListBox>(f, list).SetItemChecked(Array.IndexOf(Enum.GetValues(feature.GetType()), feature), true);
		}

		[Fact]
		public void ManageUsers_FromTheToolbar_AddsEditsGrantsAndDeactivatesWhatSignInAndPermissionsRead()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				host.Open();
				// The manager gets ManageUsers before signing in, since the users button is
				// enabled only for that right.
				User manager = VsDb.AddUser();
				manager.Permissions.SetFeatureAccess(SecuredFeatures.ManageUsers, true);
				host.SignIn(manager);
				string project = VsDb.Unique("rights");
				int projectId = VsDb.AddProject(project, 0);
				string login = VsDb.Unique("mu");
				// Snapshot of the settings file, compared after the run to show the activation
				// attempt left it unchanged.
				string config = File.ReadAllText(host.SettingsPath);
				ManageUsersForm seen = null;
				// Types any key and presses activate, then cancels; the users dialog is still
				// expected to open afterwards.
				host.Answers["ProductActivationForm"] = delegate(Form f)
				{
					Field<TextBox>(f, "keyTextBox").Text = "ANY-KEY";
					Click(f, "activateButton");
					f.DialogResult = DialogResult.Cancel;
				};
				host.Answers["ManageUsersForm"] = delegate(Form f)
				{
					seen = (ManageUsersForm)f;
					Field<TextBox>(f, "loginTextBox").Text = login;
					Field<TextBox>(f, "firstNameTextBox").Text = "Uma";
					Field<TextBox>(f, "passwordTextBox").Text = "secret";
					Click(f, "addButton");
					// The last name is changed after the add and stored by save, so the name read
					// back is "Uma Edited".
					Field<TextBox>(f, "lastNameTextBox").Text = "Edited";
					Click(f, "saveButton");
					Tick(f, "featuresListBox", SecuredFeatures.ManageUsers);
					ComboBox projects = Field<ComboBox>(f, "projectComboBox");
					// Combo items are matched by their text; the project's name is unique, so
					// exactly one index is found.
					projects.SelectedIndex = projects.Items.Cast<object>().ToList().FindIndex(p => p.ToString() == project);
					Tick(f, "projectFeaturesListBox", SecuredProjectFeatures.ViewDefects);
					Click(f, "activateButton");
					Click(f, "closeButton");
				};
				TD.SandBar.ToolBar toolBar = host.Field<TD.SandBar.ToolBar>("toolBar");
				Assert.True(host.Field<TD.SandBar.ButtonItem>("usersButtonItem").Enabled);
				// The toolbar click runs the handler, and each modal dialog it opens is answered
				// by the delegates above before PerformClick returns.
				toolBar.PerformClick(host.Field<TD.SandBar.ButtonItem>("usersButtonItem"));

				Assert.Equal(ValidProducts.ProductVSNet, seen.ProductToActivate);
				Assert.Contains("ProductActivationForm", host.Dialogs);
				Assert.Equal(config, File.ReadAllText(host.SettingsPath));
				// A new Users instance reads the row back from the database, independent of the
				// dialog.
				User added = new Users(PaneHost.TestConString).GetByLoginId(login);
				Assert.Equal("Uma Edited", added.FirstName + " " + added.LastName);
				Assert.True(SignIn(login, "secret"));
				Assert.True(added.Permissions.HasFeatureAccess(SecuredFeatures.ManageUsers));
				Assert.False(added.Permissions.HasFeatureAccess(SecuredFeatures.Administration));
				Assert.True(added.Permissions.HasProjectFeatureAccess(projectId, SecuredProjectFeatures.ViewDefects));
				Assert.False(added.Permissions.HasProjectFeatureAccess(projectId, SecuredProjectFeatures.EditDefects));
				// ViewDefects was ticked only for this project, so only its id comes back.
				Assert.Equal(new[] { projectId }, added.Permissions.GetAccessibleProjectsByPrivilege(SecuredProjectFeatures.ViewDefects));

				// Replaces the earlier answer; the second click reopens the dialog just to
				// deactivate the added user.
				host.Answers["ManageUsersForm"] = delegate(Form f)
				{
					Choose(f, added.UserId);
					Click(f, "deactivateButton");
					Click(f, "closeButton");
				};
				toolBar.PerformClick(host.Field<TD.SandBar.ButtonItem>("usersButtonItem"));
				Assert.False(new Users(PaneHost.TestConString).GetByUserId(added.UserId).IsActive);
				Assert.False(SignIn(login, "secret"));
			}
		}

		[Fact]
		public void UsersButton_OnlyForTheManageUsersRight_WhichTheWindowTakesUpOnRefresh()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				host.Open();
				User user = VsDb.AddUser();
				host.SignIn(user);
				TD.SandBar.ButtonItem users = host.Field<TD.SandBar.ButtonItem>("usersButtonItem");
				Assert.False(users.Enabled);

				// The right is granted through a separate Users instance, so the window's
				// signed-in user is not touched directly.
				new Users(PaneHost.TestConString).GetByUserId(user.UserId).Permissions.SetFeatureAccess(SecuredFeatures.ManageUsers, true);
				// RefreshToolbar alone leaves the button disabled; only the refresh button, waited
				// out by Press, makes the new right visible.
				host.Call("RefreshToolbar");
				Assert.False(users.Enabled);
				host.Press("refreshButtonItem");
				Assert.True(users.Enabled);
			}
		}

		[Fact]
		public void Permissions_AdminHasEveryRight_OthersOnlyTheRowsPerProjectOrForAll()
		{
			User admin = VsDb.AddUser(true);
			Assert.All((SecuredFeatures[])Enum.GetValues(typeof(SecuredFeatures)), f => Assert.True(admin.Permissions.HasFeatureAccess(f)));
			// Project id -1 asks about any project; an administrator passes for every feature.
			Assert.True(admin.Permissions.HasProjectFeatureAccess(-1, SecuredProjectFeatures.DeleteProject));
			// An administrator's accessible list is the single id 0, the same result a row for
			// every project gives below.
			Assert.Equal("0", DataTools.GetCSVFromArray(admin.Permissions.GetAccessibleProjectsByPrivilege(SecuredProjectFeatures.DeleteProject)));

			User user = VsDb.AddUser();
			int p = VsDb.AddProject(VsDb.Unique("p"), 0), q = VsDb.AddProject(VsDb.Unique("q"), 0), r = VsDb.AddProject(VsDb.Unique("r"), 0);
			Permissions rights = user.Permissions;
			// A second Permissions object for the same user writes rows, while rights keeps
			// answering from what it last loaded.
			Permissions writer = new Users(PaneHost.TestConString).GetByUserId(user.UserId).Permissions;
			Assert.False(rights.HasProjectFeatureAccess(-1, SecuredProjectFeatures.AddDefects));
			Assert.Equal("", DataTools.GetCSVFromArray(rights.GetAccessibleProjectsByPrivilege(SecuredProjectFeatures.AddDefects)));

			writer.SetProjectFeatureAccess(p, SecuredProjectFeatures.AddDefects, true);
			writer.SetProjectFeatureAccess(q, SecuredProjectFeatures.AddDefects, true);
			writer.SetFeatureAccess(SecuredFeatures.ManageUsers, true);
			// Still false because rights has not reloaded; only after ResetCache do the new rows
			// count.
			Assert.False(rights.HasProjectFeatureAccess(-1, SecuredProjectFeatures.AddDefects));
			rights.ResetCache();
			// Rows on p and q are enough for -1, the any-project question, to answer true.
			Assert.True(rights.HasProjectFeatureAccess(-1, SecuredProjectFeatures.AddDefects));
			Assert.True(rights.HasProjectFeatureAccess(q, SecuredProjectFeatures.AddDefects));
			Assert.False(rights.HasProjectFeatureAccess(r, SecuredProjectFeatures.AddDefects));
			Assert.False(rights.HasProjectFeatureAccess(p, SecuredProjectFeatures.EditDefects));
			Assert.Equal(new[] { p, q }, rights.GetAccessibleProjectsByPrivilege(SecuredProjectFeatures.AddDefects).OrderBy(i => i));
			Assert.True(rights.HasFeatureAccess(SecuredFeatures.ManageUsers));
			Assert.False(rights.HasFeatureAccess(SecuredFeatures.Administration));

			// A row on project 0 grants the right for every project, so r now passes even though
			// it has no row of its own, and the list collapses to "0" although q still has a row.
			writer.SetProjectFeatureAccess(0, SecuredProjectFeatures.AddDefects, true);
			writer.SetProjectFeatureAccess(p, SecuredProjectFeatures.AddDefects, false);
			rights.ResetCache();
			Assert.True(rights.HasProjectFeatureAccess(r, SecuredProjectFeatures.AddDefects));
			Assert.Equal("0", DataTools.GetCSVFromArray(rights.GetAccessibleProjectsByPrivilege(SecuredProjectFeatures.AddDefects)));
		}

		[Fact]
		public void SaveUser_RefusesAnotherUsersLogin_KeepsThePasswordLeftBlank_AndReactivates()
		{
			// Null leaves no settings file, and the dialog is shown directly without Open, so the
			// settings slot is set by hand next.
			using (PaneHost host = new PaneHost(null))
			{
				AppDomain.CurrentDomain.SetData("AppSettings", new AppSettings { ConString = PaneHost.TestConString });
				User other = VsDb.AddUser(), user = VsDb.AddUser();
				// Stored inactive, so the button reads "Reactivate" once the user is chosen.
				user.IsActive = false;
				new Users(PaneHost.TestConString).UpdateUser(user);
				string button = null;
				host.Answers["ManageUsersForm"] = delegate(Form f)
				{
					Choose(f, user.UserId);
					button = Field<Button>(f, "deactivateButton").Text;
					// Another user's login is refused on save; the message box is the only other
					// dialog that appears.
					Field<TextBox>(f, "loginTextBox").Text = other.LoginId;
					Click(f, "saveButton");
					// A leading space and upper case still count as the user's own login: no
					// second refusal appears, and the stored login stays as it was.
					Field<TextBox>(f, "loginTextBox").Text = " " + user.LoginId.ToUpper();
					Field<TextBox>(f, "firstNameTextBox").Text = "Bea";
					Click(f, "saveButton");
					// On an inactive user this button reactivates rather than deactivates.
					Click(f, "deactivateButton");
					Click(f, "closeButton");
				};
				Assert.Equal(DialogResult.OK, new ManageUsersForm().ShowDialog());

				Assert.Equal("Reactivate", button);
				Assert.Equal(new[] { "ManageUsersForm", "MessageBoxForm" }, host.Dialogs.ToArray());
				User stored = new Users(PaneHost.TestConString).GetByUserId(user.UserId);
				Assert.Equal(user.LoginId, stored.LoginId);
				Assert.Equal("Bea", stored.FirstName);
				Assert.True(stored.IsActive);
				// The password box was never filled, yet the password the user was created with
				// still signs in.
				Assert.True(SignIn(user.LoginId, "pw"));
			}
		}
	}
}
