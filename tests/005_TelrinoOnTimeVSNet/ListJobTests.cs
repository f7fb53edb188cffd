/*
 * Each test creates its own projects, items and filters, then opens a PaneHost for a user whose
 * AddInSettings a lambda changes before sign-in. It then reads back the item names, the settings
 * and the control states. Names keeps the list's own order, so tests that compare an order of
 * several names set SortString to "[Name]". The later tests check the rules those jobs rest on:
 * filter validity, literal search text, view rights and a project that was removed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TD.SandBar;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeWinControls;
using Telrino.WinControls;
using Xunit;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The item list's jobs past the licence check, through the real control, then the rules they rest on.
	/// </summary>
	public class ListJobTests
	{
		private static readonly DataAccess Db = new DataAccess(PaneHost.TestConString);

		/// <summary>A pane with the user signed in, the settings changed and saved first.</summary>
		private static PaneHost Open(User user, Action<AddInSettings> set)
		{
			PaneHost host = new PaneHost("Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2");
			host.Open();
			set(user.Settings.AddInSettings);
			host.SignIn(user);
			return host;
		}

		private static string[] Names(PaneHost host)
		{
			return host.Field<ColumnOrderListView>("itemsListView").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
		}

		private static int AddFilter(string name, FilterTypes type, bool isPrivate, int userId, string expression)
		{
			// A private filter carries its owner's id; the shared filter below passes 0.
			return Convert.ToInt32(Db.ExecuteScalar("INSERT INTO filters (name, filtertype, private, userid, filterstring) VALUES (@n, @t, @p, @u, @s) RETURNING filterid",
				DataAccess.Param("n", name), DataAccess.Param("t", (int)type), DataAccess.Param("p", isPrivate), DataAccess.Param("u", userId), DataAccess.Param("s", expression)));
		}

		private static void Defect(int project, string name, string notes = "")
		{
			new Defects(PaneHost.TestConString).AddDefect(new Defect { ProjectId = project, Name = name, Notes = notes });
		}

		private static void Feature(int project, string name)
		{
			new Features(PaneHost.TestConString).AddFeature(new Feature { ProjectId = project, Name = name });
		}

		[Fact]
		public void ProjectItems_ShowTheProjectAndItsSubprojectsAsFarAsTheUserMayView()
		{
			// Sub and hidden sit under top, while other is a separate top-level project.
			int top = VsDb.AddProject(VsDb.Unique("top"), 0), sub = VsDb.AddProject("sub", top), hidden = VsDb.AddProject("hidden", top), other = VsDb.AddProject("other", 0);
			User user = VsDb.AddUser();
			// Defect view goes to top, sub and other but not to hidden; feature view goes to top
			// only.
			foreach (int p in new[] { top, sub, other })
			{
				VsDb.Grant(user, p, SecuredProjectFeatures.ViewDefects);
			}
			VsDb.Grant(user, top, SecuredProjectFeatures.ViewFeatures);
			Defect(top, "d top"); Defect(sub, "d sub"); Defect(hidden, "d hidden"); Defect(other, "d other");
			Feature(top, "f top"); Feature(sub, "f sub");

			using (PaneHost host = Open(user, s => { s.SelectedProjectId = top; s.SortString = "[Name]"; }))
			{
				// The list shows top's and sub's defects, but not hidden's (no right) or other's
				// (outside top), and only top's feature.
				Assert.Equal(new[] { "d sub", "d top", "f top" }, Names(host));
			}
		}

		[Fact]
		public void FilterMenus_ListOwnAndSharedFiltersAndChoosingOneFiltersTheList()
		{
			int top = VsDb.AddProject(VsDb.Unique("filters"), 0);
			User user = VsDb.AddUser(true);
			string mine = VsDb.Unique("mine"), theirs = VsDb.Unique("theirs"), shared = VsDb.Unique("shared");
			int mineId = AddFilter(mine, FilterTypes.Defect, true, user.UserId, "[Name] LIKE 'keep*'");
			// Adding 1000 to the id just makes another owner, so this private filter must not be
			// listed.
			AddFilter(theirs, FilterTypes.Defect, true, user.UserId + 1000, "[Name] = 'x'");
			AddFilter(shared, FilterTypes.Feature, false, 0, "[Name] = 'x'");
			Defect(top, "keep 1"); Defect(top, "drop 2");

			using (PaneHost host = Open(user, s => { s.SelectedProjectId = top; s.SortString = "[Name]"; }))
			{
				MenuButtonItem[] defects = host.Field<MenuButtonItem>("defectsFiltersMenuButtonItem").Items.Cast<MenuButtonItem>().ToArray();
				// The first two entries are fixed, with Tags 0 and -1, and 0 is checked by
				// default. The user's own filters follow from index 2, starting a new group. The
				// filters test later shows -1 hiding a type.
				Assert.Equal(new object[] { 0, -1 }, new[] { defects[0].Tag, defects[1].Tag });
				Assert.True(defects[0].Checked);
				Assert.Equal(mine, defects[2].Text);
				Assert.True(defects[2].BeginGroup);
				Assert.DoesNotContain(defects, m => m.Text == theirs || m.Text == shared);
				Assert.Contains(host.Field<MenuButtonItem>("featuresFiltersMenuButtonItem").Items.Cast<MenuButtonItem>(), m => m.Text == shared);

				defects[2].PerformActivate();
				host.Settle();

				// Choosing a filter stores its id in the settings and moves the check mark to it.
				Assert.Equal(mineId, host.Field<User>("_currentUser").Settings.AddInSettings.SelectedDefectsFilterId);
				Assert.True(defects[2].Checked);
				Assert.False(defects[0].Checked);
				// The LIKE pattern 'keep*' keeps only "keep 1".
				Assert.Equal(new[] { "keep 1" }, Names(host));
			}
		}

		[Fact]
		public void Search_FindsTheTextInTheChosenFieldOnly()
		{
			int top = VsDb.AddProject(VsDb.Unique("search"), 0);
			Defect(top, "needle in name"); Defect(top, "plain", "needle in notes");
			using (PaneHost host = Open(VsDb.AddUser(true), s => s.SelectedProjectId = top))
			{
				ComboBox field = host.Field<ComboBoxItem>("searchFieldComboBoxItem").ComboBox;
				Assert.Equal(7, field.Items.Count);
				// Index 4 of the seven search fields maps to "[Notes]", as the stored SearchField
				// shows.
				field.SelectedIndex = 4;
				host.Field<ComboBoxItem>("searchComboBoxItem").ComboBox.Text = "needle";
				host.Press("searchButtonItem");

				AddInSettings settings = host.Field<User>("_currentUser").Settings.AddInSettings;
				Assert.Equal("[Notes]", settings.SearchField);
				Assert.Equal("needle", settings.SearchString);
				// The text is only in the notes of "plain", so the defect with it in its name is
				// left out.
				Assert.Equal(new[] { "plain" }, Names(host));
			}
		}

		[Fact]
		public void ClearSearch_ShowsEveryItemAgain()
		{
			int top = VsDb.AddProject(VsDb.Unique("clear"), 0);
			Defect(top, "one"); Defect(top, "two");
			using (PaneHost host = Open(VsDb.AddUser(true), s => { s.SelectedProjectId = top; s.SearchString = "one"; s.SortString = "[Name]"; }))
			{
				Assert.Equal(new[] { "one" }, Names(host));
				host.Press("clearSearchButtonItem");
				// Clearing leaves an empty string, not null.
				Assert.Equal("", host.Field<User>("_currentUser").Settings.AddInSettings.SearchString);
				Assert.Equal(new[] { "one", "two" }, Names(host));
			}
		}

		[Fact]
		public void ColumnClick_SortsByTheColumnThenTheOtherWay()
		{
			int top = VsDb.AddProject(VsDb.Unique("sort"), 0);
			Defect(top, "b"); Defect(top, "c"); Defect(top, "a");
			using (PaneHost host = Open(VsDb.AddUser(true), s => s.SelectedProjectId = top))
			{
				ListView list = host.Field<ColumnOrderListView>("itemsListView");
				// Column 1 is the name column: the first click sorts it ascending, the second
				// descending.
				host.Call("itemsListView_ColumnClick", list, new ColumnClickEventArgs(1));
				host.Settle();
				Assert.Equal("[Name]", host.Field<User>("_currentUser").Settings.AddInSettings.SortString);
				Assert.Equal(new[] { "a", "b", "c" }, Names(host));
				host.Call("itemsListView_ColumnClick", list, new ColumnClickEventArgs(1));
				host.Settle();
				Assert.Equal(new[] { "c", "b", "a" }, Names(host));
			}
		}

		[Fact]
		public void ColumnsButton_ShowsTheChosenColumnsAndKeepsThem()
		{
			int top = VsDb.AddProject(VsDb.Unique("columns"), 0);
			Defect(top, "shown");
			using (PaneHost host = Open(VsDb.AddUser(true), s => s.SelectedProjectId = top))
			{
				host.Answers["EditGridSettingsForm"] = delegate(Form f)
				{
					CheckedListBox columns = Field<CheckedListBox>(f, "columnsListBox");
					columns.SetItemChecked(2, false);
					columns.SetItemChecked(8, true);
					Click(f, "okButton");
				};
				host.Press("columnsButtonItem");

				ListView list = host.Field<ColumnOrderListView>("itemsListView");
				Assert.Equal(0, list.Columns[2].Width);
				// An unticked column stays in the list with width 0, while a newly ticked one gets
				// width 80.
				Assert.Equal(80, list.Columns[8].Width);
				Assert.Equal(new[] { "shown" }, Names(host));
				AddInItemGridSettings saved = new AddInItemGridSettings();
				// The saved ItemGridSettings string is parsed again, to show the choice is kept in
				// the user's settings.
				saved.SetSettings(host.Field<User>("_currentUser").Settings.AddInSettings.ItemGridSettings);
				Assert.False(((ColumnSetting)saved.ColumnSettings[2]).IsVisible);
				Assert.True(((ColumnSetting)saved.ColumnSettings[8]).IsVisible);
			}
		}

		[Fact]
		public void ProjectsButton_ShowsThePanelInPlaceOfTheComboAndHidesItAgain()
		{
			using (PaneHost host = Open(VsDb.AddUser(true), s => s.SelectedProjectId = 0))
			{
				// The button toggles: the first press shows the panel in place of the combo, the
				// second hides it.
				host.Press("manageProjectsButtonItem");
				Assert.True(host.Field<User>("_currentUser").Settings.AddInSettings.ShowManageProjects);
				Assert.True(host.Field<GroupBox>("projectsGroupBox").Visible);
				Assert.False(host.Field<ComboBoxItem>("projectsComboBoxItem").Visible);
				host.Press("manageProjectsButtonItem");
				Assert.False(host.Field<GroupBox>("projectsGroupBox").Visible);
				Assert.True(host.Field<ComboBoxItem>("projectsComboBoxItem").Visible);
			}
		}

		[Fact]
		public void Splitter_WidthIsKeptAndGivenToThePanel()
		{
			using (PaneHost host = Open(VsDb.AddUser(true), s => { s.ShowManageProjects = true; s.ManageProjectsWidth = 240; }))
			{
				GroupBox panel = host.Field<GroupBox>("projectsGroupBox");
				Assert.Equal(240, panel.Width);
				panel.Width = 310;
				// The panel and the event both carry 310, so either source gives the stored width.
				host.Call("addinSplitter_SplitterMoved", host.Field<Splitter>("addinSplitter"), new SplitterEventArgs(0, 0, 310, 0));
				Assert.Equal(310, host.Field<User>("_currentUser").Settings.AddInSettings.ManageProjectsWidth);
			}
		}

		[Fact]
		public void Filters_AnExpressionTheSetCannotApplyCountsAsAllAndNoneHidesTheType()
		{
			int top = VsDb.AddProject(VsDb.Unique("rules"), 0);
			Defect(top, "a"); Defect(top, "b");
			new Tasks(PaneHost.TestConString).AddTask(new Task { ProjectId = top, Name = "t" });
			int unknown = AddFilter(VsDb.Unique("f"), FilterTypes.Defect, false, 0, "[NoSuchColumn] = 1");
			// The defect filter names an unknown column, and the task filter is -1.
			using (PaneHost host = Open(VsDb.AddUser(true), s => { s.SelectedProjectId = top; s.SortString = "[Name]"; s.SelectedDefectsFilterId = unknown; s.SelectedTasksFilterId = -1; }))
			{
				// Every call saves a new shared filter and asks the loaded filter whether it is
				// valid.
				Func<FilterTypes, string, bool> valid = (type, expression) => new Filters().GetByFilterId(AddFilter(VsDb.Unique("f"), type, false, 0, expression)).IsFilterValid();
				Assert.True(valid(FilterTypes.Defect, "[Name] = 'a' AND StatusTypeId = 0"));
				Assert.True(valid(FilterTypes.Task, "IsPublic = 1"));
				Assert.False(valid(FilterTypes.Defect, " "));
				Assert.False(valid(FilterTypes.Defect, "[Name] = = 'a'"));
				// Severity is expected to be invalid in a feature filter, just as a blank or
				// malformed expression is.
				Assert.False(valid(FilterTypes.Feature, "[Severity] = 'High'"));
				// Both defects show, since the unapplyable filter counts as all, while the task is
				// hidden by -1.
				Assert.Equal(new[] { "a", "b" }, Names(host));
			}
		}

		[Fact]
		public void Search_TakesQuotesAndWildcardsLiterally()
		{
			int top = VsDb.AddProject(VsDb.Unique("escape"), 0);
			Defect(top, "it's 50%"); Defect(top, "its 500"); Defect(top, "a[b]*c"); Defect(top, "abc");
			using (PaneHost host = Open(VsDb.AddUser(true), s => { s.SelectedProjectId = top; s.SortString = "[Name]"; }))
			{
				ComboBox text = host.Field<ComboBoxItem>("searchComboBoxItem").ComboBox;
				// Each pair is the search text and the only name it must find: %, a quote,
				// brackets and * all match literally, so "*" finds only the name holding an
				// asterisk.
				foreach (string[] search in new[] { new[] { "50%", "it's 50%" }, new[] { "'s", "it's 50%" }, new[] { "[b]*", "a[b]*c" }, new[] { "*", "a[b]*c" } })
				{
					text.Text = search[0];
					host.Press("searchButtonItem");
					Assert.Equal(new[] { search[1] }, Names(host));
				}
			}
		}

		[Fact]
		public void ViewRights_OnEveryProjectShowAllOfTheSelectedOnesAndNoneShowNothing()
		{
			int top = VsDb.AddProject(VsDb.Unique("rights"), 0), sub = VsDb.AddProject("sub", top);
			Defect(top, "d top"); Defect(sub, "d sub"); Feature(sub, "f sub");
			User every = VsDb.AddUser();
			// A grant on project 0 gives defect view on every project, but no feature view, so "f
			// sub" stays hidden.
			VsDb.Grant(every, 0, SecuredProjectFeatures.ViewDefects);
			using (PaneHost host = Open(every, s => { s.SelectedProjectId = top; s.SortString = "[Name]"; }))
			{
				Assert.Equal(new[] { "d sub", "d top" }, Names(host));
			}
			// A user with no rights at all sees nothing.
			using (PaneHost host = Open(VsDb.AddUser(), s => s.SelectedProjectId = 0))
			{
				Assert.Empty(Names(host));
			}
		}

		[Fact]
		public void ProjectFilter_ASelectedProjectThatIsGoneShowsNothing()
		{
			int gone = VsDb.AddProject(VsDb.Unique("gone"), 0);
			Defect(gone, "orphan");
			// The project row is deleted directly, so its defect remains without its project.
			Db.ExecuteNonQuery("DELETE FROM projects WHERE projectid = @p", DataAccess.Param("p", gone));
			using (PaneHost host = Open(VsDb.AddUser(true), s => s.SelectedProjectId = gone))
			{
				Assert.Empty(Names(host));
			}
		}
	}
}
