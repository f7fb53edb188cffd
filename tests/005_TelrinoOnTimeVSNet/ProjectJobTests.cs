/*
 * Exercises the project side of the tool window past the product check: the project tree and
 * combo, selection, adding, renaming and deleting, the tree's expand state, refresh and the
 * project toolbar's rights. Each test creates its own projects and user in the test database and
 * signs in through PaneHost with a chosen selected project. Modal dialogs are answered by type
 * name, and any dialog left unanswered is cancelled. Results are read back from private fields of
 * the control and from the database. Where a step starts worker threads, Settle runs the message
 * loop until they end, so the assertions see the finished state.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TD.SandBar;
using Telrino.OnTime.DataLayer;
using Telrino.WinControls;
using Xunit;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The project jobs of the tool window, past the licence check: the project tree and combo,
	/// choosing, adding, renaming and deleting a project, the tree's expand state, refresh, and
	/// the project toolbar's rights.
	/// </summary>
	public class ProjectJobTests
	{
		/// <summary>
		/// Written to the settings file, so the control's own start has no reachable database; only
		/// PaneHost.SignIn points it at the test database.
		/// </summary>
		private const string NoDb = "Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2";

		/// <summary>Signs the user in with a project selected and the right to view the projects given.</summary>
		private static void SignIn(PaneHost host, User user, int selected, bool showInactive, params int[] viewable)
		{
			// Rights and settings are set before Open and SignIn, which store the settings and
			// load the data the window shows.
			foreach (int project in viewable)
			{
				VsDb.Grant(user, project, SecuredProjectFeatures.ViewDefects);
			}
			user.Settings.ShowInactiveProjects = showInactive;
			user.Settings.AddInSettings.SelectedProjectId = selected;
			host.Open();
			host.SignIn(user);
		}

		private static string[] ComboTexts(PaneHost host)
		{
			// Combo texts carry two spaces per nesting level: "All Projects" is the root, a
			// top-level project reads "  A" and its child "    B".
			return host.Field<ComboBoxItem>("projectsComboBoxItem").ComboBox.Items.Cast<object>().Select(o => o.ToString()).ToArray();
		}

		private static string[] ListNames(PaneHost host)
		{
			// The second column holds the item name.
			return host.Field<ListView>("itemsListView").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
		}

		private static TreeNode Node(PaneHost host, int project)
		{
			return Find(host.Field<DataTreeView>("projectsTreeView").Nodes, project);
		}

		private static TreeNode Find(TreeNodeCollection nodes, int project)
		{
			// Depth-first search over the whole tree; every node's Tag must be an int id, and null
			// comes back when the id is absent.
			return nodes.Cast<TreeNode>().Select(tn => (int)tn.Tag == project ? tn : Find(tn.Nodes, project)).FirstOrDefault(tn => tn != null);
		}

		/// <summary>Types a label into the tree's edit box and ends the edit, as Enter does.</summary>
		private static void TypeLabel(PaneHost host, string label)
		{
			// The pump lets the edit box that BeginEdit starts appear before its private text box
			// is filled; EndEdit(false) commits the label as Enter does.
			DataTreeView tree = host.Field<DataTreeView>("projectsTreeView");
			PaneHost.Pump(100);
			Field<TextBox>(tree, "edit_text_box").Text = label;
			tree.SelectedNode.EndEdit(false);
			host.Settle();
		}

		[Fact]
		public void ProjectTreeAndCombo_ShowTheVisibleActiveProjectsNestedWithTheSavedOneSelected()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				string a = VsDb.Unique("A"), c = VsDb.Unique("C");
				int pa = VsDb.AddProject(a, 0), pb = VsDb.AddProject("B", pa), pc = VsDb.AddProject(c, pa);
				// C is made inactive directly in the database, so it is hidden until inactive
				// projects are shown.
				new DataAccess(PaneHost.TestConString).ExecuteNonQuery("UPDATE projects SET isactive = false WHERE projectid = @p", DataAccess.Param("p", pc));
				// The user may view only B and C, and no right is granted on A, yet A is expected
				// in the tree as B's parent.
				SignIn(host, VsDb.AddUser(), pb, false, pb, pc);

				Assert.Equal(new[] { "All Projects", "  " + a, "    B" }, ComboTexts(host));
				Assert.Equal("    B", host.Field<ComboBoxItem>("projectsComboBoxItem").ComboBox.Text);
				DataTreeView tree = host.Field<DataTreeView>("projectsTreeView");
				Assert.Equal(pb, (int)tree.SelectedNode.Tag);
				Assert.Equal(new[] { "All Projects", a, "B" }, new[] { tree.Nodes[0].Text, tree.Nodes[0].Nodes[0].Text, tree.Nodes[0].Nodes[0].Nodes[0].Text });

				// Changing the setting on the signed-in user and refilling brings the inactive C
				// back.
				host.Field<User>("_currentUser").Settings.ShowInactiveProjects = true;
				host.Call("FillProjects");
				Assert.Equal(new[] { "All Projects", "  " + a, "    B", "    " + c }, ComboTexts(host));
				Assert.NotNull(Node(host, pc));
			}
		}

		[Fact]
		public void ChooseProject_InTheComboOrTheTree_SelectsItEverywhereAndListsItsItems()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				string one = VsDb.Unique("one"), two = VsDb.Unique("two");
				int p1 = VsDb.AddProject(one, 0), p2 = VsDb.AddProject(two, 0);
				new Tasks(PaneHost.TestConString).AddTask(new Task { Name = "task one", ProjectId = p1 });
				new Tasks(PaneHost.TestConString).AddTask(new Task { Name = "task two", ProjectId = p2 });
				// An administrator, so no grants are needed to see both projects.
				User user = VsDb.AddUser(true);
				SignIn(host, user, p1, false);
				Assert.Equal(new[] { "task one" }, ListNames(host));

				ComboBox combo = host.Field<ComboBoxItem>("projectsComboBoxItem").ComboBox;
				// Choosing by text in the combo should move the tree selection, the saved
				// selection and the item list along with it.
				combo.SelectedIndex = Array.IndexOf(ComboTexts(host), "  " + two);
				host.Settle();
				AddInSettings settings = host.Field<User>("_currentUser").Settings.AddInSettings;
				Assert.Equal(p2, settings.SelectedProjectId);
				Assert.Equal(p2, (int)host.Field<DataTreeView>("projectsTreeView").SelectedNode.Tag);
				Assert.Equal(new[] { "task two" }, ListNames(host));

				// The reverse path: a tree selection updates the combo text and the list.
				host.Field<DataTreeView>("projectsTreeView").SelectedNode = Node(host, p1);
				host.Settle();
				Assert.Equal(p1, settings.SelectedProjectId);
				Assert.Equal("  " + one, combo.Text);
				Assert.Equal(new[] { "task one" }, ListNames(host));
			}
		}

		[Fact]
		public void AddProject_TheLabelTypedNamesANewSubprojectOfTheSelectedOne()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				int parent = VsDb.AddProject(VsDb.Unique("parent"), 0);
				SignIn(host, VsDb.AddUser(true), parent, false);
				// The add button creates the project and starts a label edit on its node, which
				// TypeLabel completes.
				host.Press("addProjectButtonItem", "projectsToolBar");
				string name = VsDb.Unique("added");
				TypeLabel(host, name);

				int id = host.Field<User>("_currentUser").Settings.AddInSettings.SelectedProjectId;
				Project added = new Projects().GetByProjectId(id);
				Assert.Equal(name, added.Name);
				Assert.Equal(parent, added.ParentId);
				Assert.True(added.IsActive);
				// The new project is the parent's only child, so it is node 0.
				Assert.Equal(id, (int)Node(host, parent).Nodes[0].Tag);
				Assert.Contains("    " + name, ComboTexts(host));
			}
		}

		[Fact]
		public void AddProject_ACancelledLabelStillSavesTheNewProjectUnderItsDefaultName()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				int parent = VsDb.AddProject(VsDb.Unique("parent"), 0);
				SignIn(host, VsDb.AddUser(true), parent, false);
				host.Press("addProjectButtonItem", "projectsToolBar");
				// The add button stays disabled while the new label is being edited.
				Assert.False(host.Field<ButtonItem>("addProjectButtonItem").Enabled);
				PaneHost.Pump(100);
				// Esc in the edit box
				typeof(TreeView).GetMethod("LabelEditCancelled", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host.Field<DataTreeView>("projectsTreeView"), new object[] { null, EventArgs.Empty });
				host.Settle();

				TreeNode added = Node(host, parent).Nodes[0];
				// The cancel leaves the default name stored, and the add button is enabled again.
				Assert.Equal("New Project", new Projects().GetByProjectId((int)added.Tag).Name);
				Assert.True(host.Field<ButtonItem>("addProjectButtonItem").Enabled);
			}
		}

		[Fact]
		public void RenameProject_TheLabelTypedRenamesTheSelectedProject()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				int project = VsDb.AddProject(VsDb.Unique("old"), 0);
				SignIn(host, VsDb.AddUser(true), project, false);
				host.Press("editProjectButtonItem", "projectsToolBar");
				string name = VsDb.Unique("renamed");
				TypeLabel(host, name);

				Assert.Equal(name, new Projects().GetByProjectId(project).Name);
				Assert.Equal(name, Node(host, project).Text);
				Assert.Contains("  " + name, ComboTexts(host));
			}
		}

		[Fact]
		public void DeleteProject_RefusesOneWithSubprojectsAsksAndDeletesOnYes()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				int parent = VsDb.AddProject(VsDb.Unique("parent"), 0), child = VsDb.AddProject(VsDb.Unique("child"), parent);
				SignIn(host, VsDb.AddUser(true), parent, false);
				Projects projects = new Projects();
				// The parent has a child, so deleting it brings a refusal message, answered OK,
				// and the parent stays.
				host.Answers["MessageBoxForm"] = f => f.DialogResult = DialogResult.OK;
				host.Press("deleteProjectButtonItem", "projectsToolBar");
				Assert.NotNull(projects.GetByProjectId(parent));

				host.Field<DataTreeView>("projectsTreeView").SelectedNode = Node(host, child);
				host.Settle();
				// No keeps the child; the following Yes deletes it, and the selection moves to its
				// parent.
				host.Answers["MessageBoxForm"] = f => f.DialogResult = DialogResult.No;
				host.Press("deleteProjectButtonItem", "projectsToolBar");
				Assert.NotNull(projects.GetByProjectId(child));
				host.Answers["MessageBoxForm"] = f => f.DialogResult = DialogResult.Yes;
				host.Press("deleteProjectButtonItem", "projectsToolBar");

				Assert.Null(projects.GetByProjectId(child));
				Assert.Null(Node(host, child));
				Assert.Equal(parent, (int)host.Field<DataTreeView>("projectsTreeView").SelectedNode.Tag);
				// after the database dialog of the start (cancelled): the refusal, then the question twice
				var seen = Field<Telrino.Tests.Common.ModalDriver>(host, "_driver").Seen;
				// Four dialogs: the cancelled database dialog of the start, the refusal, then the
				// confirmation twice (No, then Yes).
				Assert.Equal(4, seen.Count);
				Assert.Equal("MessageBoxForm: Project Not Empty: Delete the sub-projects of this project first.", seen[1]);
				Assert.StartsWith("MessageBoxForm: Confirm Delete: ", seen[3]);
			}
		}

		[Fact]
		public void TreeState_ACollapsedProjectIsSavedAndStaysCollapsedAfterAFill()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				int parent = VsDb.AddProject(VsDb.Unique("parent"), 0), child = VsDb.AddProject("child", parent);
				SignIn(host, VsDb.AddUser(), child, false, parent, child);
				// Expanded by default; collapsing stores "id:0" in ProjectTreeViewState and
				// expanding stores "id:1", so a parent with id 42 gives "42:0" then "42:1".
				Assert.True(Node(host, parent).IsExpanded);
				Node(host, parent).Collapse();
				host.Settle();

				AddInSettings settings = host.Field<User>("_currentUser").Settings.AddInSettings;
				Assert.Contains(parent + ":0", settings.ProjectTreeViewState);
				// The refill reads the stored state, so the parent comes back collapsed.
				host.Call("FillProjects");
				Assert.False(Node(host, parent).IsExpanded);
				Node(host, parent).Expand();
				Assert.Contains(parent + ":1", settings.ProjectTreeViewState);
			}
		}

		[Fact]
		public void Refresh_ReloadsProjectsItemsRightsAndCachedLists()
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				int project = VsDb.AddProject(VsDb.Unique("seen"), 0);
				User user = VsDb.AddUser();
				SignIn(host, user, 0, false, project);
				// The status types are read once before the insert, so the read after refresh
				// shows whether refresh reloaded the list.
				new StatusTypes().GetAllDataSet();
				string name = VsDb.Unique("status");
				new DataAccess(PaneHost.TestConString).ExecuteNonQuery("INSERT INTO statustypes (name) VALUES (@n)", DataAccess.Param("n", name));
				int later = VsDb.AddProject(VsDb.Unique("later"), 0);
				VsDb.Grant(user, later, SecuredProjectFeatures.ViewDefects);
				new Defects(PaneHost.TestConString).AddDefect(new Defect { Name = "later defect", ProjectId = later });
				// The later project is not shown until the refresh.
				Assert.Null(Node(host, later));

				host.Press("refreshButtonItem");
				Assert.NotNull(Node(host, later));
				Assert.Contains("later defect", ListNames(host));
				Assert.Single(new StatusTypes().GetAllDataSet().Tables[0].Select("Name = '" + name + "'"));
			}
		}

		/// <summary>grantOn: the project given the project rights, 0 every project, -1 none.</summary>
		[Theory]
		[InlineData(-1)]
		[InlineData(1)]
		[InlineData(0)]
		public void ProjectToolbar_FollowsTheUsersRightsOnTheSelectedProject(int grantOn)
		{
			using (PaneHost host = new PaneHost(NoDb))
			{
				// With grantOn 1 the rights go to this project, with 0 to the project 0 row that
				// covers all projects, and with -1 nowhere.
				int project = VsDb.AddProject(VsDb.Unique("rights"), 0);
				User user = VsDb.AddUser();
				bool granted = grantOn >= 0;
				foreach (SecuredProjectFeatures f in granted ? new[] { SecuredProjectFeatures.AddProject, SecuredProjectFeatures.EditProject, SecuredProjectFeatures.DeleteProject } : new SecuredProjectFeatures[0])
				{
					VsDb.Grant(user, grantOn == 0 ? 0 : project, f);
				}
				SignIn(host, user, project, false, project);

				Assert.Equal(new[] { granted, granted, granted }, new[] { "add", "edit", "delete" }.Select(b => host.Field<ButtonItem>(b + "ProjectButtonItem").Enabled));
				// A label edit starts only when the user holds the rights; EndEdit(true) cancels
				// it so nothing is renamed.
				Node(host, project).BeginEdit();
				PaneHost.Pump(100);
				Assert.Equal(granted, Node(host, project).IsEditing);
				Node(host, project).EndEdit(true);

				// "All Projects": no project to edit or delete
				host.Field<DataTreeView>("projectsTreeView").SelectedNode = Node(host, 0);
				host.Settle();
				// The add right still applies at the root, but edit and delete are off there
				// whatever was granted.
				Assert.Equal(new[] { granted, false, false }, new[] { "add", "edit", "delete" }.Select(b => host.Field<ButtonItem>(b + "ProjectButtonItem").Enabled));
			}
		}
	}
}
