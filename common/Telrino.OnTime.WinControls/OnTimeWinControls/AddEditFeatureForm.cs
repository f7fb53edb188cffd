/*
 * Supplies ItemEditForm's load and store steps for a feature. Id 0 means a new feature created in
 * LoadItem; otherwise the feature is fetched by id. SaveItem writes the trimmed name, project,
 * description and notes back before adding or updating it.
 */
using System;

using Telrino.OnTime.DataLayer;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// Adds a feature (requested by the current user) or edits one; a feature edited for a
	/// workflow step is stored on that step.
	/// </summary>
	public class AddEditFeatureForm : ItemEditForm {

		private int _featureId = 0;
		private int _workflowStepId = 0;
		private Feature _feature = null;

		public AddEditFeatureForm() {
			this.Text = DialogResources.Manager.GetString( "feature_AddTitle" );
		}

		/// <summary>
		/// Passes workflow step 0, which SaveItem reads as leaving the feature's stored step
		/// unchanged.
		/// </summary>
		public AddEditFeatureForm( int featureId ) : this( featureId, 0 ) {
		}

		public AddEditFeatureForm( int featureId, int workflowStepId ) {
			_featureId = featureId;
			_workflowStepId = workflowStepId;
			this.Text = String.Format( DialogResources.Manager.GetString( "feature_EditTitle" ), featureId );
		}

		protected override bool LoadItem() {
			if( _featureId == 0 ) {
				_feature = new Feature();
				_feature.RequestedById = CurrentUser != null ? CurrentUser.UserId : 0;
				return true;
			}
			_feature = new Features().GetByFeatureId( _featureId );
			// A missing feature returns false, which makes the base form report it and close with
			// Cancel.
			if( _feature == null ) {
				return false;
			}
			nameTextBox.Text = _feature.Name;
			SelectedProjectId = _feature.ProjectId;
			descriptionTextBox.Text = _feature.Description;
			notesTextBox.Text = _feature.Notes;
			return true;
		}

		protected override void SaveItem() {
			_feature.Name = nameTextBox.Text.Trim();
			_feature.ProjectId = SelectedProjectId;
			_feature.Description = descriptionTextBox.Text;
			_feature.Notes = notesTextBox.Text;
			// Only a positive step id is written, so editing outside a workflow keeps the existing
			// value.
			if( _workflowStepId > 0 ) {
				_feature.WorkflowStepId = _workflowStepId;
			}
			Features features = new Features();
			if( _featureId == 0 ) {
				features.AddFeature( _feature );
				_featureId = _feature.FeatureId;
			}
			else {
				features.UpdateFeature( _feature, AuditSources.VSNetUpdate, true );
			}
		}
	}
}
