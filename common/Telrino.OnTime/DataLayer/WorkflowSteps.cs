/*
 * Reads workflow steps from the workflowsteps table. The two list methods return DataSets with
 * only the id, name, type and display order, for showing steps in order. GetByWorkflowStepId loads
 * one full row into a WorkflowStep, whose internal setters let only this assembly fill it. A
 * WorkflowStep carries the flags and values that say what running the step changes on an item.
 */
using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A step of the defect or feature workflow and what running it does to the item.
	/// </summary>
	public class WorkflowStep {
		public int WorkflowStepId { get; internal set; }
		public string Name { get; internal set; }
		public WorkflowStepTypes WorkflowStepType { get; internal set; }
		public bool ForceEdit { get; internal set; }
		public ForceEditTypes EditType { get; internal set; }
		public bool SetStatus { get; internal set; }
		public int StatusTypeId { get; internal set; }
		public bool SetPercentComplete { get; internal set; }
		public int PercentComplete { get; internal set; }
		public bool SetCompletionDate { get; internal set; }
		public CompletionDateTypes CompletionDate { get; internal set; }
		public bool ReassignItem { get; internal set; }
		/// <summary>-1 = the user running the step.</summary>
		public int ReassignUserId { get; internal set; }
	}

	/// <summary>
	/// Reads the workflowsteps table; the sets hold WorkflowStepId, Name, WorkflowStepType and
	/// DisplayOrder, in display order.
	/// </summary>
	public class WorkflowSteps : DataAccess {
		/// <summary>
		/// The quoted aliases keep the mixed-case column names in the DataSet, since PostgreSQL
		/// folds unquoted aliases to lower case.
		/// </summary>
		private const string SelectSql = "SELECT workflowstepid AS \"WorkflowStepId\", name AS \"Name\", workflowsteptype AS \"WorkflowStepType\", displayorder AS \"DisplayOrder\" FROM workflowsteps";

		public DataSet GetAllDataSet() {
			// Sorting last by workflowstepid gives steps with equal display order the same order
			// on every call.
			return GetDataSet( SelectSql + " ORDER BY workflowsteptype, displayorder, workflowstepid" );
		}

		public DataSet GetByWorkflowStepType( WorkflowStepTypes workflowStepType ) {
			return GetDataSet( SelectSql + " WHERE workflowsteptype = @type ORDER BY displayorder, workflowstepid", Param( "type", (int)workflowStepType ) );
		}

		public WorkflowStep GetByWorkflowStepId( int workflowStepId ) {
			// This selects every column, not SelectSql, because the mapping below needs the flag
			// and value columns too; no row gives null.
			DataSet ds = GetDataSet( "SELECT * FROM workflowsteps WHERE workflowstepid = @id", Param( "id", workflowStepId ) );
			if( ds.Tables[0].Rows.Count == 0 ) {
				return null;
			}
			DataRow dr = ds.Tables[0].Rows[0];
			WorkflowStep step = new WorkflowStep();
			step.WorkflowStepId = (int)dr["workflowstepid"];
			// A NULL name becomes "" here, because DBNull's text is empty.
			step.Name = dr["name"].ToString();
			// The unboxing casts require non-null integer and boolean columns; a NULL value throws
			// InvalidCastException.
			step.WorkflowStepType = (WorkflowStepTypes)(int)dr["workflowsteptype"];
			step.ForceEdit = (bool)dr["forceedit"];
			step.EditType = (ForceEditTypes)(int)dr["edittype"];
			step.SetStatus = (bool)dr["setstatus"];
			step.StatusTypeId = (int)dr["statustypeid"];
			step.SetPercentComplete = (bool)dr["setpercentcomplete"];
			step.PercentComplete = (int)dr["percentcomplete"];
			step.SetCompletionDate = (bool)dr["setcompletiondate"];
			step.CompletionDate = (CompletionDateTypes)(int)dr["completiondate"];
			step.ReassignItem = (bool)dr["reassignitem"];
			step.ReassignUserId = (int)dr["reassignuserid"];
			return step;
		}
	}
}
