/*
 * Runs the tool window's item jobs through a PaneHost. Start opens the host and signs in a user
 * with the test's own project selected; the project holds one defect, one feature and one task.
 * Helpers select rows by the text of subitem 1, read toolbar button states, run workflow steps
 * from the menu by step id, and answer dialogs through host.Answers keyed by form name.
 * AnswerBoxes collects the "caption: text" of each message box, and Box builds the expected text
 * from the control's own resources. Workflow steps inserted by AddStep are deleted again in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using TD.SandBar;
using Telrino.OnTime.DataLayer;
using Telrino.OnTimeWinControls;
using Telrino.Tests.Common;
using Telrino.WinControls;
using Xunit;
using static Telrino.OnTime.DataLayer.DataAccess;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// The tool window's item jobs past the licence check, through the control in the host.
	/// </summary>
	public class ItemJobTests
	{
		private static readonly string Con = PaneHost.TestConString;
		private static readonly DataAccess Db = new DataAccess(Con);

		/// <summary>
		/// Filled in by the constructor; xUnit builds a new instance per test, so every test gets a
		/// new project and items.
		/// </summary>
		private readonly int _project, _defect, _feature, _task;

		/// <summary>A project of its own with a defect "d", a feature "f" and a task "t".</summary>
		public ItemJobTests()
		{
			_project = VsDb.AddProject(VsDb.Unique("items"), 0);
			Defect d = new Defect { Name = "d", ProjectId = _project };
			Feature f = new Feature { Name = "f", ProjectId = _project };
			Task t = new Task { Name = "t", ProjectId = _project };
			// The ids are read only after these Add calls, which set them on the objects.
			new Defects(Con).AddDefect(d);
			new Features(Con).AddFeature(f);
			new Tasks(Con).AddTask(t);
			(_defect, _feature, _task) = (d.DefectId, f.FeatureId, t.TaskId);
		}

		/// <summary>An administrator, or a user with the rights given on the project.</summary>
		private User NewUser(bool isAdmin, params SecuredProjectFeatures[] rights)
		{
			User user = VsDb.AddUser(isAdmin);
			foreach (SecuredProjectFeatures right in rights)
			{
				// Rights are granted on _project only.
				VsDb.Grant(user, _project, right);
			}
			return user;
		}

		/// <summary>The host with the user signed in, looking at the project.</summary>
		private PaneHost Start(User user)
		{
			PaneHost host = new PaneHost("Host=127.0.0.1;Port=1;Database=none;Username=none;Password=none;Timeout=2");
			host.Open();
			// Set before SignIn so that sign-in loads this project into the list.
			user.Settings.AddInSettings.SelectedProjectId = _project;
			host.SignIn(user);
			return host;
		}

		private static IEnumerable<ListViewItem> Rows(PaneHost host) => host.Field<ColumnOrderListView>("itemsListView").Items.Cast<ListViewItem>();

		/// <summary>
		/// The names are sorted, so comparisons with them ignore the order of the list.
		/// </summary>
		private static string[] Names(PaneHost host) => Rows(host).Select(i => i.SubItems[1].Text).OrderBy(n => n).ToArray();

		private static void Select(PaneHost host, string name)
		{
			foreach (ListViewItem item in Rows(host))
			{
				// Every row is set, so any earlier selection is cleared and only rows with this
				// name stay selected.
				item.Selected = item.SubItems[1].Text == name;
			}
			PaneHost.Pump(100);
		}

		private static void DoubleClick(PaneHost host, string name)
		{
			Select(host, name);
			// The double-click handler is called directly with the list as sender, and Settle
			// follows so its work finishes before the test reads results.
			host.Call("itemsListView_DoubleClick", host.Field<ColumnOrderListView>("itemsListView"), EventArgs.Empty);
			host.Settle();
		}

		private static bool Enabled(PaneHost host, string button) => host.Field<ToolbarItemBase>(button).Enabled;

		/// <summary>
		/// The order is edit, delete, workflow, which is how the expected arrays read.
		/// </summary>
		private static bool[] EditDeleteWorkflow(PaneHost host) => new[] { "editButtonItem", "deleteButtonItem", "workflowDropDownMenuItem" }.Select(b => Enabled(host, b)).ToArray();

		private static MenuButtonItem[] WorkflowMenu(PaneHost host) => host.Field<DropDownMenuItem>("workflowDropDownMenuItem").Items.Cast<MenuButtonItem>().ToArray();

		private static string[] MenuTexts(PaneHost host) => WorkflowMenu(host).Select(i => i.Text).ToArray();

		private static void AnswerName(PaneHost host, string form, string name)
		{
			host.Answers[form] = delegate(Form f)
			{
				Field<TextBox>(f, "nameTextBox").Text = name;
				Click(f, "okButton");
			};
		}

		/// <summary>Message boxes get the answer given; "caption: text" of each is kept.</summary>
		private static List<string> AnswerBoxes(PaneHost host, DialogResult answer)
		{
			List<string> seen = new List<string>();
			host.Answers["MessageBoxForm"] = delegate(Form f)
			{
				seen.Add(f.Text + ": " + Field<string>(f, "msgbox_text"));
				// Setting DialogResult closes the box with that answer.
				f.DialogResult = answer;
			};
			// The list fills as boxes appear. A later AnswerBoxes call replaces the handler, so an
			// earlier list stops growing.
			return seen;
		}

		private static string Box(PaneHost host, string caption, string message, params object[] args)
		{
			ResourceManager rm = host.Field<ResourceManager>("_rm");
			// Only the message is formatted; for example confirmDeleteMessage takes the task id.
			return rm.GetString(caption) + ": " + String.Format(rm.GetString(message), args);
		}

		/// <summary>A step setting status 3 and 100 %, with the forced edit, completion date and reassignment given.</summary>
		private static int AddStep(WorkflowStepTypes type, ForceEditTypes edit, CompletionDateTypes date, int reassignTo)
		{
			// The flags are derived from the arguments: forceedit is true only when the edit
			// type's int is positive, setcompletiondate only when the date type's int is positive,
			// and reassignitem whenever reassignTo is not 0. The notes test passes -1 and expects
			// the defect assigned to the signed-in user.
			return Convert.ToInt32(Db.ExecuteScalar("INSERT INTO workflowsteps (name, workflowsteptype, displayorder, forceedit, edittype, setstatus, statustypeid, " +
				"setpercentcomplete, percentcomplete, setcompletiondate, completiondate, reassignitem, reassignuserid) VALUES (@n, @t, 99, @e > 0, @e, true, 3, true, 100, " +
				"@c > 0, @c, @r <> 0, @r) RETURNING workflowstepid", Param("n", VsDb.Unique("step")), Param("t", (int)type), Param("e", (int)edit), Param("c", (int)date), Param("r", reassignTo)));
		}

		/// <summary>
		/// One statement removes all the given steps by matching the array parameter.
		/// </summary>
		private static void DropSteps(params int[] ids) => Db.ExecuteNonQuery("DELETE FROM workflowsteps WHERE workflowstepid = ANY(@ids)", Param("ids", ids));

		/// <summary>Selects the item and runs the step from its workflow menu.</summary>
		private static void RunStep(PaneHost host, string item, int stepId)
		{
			Select(host, item);
			// Single throws unless exactly one menu entry carries the step id as its Tag.
			WorkflowMenu(host).Single(i => (int)i.Tag == stepId).PerformActivate();
			host.Settle();
		}

		[Fact]
		public void SelectItem_ButtonsFollowTheRightsOnTheProjectAndTheWorkflowMenuTheItemType()
		{
			User user = NewUser(false, SecuredProjectFeatures.ViewDefects, SecuredProjectFeatures.ViewFeatures,
				SecuredProjectFeatures.EditDefects, SecuredProjectFeatures.RunWorkflow, SecuredProjectFeatures.DeleteFeatures);
			// A global ManageUsers permission, separate from the project rights, is what the users
			// button follows.
			Db.ExecuteNonQuery("INSERT INTO userpermissions (userid, feature) VALUES (@u, @f)", Param("u", user.UserId), Param("f", (int)SecuredFeatures.ManageUsers));
			using (PaneHost host = Start(user))
			{
				Assert.Equal(new[] { "d", "f", "t" }, Names(host));
				// With nothing selected, edit, delete and workflow are all off.
				Assert.Equal(new[] { false, false, false }, EditDeleteWorkflow(host));
				Assert.False(Enabled(host, "addDefectButtonItem"));
				Assert.True(Enabled(host, "usersButtonItem"));

				Select(host, "d");
				// A defect gets edit from EditDefects and workflow from RunWorkflow, but no delete
				// right.
				Assert.Equal(new[] { true, false, true }, EditDeleteWorkflow(host));
				// The menu lists the defect steps in the order the table returns them.
				Assert.Equal(new WorkflowSteps().GetByWorkflowStepType(WorkflowStepTypes.Defect).Tables[0].Select().Select(r => (string)r["Name"]), MenuTexts(host));

				Select(host, "f");
				// A feature gets only delete from DeleteFeatures, while its menu still holds the
				// feature steps.
				Assert.Equal(new[] { false, true, false }, EditDeleteWorkflow(host));
				Assert.Contains("Proposed", MenuTexts(host));

				Select(host, "t");
				// A task shows edit and delete with none of the task rights granted, and it has no
				// workflow steps.
				Assert.Equal(new[] { true, true, false }, EditDeleteWorkflow(host));
				Assert.Empty(WorkflowMenu(host));
			}
		}

		[Fact]
		public void WorkflowStep_ForcedEditsStatusCompletionDateAndReassignment()
		{
			User other = VsDb.AddUser();
			Features features = new Features(Con);
			// The feature gets a completion date first, so that the clearing step has something to
			// clear.
			Db.ExecuteNonQuery("UPDATE features SET completiondate = @d WHERE featureid = @f", Param("d", new DateTime(2020, 1, 2)), Param("f", _feature));
			int notes = AddStep(WorkflowStepTypes.Defect, ForceEditTypes.Notes, CompletionDateTypes.SetDate, -1);
			int modal = AddStep(WorkflowStepTypes.Feature, ForceEditTypes.Modal, CompletionDateTypes.NoChange, 0);
			int reopen = AddStep(WorkflowStepTypes.Feature, ForceEditTypes.None, CompletionDateTypes.ClearDate, other.UserId);
			try
			{
				User me = NewUser(true);
				using (PaneHost host = Start(me))
				{
					string header = null;
					// The heading is captured so it can be compared with the editDefectNotes
					// resource formatted with the defect's id.
					host.Answers["SingleInputHTMLForm"] = delegate(Form f)
					{
						header = ((SingleInputHTMLForm)f).HeaderLabel;
						Field<TextBox>(f, "htmlTextBox").Text = "<b>why</b>";
						Click(f, "okButton");
					};
					RunStep(host, "d", notes);
					Defect def = new Defects(Con).GetByDefectId(_defect);
					Assert.Equal(String.Format(host.Field<ResourceManager>("_rm").GetString("editDefectNotes"), _defect), header);
					Assert.Equal("<b>why</b>", def.Notes);
					Assert.Equal(new[] { notes, 3, 100, me.UserId }, new[] { def.WorkflowStepId, def.StatusTypeId, def.PercentComplete, def.AssignedToId });
					// SetDate stamps the fix date with the current time, so it must fall within
					// the last five minutes.
					Assert.True((DateTime.Now - def.DateFixed).TotalMinutes < 5);
					// the row is selected again, showing its new status, and the menu checks its step
					Assert.Contains("Fixed", Rows(host).Single(i => i.Selected).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
					Assert.Equal(notes, (int)WorkflowMenu(host).Single(i => i.Checked).Tag);

					AnswerName(host, "AddEditFeatureForm", "f by step");
					// The modal step opens the feature's edit form, whose answer renames the
					// feature.
					RunStep(host, "f", modal);
					Assert.Equal(modal, features.GetByFeatureId(_feature).WorkflowStepId);
					Assert.Equal(new[] { "d", "f by step", "t" }, Names(host));

					RunStep(host, "f by step", reopen);
					Feature ftr = features.GetByFeatureId(_feature);
					Assert.Equal(new[] { reopen, 3, other.UserId }, new[] { ftr.WorkflowStepId, ftr.StatusTypeId, ftr.AssignedToId });
					// A cleared completion date is stored as MinValidDate.
					Assert.Equal(OnTimeConstants.MinValidDate, ftr.CompletionDate);
				}
			}
			finally
			{
				DropSteps(notes, modal, reopen);
			}
		}

		[Fact]
		public void WorkflowStep_CancelledEditAbandonsTheStepAndARemovedRecordShowsRecordChanged()
		{
			int describe = AddStep(WorkflowStepTypes.Defect, ForceEditTypes.Description, CompletionDateTypes.NoChange, 0);
			try
			{
				using (PaneHost host = Start(NewUser(true)))
				{
					List<string> boxes = AnswerBoxes(host, DialogResult.OK);
					host.Answers["SingleInputHTMLForm"] = ModalDriver.Answer(DialogResult.Cancel);
					RunStep(host, "d", describe);
					// Cancelling the forced input abandons the step, and the defect keeps workflow
					// step 0.
					Assert.Equal(0, new Defects(Con).GetByDefectId(_defect).WorkflowStepId);

					// someone else deletes the defect while the description is typed
					host.Answers["SingleInputHTMLForm"] = delegate(Form f)
					{
						// The defect is deleted before OK, so the save finds its record gone.
						new Defects(Con).Delete(_defect);
						Click(f, "okButton");
					};
					RunStep(host, "d", describe);
					// Only the second run shows a box; the cancelled run showed none.
					Assert.Equal(new[] { Box(host, "recordChanged", "recordChangedMessage") }, boxes.ToArray());
					// The list still shows the deleted defect "d".
					Assert.Equal(new[] { "d", "f", "t" }, Names(host));
				}
			}
			finally
			{
				DropSteps(describe);
			}
		}

		[Fact]
		public void AddItems_TheDialogsStoreADefectAFeatureAndATaskInTheProjectAndTheListShowsThem()
		{
			using (PaneHost host = Start(NewUser(true)))
			{
				AnswerName(host, "AddEditDefectForm", "new d");
				AnswerName(host, "AddEditFeatureForm", "new f");
				AnswerName(host, "AddEditTaskForm", "new t");
				host.Press("addDefectButtonItem");
				host.Press("addFeatureButtonItem");
				host.Press("addTaskButtonItem");

				Assert.Equal(new[] { "d", "f", "new d", "new f", "new t", "t" }, Names(host));
				Assert.Equal("Vera Sand", new Defects(Con).GetByProjectIdWithNames(_project).Tables[0].Select("[Name] = 'new d'").Single()["ReportedByName"]);
			}
		}

		[Fact]
		public void EditItem_DoubleClickOrTheEditButtonOpensTheItemAndTheListShowsTheChange()
		{
			using (PaneHost host = Start(NewUser(true)))
			{
				AnswerName(host, "AddEditDefectForm", "d edited");
				DoubleClick(host, "d");
				AnswerName(host, "AddEditFeatureForm", "f edited");
				Select(host, "f");
				host.Press("editButtonItem");
				AnswerName(host, "AddEditTaskForm", "t edited");
				Select(host, "t");
				host.Press("editButtonItem");

				Assert.Equal(new[] { "d edited", "f edited", "t edited" }, Names(host));
			}
		}

		[Fact]
		public void DeleteItem_AsksFirstAndRemovesTheItem()
		{
			using (PaneHost host = Start(NewUser(true)))
			{
				// Answering No shows the confirmation, and the task must still be there
				// afterwards.
				List<string> boxes = AnswerBoxes(host, DialogResult.No);
				Select(host, "t");
				host.Press("deleteButtonItem");
				Assert.Equal(new[] { Box(host, "confirmDelete", "confirmDeleteMessage", _task) }, boxes.ToArray());
				Assert.NotNull(new Tasks(Con).GetByTaskId(_task));

				AnswerBoxes(host, DialogResult.Yes);
				foreach (string name in new[] { "d", "f", "t" })
				{
					Select(host, name);
					host.Press("deleteButtonItem");
				}
				Assert.Empty(Names(host));
				// With the list empty, the delete button is off.
				Assert.False(Enabled(host, "deleteButtonItem"));
				Assert.Null(new Features(Con).GetByFeatureId(_feature));
			}
		}

		[Fact]
		public void EditAndDelete_WithoutTheRightOnTheProjectAreRefused()
		{
			using (PaneHost host = Start(NewUser(false, SecuredProjectFeatures.ViewDefects, SecuredProjectFeatures.ViewFeatures)))
			{
				List<string> boxes = AnswerBoxes(host, DialogResult.OK);
				DoubleClick(host, "d");
				DoubleClick(host, "f");
				// the button is off; the action itself refuses as well
				Assert.False(Enabled(host, "deleteButtonItem"));
				host.Press("deleteButtonItem");
				Select(host, "d");
				host.Press("deleteButtonItem");

				string denied = Box(host, "permissionDenied", "permissionDeniedMessage");
				// Four refusals: two edits by double-click, the disabled delete pressed while "f"
				// is still selected, and the delete of "d".
				Assert.Equal(new[] { denied, denied, denied, denied }, boxes.ToArray());
				Assert.Equal(new[] { "d", "f", "t" }, Names(host));
			}
		}
	}
}
