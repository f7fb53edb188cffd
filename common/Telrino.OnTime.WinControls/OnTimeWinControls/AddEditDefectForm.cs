/*
 * Supplies ItemEditForm's load and store steps for a defect. LoadItem fetches the defect by id, or
 * creates one when the id is 0, and SaveItem copies the form's fields back and then adds or
 * updates it.
 */
using System;

using Telrino.OnTime.DataLayer;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// Adds a defect (reported by the current user) or edits one; a defect edited for a workflow
	/// step is stored on that step.
	/// </summary>
	public class AddEditDefectForm : ItemEditForm {

		private int _defectId = 0;
		private int _workflowStepId = 0;
		private Defect _defect = null;

		public AddEditDefectForm() {
			this.Text = DialogResources.Manager.GetString( "defect_AddTitle" );
		}

		/// <summary>
		/// Workflow step 0 means the defect's stored step is not changed on save.
		/// </summary>
		public AddEditDefectForm( int defectId ) : this( defectId, 0 ) {
		}

		public AddEditDefectForm( int defectId, int workflowStepId ) {
			_defectId = defectId;
			_workflowStepId = workflowStepId;
			this.Text = String.Format( DialogResources.Manager.GetString( "defect_EditTitle" ), defectId );
		}

		protected override bool LoadItem() {
			Defects defects = new Defects();
			if( _defectId == 0 ) {
				_defect = new Defect();
				// A new defect keeps whatever project the base form preselected from
				// DefaultProjectId; without a signed-in user its reporter id is 0.
				_defect.ReportedById = CurrentUser != null ? CurrentUser.UserId : 0;
				return true;
			}
			_defect = defects.GetByDefectId( _defectId );
			if( _defect == null ) {
				return false;
			}
			nameTextBox.Text = _defect.Name;
			SelectedProjectId = _defect.ProjectId;
			descriptionTextBox.Text = _defect.Description;
			notesTextBox.Text = _defect.Notes;
			return true;
		}

		protected override void SaveItem() {
			_defect.Name = nameTextBox.Text.Trim();
			_defect.ProjectId = SelectedProjectId;
			_defect.Description = descriptionTextBox.Text;
			_defect.Notes = notesTextBox.Text;
			if( _workflowStepId > 0 ) {
				_defect.WorkflowStepId = _workflowStepId;
			}
			Defects defects = new Defects();
			if( _defectId == 0 ) {
				defects.AddDefect( _defect );
				// Keeping the new id means a further SaveItem on this form updates the defect
				// instead of adding it again.
				_defectId = _defect.DefectId;
			}
			else {
				defects.UpdateDefect( _defect, AuditSources.VSNetUpdate, true );
			}
		}
	}
}
