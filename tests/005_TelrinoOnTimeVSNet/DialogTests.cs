using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeWinControls;
using Xunit;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The dialogs the tool window opens past the licence check, called directly: each stores
	/// its own data and returns OK.
	/// </summary>
	public class DialogTests
	{
		private static T Get<T>(Form f, string name)
		{
			Type t = f.GetType();
			FieldInfo field = null;
			while (field == null && t != null)
			{
				field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
				t = t.BaseType;
			}
			return (T)field.GetValue(f);
		}

		[Fact]
		public void AddEditTaskForm_StoresTheTaskForTheUserInTheChosenProject()
		{
			using (PaneHost host = new PaneHost(null))
			{
				AppDomain.CurrentDomain.SetData("AppSettings", new AppSettings { ConString = PaneHost.TestConString });
				int project = VsDb.AddProject(VsDb.Unique("dialog"), 0);
				User admin = VsDb.AddUser(true);
				string name = VsDb.Unique("dialog task");
				host.Answers["AddEditTaskForm"] = delegate(Form f)
				{
					Get<TextBox>(f, "nameTextBox").Text = name;
					Get<TextBox>(f, "notesTextBox").Text = "by the dialog";
					Get<Button>(f, "okButton").PerformClick();
					return f.DialogResult;
				};

				AddEditTaskForm form = new AddEditTaskForm();
				form.CurrentUser = admin;
				form.DefaultProjectId = project;

				Assert.Equal(DialogResult.OK, form.ShowDialog());
				DataRow[] rows = new Tasks(PaneHost.TestConString).GetByProjectIdWithNames(project, true).Tables[0].Select();
				Assert.Single(rows);
				Assert.Equal(name, rows[0]["Name"]);
				Assert.Equal("by the dialog", rows[0]["Notes"]);
				Task task = new Tasks(PaneHost.TestConString).GetByTaskId((int)rows[0]["TaskId"]);
				Assert.Equal(admin.UserId, task.AssignedToId);
				Assert.Equal(task.TaskId.ToString(), task.TaskNumber);
			}
		}

		[Fact]
		public void EditGridSettingsForm_OkTakesTicksAndOrderCancelLeavesThem()
		{
			using (PaneHost host = new PaneHost(null))
			{
				AddInItemGridSettings grid = new AddInItemGridSettings();
				grid.SetSettings("");
				host.Answers["EditGridSettingsForm"] = delegate(Form f)
				{
					CheckedListBox list = Get<CheckedListBox>(f, "columnsListBox");
					list.SetItemChecked(0, false);
					list.SelectedIndex = 2;
					Get<Button>(f, "upButton").PerformClick();
					return DialogResult.Cancel;
				};
				EditGridSettingsForm form = new EditGridSettingsForm();
				form.Settings = grid;
				Assert.Equal(DialogResult.Cancel, form.ShowDialog());
				Assert.True(((ColumnSetting)grid.ColumnSettings[0]).IsVisible);

				host.Answers["EditGridSettingsForm"] = delegate(Form f)
				{
					CheckedListBox list = Get<CheckedListBox>(f, "columnsListBox");
					list.SetItemChecked(0, false);
					list.SelectedIndex = 2;
					Get<Button>(f, "upButton").PerformClick();
					Get<Button>(f, "okButton").PerformClick();
					return f.DialogResult;
				};
				form = new EditGridSettingsForm();
				form.Settings = grid;
				Assert.Equal(DialogResult.OK, form.ShowDialog());
				Assert.False(((ColumnSetting)grid.ColumnSettings[0]).IsVisible);
				Assert.Equal(1, ((ColumnSetting)grid.ColumnSettings[2]).DisplayOrder);
				Assert.Equal(2, ((ColumnSetting)grid.ColumnSettings[1]).DisplayOrder);
			}
		}
	}
}
