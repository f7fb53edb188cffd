/*
 * Drives a signed-in task pane by calling private handlers and fields of the hosted control, then
 * checks both what the control shows and what the test database holds. Each test opens a PaneHost
 * with a connection string the checks cannot use, adds its own project and tasks, and signs in a
 * fresh administrator through SignIn, whose settings decide whether the quick-add row and
 * completed tasks appear. Enter and Tick stand in for a key press and a mouse click, and Settle
 * waits for the control's queued work before any assert. Cell reads what the list shows, and
 * Stored reads what was saved.
 */
using System;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using TD.SandBar;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.WinControls;
using Xunit;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The tool window's task jobs past the licence check, driven through the control: quick-add,
	/// showing and hiding completed tasks, and ticking a task done in the list.
	/// </summary>
	public class TaskJobTests
	{
		/// <summary>
		/// This is only the pane's own connection string; the rows the tests add and assert on go
		/// through PaneHost.TestConString instead.
		/// </summary>
		private const string Unreachable = "Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2";

		/// <summary>
		/// Opens the pane and signs in (behind the check) a new administrator looking at the project.
		/// </summary>
		private static User SignIn(PaneHost host, int project, bool showQuickAdd, bool showCompleted, params string[] categories)
		{
			host.Open();
			User user = VsDb.AddUser(true);
			// The categories are created before SignIn so the category box is filled from them
			// when the pane signs in; the Docs/Tests test relies on the first one being shown.
			foreach (string name in categories)
			{
				new CategoryTypes(PaneHost.TestConString).AddCategoryType(new CategoryType { Name = name, OwnerId = user.UserId });
			}
			// These settings are changed on the in-memory user only. SignIn hands this object to
			// the pane, which reads them to pick the project, show the quick-add row and decide
			// whether completed tasks are listed.
			user.Settings.AddInSettings.SelectedProjectId = project;
			user.Settings.AddInSettings.ShowQuickAdd = showQuickAdd;
			user.Settings.AddInSettings.ShowCompletedTasks = showCompleted;
			host.SignIn(user);
			return user;
		}

		private static void Enter(PaneHost host, string box)
		{
			// Calls the box's private KeyDown handler by its name (box + "_KeyDown") with Enter,
			// as the form would on a keystroke; Settle then lets the add finish before the caller
			// reads the list or the database.
			host.Call(box + "_KeyDown", host.Field<Control>(box), new KeyEventArgs(Keys.Enter));
			host.Settle();
		}

		private static ListView List(PaneHost host)
		{
			return host.Field<ColumnOrderListView>("itemsListView");
		}

		/// <summary>Clicks the state image of the list's first row.</summary>
		private static void Tick(PaneHost host)
		{
			// The click point is 10 pixels in from the left, at the vertical middle of the first
			// row, where the list's MouseDown handler takes it as a click on the state image and
			// toggles the task.
			Rectangle bounds = List(host).Items[0].Bounds;
			host.Call("itemsListView_MouseDown", List(host), new MouseEventArgs(MouseButtons.Left, 1, 10, bounds.Top + bounds.Height / 2, 0));
			host.Settle();
		}

		private static string Cell(PaneHost host, string field)
		{
			// The list columns follow the order of _gridSettings.ColumnSettings, so the index of
			// the column whose DataFieldName matches is also the sub-item index in the first row;
			// an unknown field throws ArgumentException carrying the name.
			AddInItemGridSettings grid = host.Field<AddInItemGridSettings>("_gridSettings");
			for (int i = 0; i < grid.ColumnSettings.Count; i++)
			{
				if (((ColumnSetting)grid.ColumnSettings[i]).DataFieldName == field)
				{
					return List(host).Items[0].SubItems[i].Text;
				}
			}
			throw new ArgumentException(field);
		}

		private static string Text(PaneHost host, string key)
		{
			// The pane's own ResourceManager is used, so the expected strings follow whatever
			// culture the pane loaded.
			return host.Field<ResourceManager>("_rm").GetString(key);
		}

		private static DataRow[] Stored(int project)
		{
			// Passing true includes completed tasks, so the rows returned reflect what was stored
			// whatever the list hides.
			return new Tasks(PaneHost.TestConString).GetByProjectIdWithNames(project, true).Tables[0].Select();
		}

		[Fact]
		public void ToggleQuickAdd_ShowsAndHidesTheQuickAddRow()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				// With quick-add off, the row starts hidden. Each press flips its visibility, the
				// button's check mark and the user's ShowQuickAdd setting together.
				SignIn(host, 0, false, false);
				GroupBox row = host.Field<GroupBox>("quickAddGroupBox");
				Assert.False(row.Visible);

				host.Press("toggleQuickAddButtonItem");
				Assert.True(row.Visible);
				Assert.True(host.Field<ButtonItem>("toggleQuickAddButtonItem").Checked);
				Assert.True(host.Field<User>("_currentUser").Settings.AddInSettings.ShowQuickAdd);

				host.Press("toggleQuickAddButtonItem");
				Assert.False(row.Visible);
				Assert.False(host.Field<ButtonItem>("toggleQuickAddButtonItem").Checked);
			}
		}

		[Fact]
		public void QuickAdd_EnterStoresTheTaskWithANewCategoryAndItsDueDate()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				int project = VsDb.AddProject(VsDb.Unique("quick"), 0);
				User user = SignIn(host, project, true, false);
				host.Field<TextBox>("taskNameTextBox").Text = "write it";
				// Chores is typed, not picked, and the new user owns no category, so Enter has to
				// create the category and give its id to the task.
				host.Field<DataComboBox>("categoryComboBox").Text = "Chores";
				DateTimePicker due = host.Field<DateTimePicker>("dueDateDateTimePicker");
				// The picker's check box has to be ticked for the date to be stored; the next test
				// leaves it unticked and gets MinValidDate.
				due.Checked = true;
				due.Value = new DateTime(2030, 5, 17);

				Enter(host, "taskNameTextBox");

				DataRow[] rows = Stored(project);
				Assert.Single(rows);
				Task task = new Tasks(PaneHost.TestConString).GetByTaskId((int)rows[0]["TaskId"]);
				Assert.Equal("write it", task.Name);
				Assert.Equal(user.UserId, task.AssignedToId);
				Assert.Equal(new DateTime(2030, 5, 17), task.DueDate.Date);
				// A quick-added task takes its own id as its task number, is assigned to the
				// signed-in user and is not public.
				Assert.Equal(task.TaskId.ToString(), task.TaskNumber);
				Assert.False(task.IsPublic);
				DataRow category = new CategoryTypes(PaneHost.TestConString).GetByOwnerId(user.UserId).Tables[0].Rows[0];
				Assert.Equal("Chores", category["Name"]);
				Assert.Equal(category["CategoryTypeId"], task.CategoryTypeId);
				Assert.Equal("Chores", rows[0]["Category"]);
				Assert.Equal("write it", List(host).Items[0].SubItems[1].Text);
				// After the add, the name box is reset to the localized "enterTask" prompt and the
				// due date is unticked, ready for the next entry.
				Assert.Equal(Text(host, "enterTask"), host.Field<TextBox>("taskNameTextBox").Text);
				Assert.False(due.Checked);
			}
		}

		[Fact]
		public void QuickAdd_TypedNameOfACategoryTakesItWithoutAddingOneAndNoDateLeavesNoDueDate()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				int project = VsDb.AddProject(VsDb.Unique("quick"), 0);
				User user = SignIn(host, project, true, false, "Docs", "Tests");
				DataComboBox combo = host.Field<DataComboBox>("categoryComboBox");
				Assert.Equal("Docs", combo.Text);
				host.Field<TextBox>("taskNameTextBox").Text = "test it";
				// Clearing the selection first leaves only the typed text to name the category.
				// Because it matches the existing Tests, no third category is made and the count
				// stays at 2.
				combo.SelectedIndex = -1;
				combo.Text = "Tests";

				// Enter in the category box adds the task just as Enter in the name box does.
				Enter(host, "categoryComboBox");

				Task task = new Tasks(PaneHost.TestConString).GetByTaskId((int)Stored(project)[0]["TaskId"]);
				DataTable categories = new CategoryTypes(PaneHost.TestConString).GetByOwnerId(user.UserId).Tables[0];
				Assert.Equal(2, categories.Rows.Count);
				Assert.Equal(categories.Select("Name = 'Tests'")[0]["CategoryTypeId"], task.CategoryTypeId);
				// With the date unticked, the stored due date is MinValidDate, not today.
				Assert.Equal(OnTimeConstants.MinValidDate, task.DueDate);
			}
		}

		[Fact]
		public void ToggleCompleted_ShowsThenHidesTheDoneTasks()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				int project = VsDb.AddProject(VsDb.Unique("done"), 0);
				Tasks tasks = new Tasks(PaneHost.TestConString);
				tasks.AddTask(new Task { Name = "open", ProjectId = project });
				tasks.AddTask(new Task { Name = "done", ProjectId = project, IsCompleted = true, CompletionDate = DateTime.Now });
				SignIn(host, project, false, false);
				Assert.Equal(1, List(host).Items.Count);

				host.Press("toggleCompletedTuttonItem");
				Assert.Equal(2, List(host).Items.Count);
				Assert.True(host.Field<ButtonItem>("toggleCompletedTuttonItem").Checked);
				// The row count of _tasks shows the pane fetched the done task too, not only the
				// list rows; pressing again leaves just "open" listed.
				Assert.Equal(2, host.Field<DataSet>("_tasks").Tables[0].Rows.Count);

				host.Press("toggleCompletedTuttonItem");
				Assert.Equal(1, List(host).Items.Count);
				Assert.Equal("open", List(host).Items[0].SubItems[1].Text);
				Assert.False(host.Field<ButtonItem>("toggleCompletedTuttonItem").Checked);
			}
		}

		[Fact]
		public void TickTask_StoresItDoneAndShowsItDone()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				int project = VsDb.AddProject(VsDb.Unique("tick"), 0);
				Task task = new Task { Name = "tick me", ProjectId = project };
				new Tasks(PaneHost.TestConString).AddTask(task);
				SignIn(host, project, false, true);
				// In these asserts, state image 0 goes with an open task and 1 with a done one.
				// ShowCompletedTasks is on, so the row stays listed after the tick.
				Assert.Equal(0, List(host).Items[0].StateImageIndex);

				Tick(host);

				Task stored = new Tasks(PaneHost.TestConString).GetByTaskId(task.TaskId);
				Assert.True(stored.IsCompleted);
				// Only the date part is compared, since the stored completion time is taken at the
				// tick.
				Assert.Equal(DateTime.Today, stored.CompletionDate.Date);
				Assert.Equal(1, List(host).Items[0].StateImageIndex);
				// The row's IsCompleted and CompletionDate cells are updated in place, to the
				// localized "yes" and today's short date.
				Assert.Equal(Text(host, "yes"), Cell(host, "IsCompleted"));
				Assert.Equal(DateTime.Today.ToShortDateString(), Cell(host, "CompletionDate"));
			}
		}

		[Fact]
		public void TickTask_AgainReopensItAndClearsTheCompletionDate()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				int project = VsDb.AddProject(VsDb.Unique("tick"), 0);
				Task task = new Task { Name = "reopen me", ProjectId = project, IsCompleted = true, CompletionDate = DateTime.Now };
				new Tasks(PaneHost.TestConString).AddTask(task);
				SignIn(host, project, false, true);
				Assert.Equal(1, List(host).Items[0].StateImageIndex);

				Tick(host);

				Task stored = new Tasks(PaneHost.TestConString).GetByTaskId(task.TaskId);
				Assert.False(stored.IsCompleted);
				// Reopening resets the stored completion date to MinValidDate, which the list
				// shows as an empty cell.
				Assert.Equal(OnTimeConstants.MinValidDate, stored.CompletionDate);
				Assert.Equal(0, List(host).Items[0].StateImageIndex);
				Assert.Equal(Text(host, "no"), Cell(host, "IsCompleted"));
				Assert.Equal("", Cell(host, "CompletionDate"));
			}
		}

		[Fact]
		public void TickTask_WithDoneTasksHiddenLeavesTheListAtTheNextFill()
		{
			using (PaneHost host = new PaneHost(Unreachable))
			{
				int project = VsDb.AddProject(VsDb.Unique("tick"), 0);
				new Tasks(PaneHost.TestConString).AddTask(new Task { Name = "gone soon", ProjectId = project });
				// With completed tasks hidden, the ticked row stays on screen until the next
				// FillItems, which leaves the list empty.
				SignIn(host, project, false, false);

				Tick(host);
				Assert.Equal(1, List(host).Items.Count);
				// FillItems is private and is run by name; Settle waits for the fill it starts.
				host.Call("FillItems");
				host.Settle();

				Assert.Equal(0, List(host).Items.Count);
			}
		}
	}
}
