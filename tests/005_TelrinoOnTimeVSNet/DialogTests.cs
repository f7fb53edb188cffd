/*
 * Opens AddEditTaskForm and EditGridSettingsForm directly with ShowDialog inside a PaneHost. The
 * host's Answers table, keyed by form name, fills in and closes each dialog. Results are then read
 * from the database, or from the AddInItemGridSettings object given to the form.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeWinControls;
using Xunit;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The dialogs the tool window opens past the licence check, called directly: each stores
	/// its own data and returns OK.
	/// </summary>
	public class DialogTests
	{
		[Fact]
		public void AddEditTaskForm_StoresTheTaskForTheUserInTheChosenProject()
		{
			// Built with null and never opened here; only its Answers table and disposal are used.
			using (PaneHost host = new PaneHost(null))
			{
				// Set before the form is built because the form takes no connection string and
				// reads the AppDomain's AppSettings instead.
				AppDomain.CurrentDomain.SetData("AppSettings", new AppSettings { ConString = PaneHost.TestConString });
				int project = VsDb.AddProject(VsDb.Unique("dialog"), 0);
				User admin = VsDb.AddUser(true);
				string name = VsDb.Unique("dialog task");
				host.Answers["AddEditTaskForm"] = delegate(Form f)
				{
					Field<TextBox>(f, "nameTextBox").Text = name;
					Field<TextBox>(f, "notesTextBox").Text = "by the dialog";
					Click(f, "okButton");
				};

				AddEditTaskForm form = new AddEditTaskForm();
				form.CurrentUser = admin;
				form.DefaultProjectId = project;

				Assert.Equal(DialogResult.OK, form.ShowDialog());
				DataRow[] rows = new Tasks(PaneHost.TestConString).GetByProjectIdWithNames(project, true).Tables[0].Select();
				// The project is new, so the stored task is its only row.
				Assert.Single(rows);
				Assert.Equal(name, rows[0]["Name"]);
				Assert.Equal("by the dialog", rows[0]["Notes"]);
				Task task = new Tasks(PaneHost.TestConString).GetByTaskId((int)rows[0]["TaskId"]);
				Assert.Equal(admin.UserId, task.AssignedToId);
				// A new task's number is expected to be its id as text.
				Assert.Equal(task.TaskId.ToString(), task.TaskNumber);
			}
		}

		[Fact]
		public void EditGridSettingsForm_OkTakesTicksAndOrderCancelLeavesThem()
		{
			using (PaneHost host = new PaneHost(null))
			{
				AddInItemGridSettings grid = new AddInItemGridSettings();
				// An empty string gives the default columns, in which column 0 is visible.
				grid.SetSettings("");
				host.Answers["EditGridSettingsForm"] = delegate(Form f)
				{
					CheckedListBox list = Field<CheckedListBox>(f, "columnsListBox");
					list.SetItemChecked(0, false);
					list.SelectedIndex = 2;
					Click(f, "upButton");
					// Setting DialogResult closes the dialog as cancelled without OK, so the ticks
					// and the move must not reach the grid settings.
					f.DialogResult = DialogResult.Cancel;
				};
				EditGridSettingsForm form = new EditGridSettingsForm();
				form.Settings = grid;
				Assert.Equal(DialogResult.Cancel, form.ShowDialog());
				Assert.True(((ColumnSetting)grid.ColumnSettings[0]).IsVisible);

				host.Answers["EditGridSettingsForm"] = delegate(Form f)
				{
					CheckedListBox list = Field<CheckedListBox>(f, "columnsListBox");
					list.SetItemChecked(0, false);
					list.SelectedIndex = 2;
					Click(f, "upButton");
					Click(f, "okButton");
				};
				// A new form is needed since the first one has been closed.
				form = new EditGridSettingsForm();
				form.Settings = grid;
				Assert.Equal(DialogResult.OK, form.ShowDialog());
				Assert.False(((ColumnSetting)grid.ColumnSettings[0]).IsVisible);
				// Moving the item at index 2 up swaps it with index 1, giving column 2 display
				// order 1 and column 1 display order 2.
				Assert.Equal(1, ((ColumnSetting)grid.ColumnSettings[2]).DisplayOrder);
				Assert.Equal(2, ((ColumnSetting)grid.ColumnSettings[1]).DisplayOrder);
			}
		}
	}
}
