/*
 * Checks the pieces the tool window relies on, one at a time: the sign-in and product checks of
 * ApplicationCheck, the data-bound DataTreeView and DataComboBox, the round trip of
 * AddInItemGridSettings, the data-layer reads and guarded update of defects and tasks, and the
 * pane's list fill. The controls are built on their own from small DataTables. The database and
 * pane tests use PaneHost.TestConString and VsDb to add the rows they read back.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using TD.SandBar;
using Telrino.Common.WinControls;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeWinControls;
using Telrino.WinControls;
using Xunit;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The rules the tool window's jobs rest on, past the licence check: the checks' sign-in,
	/// the tree and list controls' data binding, the grid settings, the item data and the list
	/// fill.
	/// </summary>
	public class ToolWindowRuleTests
	{
		[Fact]
		public void SignIn_UserOfThisWindowsLoginNeedsNoDialogAndNamesThePrincipal()
		{
			using (PaneHost host = new PaneHost(PaneHost.TestConString))
			{
				User user = VsDb.AddUser();
				// Binds the new user to the Windows login running the tests, so SignIn finds the
				// user without a LoginForm; the finally block unbinds it so later tests on this
				// login do not match this user.
				new DataAccess(PaneHost.TestConString).ExecuteNonQuery("UPDATE users SET windowsid = @w, usewindowsauth = true WHERE userid = @u",
					DataAccess.Param("w", Environment.UserDomainName + "\\" + Environment.UserName), DataAccess.Param("u", user.UserId));
				try
				{
					Assert.True(ApplicationCheck.SignIn(new AppSettings { ConString = PaneHost.TestConString }, host.SettingsPath, null));
					Assert.Empty(host.Dialogs);
					Assert.Equal(user.UserId.ToString(), Thread.CurrentPrincipal.Identity.Name);
				}
				finally
				{
					new DataAccess(PaneHost.TestConString).ExecuteNonQuery("UPDATE users SET windowsid = '', usewindowsauth = false WHERE userid = @u", DataAccess.Param("u", user.UserId));
				}
			}
		}

		[Fact]
		public void ProductCheck_RefusesWithoutAKeyAfterTheActivationDialog()
		{
			using (PaneHost host = new PaneHost(null))
			{
				// Empty settings hold no key, so the activation dialog shows once and the check
				// returns false.
				Assert.False(ApplicationCheck.CheckProduct(new AppSettings(), null, ValidProducts.ProductVSNet));
				Assert.Equal(new[] { "ProductActivationForm" }, host.Dialogs.ToArray());
			}
		}

		private static DataTable ProjectTable()
		{
			// The rows form Alpha(1) above Beta(4) above Gamma(9), plus Delta(2); Alpha and Delta
			// have ParentId 0, so they hang directly under the root.
			DataTable t = new DataTable();
			t.Columns.Add("ProjectId", typeof(int));
			t.Columns.Add("ParentId", typeof(int));
			t.Columns.Add("Name", typeof(string));
			t.Rows.Add(1, 0, "Alpha");
			t.Rows.Add(4, 1, "Beta");
			t.Rows.Add(9, 4, "Gamma");
			t.Rows.Add(2, 0, "Delta");
			return t;
		}

		[Fact]
		public void DataTreeView_HangsRowsUnderTheRootAndSelectsByTag()
		{
			using (Form form = new Form())
			{
			DataTreeView tree = new DataTreeView();
			form.Controls.Add(tree);
			form.Show();
			tree.DataTableSource = ProjectTable();
			// ShowRootParent adds a single root node tagged 0 that carries RootNodeText, and the
			// rows with ParentId 0 become its children.
			tree.ShowRootParent = true;
			tree.RootNodeText = "All";
			tree.DataParentField = "ParentId";
			tree.DataTagField = "ProjectId";
			tree.DataTextField = "Name";
			tree.RefreshDataTree();
			int selected = -1;
			// The handler is attached after RefreshDataTree, so only the selection made by
			// SelectNodeByTag sets the value.
			tree.AfterSelect += delegate(object s, TreeViewEventArgs e) { selected = (int)e.Node.Tag; };

			TreeNode root = tree.Nodes[0];
			Assert.Single(tree.Nodes);
			Assert.Equal(0, (int)root.Tag);
			Assert.Equal(new[] { "Alpha", "Delta" }, new[] { root.Nodes[0].Text, root.Nodes[1].Text });
			Assert.Equal("Gamma", root.Nodes[0].Nodes[0].Nodes[0].Text);

			// SelectNodeByTag finds Gamma three levels down by its ProjectId and raises
			// AfterSelect with that node.
			tree.SelectNodeByTag(9);
			Assert.Equal(9, selected);
			Assert.Equal("Gamma", tree.SelectedNode.Text);
			}
		}

		[Fact]
		public void DataTreeView_StateKeepsCollapsedNodesAndLeavesNewOnesExpanded()
		{
			DataTreeView tree = new DataTreeView();
			DataTable projects = ProjectTable();
			tree.DataTableSource = projects;
			tree.ShowRootParent = true;
			tree.DataParentField = "ParentId";
			tree.DataTagField = "ProjectId";
			tree.DataTextField = "Name";
			tree.RefreshDataTree();
			tree.ExpandAll();
			// Only Alpha is collapsed before the state is saved; the root and Delta are left
			// expanded.
			tree.Nodes[0].Nodes[0].Collapse(true);
			string state = tree.GetTreeState();

			// Epsilon(3) under Delta and Zeta(5) under Epsilon are not in the saved state. After
			// ExpandAll and SetTreeState, Alpha is collapsed again while Epsilon, unknown to the
			// state, stays expanded.
			projects.Rows.Add(3, 2, "Epsilon");
			projects.Rows.Add(5, 3, "Zeta");
			tree.RefreshDataTree();
			tree.ExpandAll();
			tree.SetTreeState(state);

			Assert.True(tree.Nodes[0].IsExpanded);
			Assert.False(tree.Nodes[0].Nodes[0].IsExpanded);
			Assert.True(tree.Nodes[0].Nodes[1].Nodes[0].IsExpanded);
		}

		[Fact]
		public void DataComboBox_GivesTheIdOfTheChosenRowAndKeepsTypedText()
		{
			DataComboBox combo = new DataComboBox();
			DataTable t = new DataTable();
			t.Columns.Add("CategoryTypeId", typeof(int));
			t.Columns.Add("Name", typeof(string));
			t.Rows.Add(7, "Docs");
			t.Rows.Add(8, "Tests");
			combo.DataTableSource = t;
			combo.DataTextField = "Name";
			combo.DataIdField = "CategoryTypeId";
			combo.RefreshDataComboBox();

			// SelectItemByValue finds the row by its DataIdField value, so 8 picks Tests.
			combo.SelectItemByValue(8);
			Assert.Equal(8, combo.GetSelectedItemValue());
			Assert.Equal("Tests", combo.Text);
			combo.SelectedIndex = -1;
			combo.Text = "New one";
			Assert.Equal(-1, combo.FindStringExact(combo.Text));
			// Typed text that matches no item gives 0 as the selected value rather than an error.
			Assert.Equal(0, combo.GetSelectedItemValue());
		}

		[Fact]
		public void GridSettings_RoundTripWidthsOrderAndHiddenSizes()
		{
			AddInItemGridSettings grid = new AddInItemGridSettings();
			// An empty string gives the default columns. Each is added to the list with width 0
			// when hidden, so list and settings indexes line up.
			grid.SetSettings("");
			ColumnOrderListView list = new ColumnOrderListView();
			foreach (ColumnSetting cs in grid.ColumnSettings)
			{
				list.Columns.Add(cs.HeaderName, cs.IsVisible ? cs.Size : 0);
			}
			list.Columns[1].Width = 333;
			// This moves column 0 (ItemId) to display position 2 and widens column 1 (Name) to
			// 333; the saved string has to carry both changes.
			list.Columns[0].DisplayIndex = 2;
			grid.SetColumnWidths(list.GetColumnWidths());
			grid.SetColumnOrder(list.GetColumnOrders());
			string saved = grid.GetSettings();

			// the grid still built in the old order keeps it
			grid.SetSettings(saved);
			Assert.Equal("ItemId", ((ColumnSetting)grid.ColumnSettings[0]).DataFieldName);
			// a new start builds in display order
			AddInItemGridSettings again = new AddInItemGridSettings();
			again.SetSettings(saved);
			ColumnSetting name = (ColumnSetting)again.ColumnSettings[0];
			Assert.Equal("Name", name.DataFieldName);
			Assert.Equal(333, name.Size);
			Assert.Equal("ItemId", ((ColumnSetting)again.ColumnSettings[2]).DataFieldName);
			// Severity at index 8 is hidden by default, and its list width was 0, yet the saved
			// size stays at 80.
			ColumnSetting severity = (ColumnSetting)again.ColumnSettings[8];
			Assert.Equal("Severity", severity.DataFieldName);
			Assert.False(severity.IsVisible);
			Assert.Equal(80, severity.Size);
		}

		[Fact]
		public void ItemData_ProjectSetsTakeSubprojectsAndAppendNoDuplicates()
		{
			int top = VsDb.AddProject(VsDb.Unique("top"), 0);
			int sub = VsDb.AddProject(VsDb.Unique("sub"), top);
			Defects defects = new Defects(PaneHost.TestConString);
			Defect a = new Defect { Name = "in top", ProjectId = top };
			Defect b = new Defect { Name = "in sub", ProjectId = sub };
			defects.AddDefect(a);
			defects.AddDefect(b);

			// Reading the sub project gives only its own defect. Appending the top project brings
			// in the top defect, and the sub defect is not added a second time even though the top
			// project's read includes its subprojects.
			DataSet ds = defects.GetByProjectIdWithNames(sub);
			Assert.Single(ds.Tables[0].Rows);
			defects.AppendByProjectIdWithNames(top, ds);
			Assert.Equal(2, ds.Tables[0].Rows.Count);
			Assert.Equal(2, ds.Tables[0].Select("[ProjectId] in (" + top + "," + sub + ")").Length);
			Assert.IsType<int>(ds.Tables[0].Rows[0]["DefectId"]);

			Tasks tasks = new Tasks(PaneHost.TestConString);
			tasks.AddTask(new Task { Name = "open", ProjectId = sub });
			tasks.AddTask(new Task { Name = "done", ProjectId = sub, IsCompleted = true });
			// The top project's task reads include the sub project's tasks, and the flag decides
			// whether the done one is counted.
			Assert.Single(tasks.GetByProjectIdWithNames(top, false).Tables[0].Rows);
			Assert.Equal(2, tasks.GetByProjectIdWithNames(top, true).Tables[0].Rows.Count);
		}

		[Fact]
		public void UpdateDefect_RefusesARecordChangedSinceItWasRead()
		{
			Defects defects = new Defects(PaneHost.TestConString);
			Defect def = new Defect { Name = "race", ProjectId = 0 };
			defects.AddDefect(def);
			Defect mine = defects.GetByDefectId(def.DefectId);
			Defect theirs = defects.GetByDefectId(def.DefectId);
			theirs.Notes = "theirs";
			Thread.Sleep(1100);
			defects.UpdateDefect(theirs, AuditSources.VSNetUpdate, true);

			mine.Notes = "mine";
			// With the check flag true, the save of mine is refused because theirs was saved after
			// mine was read, and theirs stays stored; with false, the same update goes through and
			// overwrites it.
			Assert.Throws<RecordNotUpdatedException>(() => defects.UpdateDefect(mine, AuditSources.VSNetUpdate, true));
			Assert.Equal("theirs", defects.GetByDefectId(def.DefectId).Notes);
			defects.UpdateDefect(mine, AuditSources.VSNetUpdate, false);
			Assert.Equal("mine", defects.GetByDefectId(def.DefectId).Notes);
		}

		[Fact]
		public void ListFill_ShowsTheItemsOfTheSignedInUserInTheSavedSortOrder()
		{
			using (PaneHost host = new PaneHost("Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2"))
			{
				host.Open();
				int project = VsDb.AddProject(VsDb.Unique("list"), 0);
				Tasks tasks = new Tasks(PaneHost.TestConString);
				tasks.AddTask(new Task { Name = "b task", ProjectId = project });
				tasks.AddTask(new Task { Name = "a task", ProjectId = project });
				new Defects(PaneHost.TestConString).AddDefect(new Defect { Name = "c defect", ProjectId = project });
				// behind the check: an administrator signed in, looking at the new project
				User admin = VsDb.AddUser(true);
				admin.Settings.AddInSettings.SelectedProjectId = project;
				// The saved sort orders by Name descending across defects and tasks together,
				// giving c defect, b task, a task.
				admin.Settings.AddInSettings.SortString = "[Name] DESC";
				host.SignIn(admin);

				ListView list = host.Field<ColumnOrderListView>("itemsListView");
				Assert.Equal(3, list.Items.Count);
				Assert.Equal(new[] { "c defect", "b task", "a task" }, new[] { list.Items[0].SubItems[1].Text, list.Items[1].SubItems[1].Text, list.Items[2].SubItems[1].Text });
				Assert.IsType<XPListViewItem>(list.Items[0]);
				// The first row, the defect, gets image index 0, and the first column header reads
				// "Id".
				Assert.Equal(0, list.Items[0].ImageIndex);
				Assert.Equal("Id", list.Columns[0].Text);
				Assert.True(host.Field<ButtonItem>("addTaskButtonItem").Enabled);
			}
		}

		[Fact]
		public void FillItems_ANewerFillAbortingOneMidRow_EndsOnlyThatThread()
		{
			using (PaneHost host = new PaneHost("Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2"))
			{
				host.Open();
				int project = VsDb.AddProject(VsDb.Unique("many"), 0);
				new DataAccess(PaneHost.TestConString).ExecuteNonQuery(
					"INSERT INTO defects (name, projectid) SELECT 'd' || i, @p FROM generate_series(1, 300) i", DataAccess.Param("p", project));
				User admin = VsDb.AddUser(true);
				admin.Settings.AddInSettings.SelectedProjectId = project;
				host.SignIn(admin);

				// Mono wraps an Abort landing in a DataRow store in an ArgumentException; unhandled, it ended the process.
				for (int i = 0; i < 100; i++)
				{
					host.Call("FillItems");
					Thread.Sleep(i % 7);
				}
				host.Settle();

				Assert.Equal(300, host.Field<ColumnOrderListView>("itemsListView").Items.Count);
			}
		}
	}
}
