/*
 * Supplies ItemEditForm's load and store steps for a task, which carries a name, a project and
 * notes only. A new task is assigned to the signed-in user, or to id 0 when there is none.
 */
using System;

using Telrino.OnTime.DataLayer;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// Adds a task for the current user or edits one. Tasks have no description, so that field
	/// is hidden.
	/// </summary>
	public class AddEditTaskForm : ItemEditForm {

		private int _taskId = 0;
		private Task _task = null;

		public AddEditTaskForm() {
			this.Text = DialogResources.Manager.GetString( "task_AddTitle" );
			descriptionLabel.Visible = false;
			descriptionTextBox.Visible = false;
		}

		/// <summary>
		/// Chains to the parameterless constructor so the description field is hidden here too,
		/// then replaces its title.
		/// </summary>
		public AddEditTaskForm( int taskId ) : this() {
			_taskId = taskId;
			this.Text = String.Format( DialogResources.Manager.GetString( "task_EditTitle" ), taskId );
		}

		protected override bool LoadItem() {
			if( _taskId == 0 ) {
				_task = new Task();
				_task.AssignedToId = CurrentUser != null ? CurrentUser.UserId : 0;
				return true;
			}
			_task = new Tasks().GetByTaskId( _taskId );
			if( _task == null ) {
				return false;
			}
			nameTextBox.Text = _task.Name;
			SelectedProjectId = _task.ProjectId;
			notesTextBox.Text = _task.Notes;
			return true;
		}

		protected override void SaveItem() {
			_task.Name = nameTextBox.Text.Trim();
			_task.ProjectId = SelectedProjectId;
			_task.Notes = notesTextBox.Text;
			Tasks tasks = new Tasks();
			if( _taskId == 0 ) {
				tasks.AddTask( _task );
				_taskId = _task.TaskId;
				// The task number is the id as text, which is known only after AddTask, so the
				// task is written a second time.
				_task.TaskNumber = _task.TaskId.ToString();
				tasks.UpdateTask( _task, false );
			}
			else {
				tasks.UpdateTask( _task, true, true, CurrentUser, false );
			}
		}
	}
}
