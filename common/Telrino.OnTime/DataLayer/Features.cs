/*
 * Holds a feature record and the data access that lists, reads, inserts, updates and deletes it in
 * the features table. Feature is the row in memory; Features reads it through the columns in
 * Columns and writes it through the named parameters from Parameters. The list methods return
 * DataSets with display names joined in and a primary key on FeatureId, which lets
 * AppendByProjectIdWithNames merge further projects into an earlier set. UpdateFeature uses
 * LastUpdatedDateTime as a version stamp, so the object must come back with the value it was read
 * with.
 */
using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A feature (table features). Ids of 0 mean none; durations are in minutes.
	/// </summary>
	public class Feature {

		/// <summary>
		/// Strings start empty, StartDate at the current local time, and the due, completion and
		/// last-stored dates at OnTimeConstants.MinValidDate.
		/// </summary>
		public Feature() {
			this.Name = "";
			this.Description = "";
			this.Notes = "";
			this.PlannedBuildNumber = "";
			this.StartDate = DateTime.Now;
			this.DueDate = OnTimeConstants.MinValidDate;
			this.CompletionDate = OnTimeConstants.MinValidDate;
			this.LastUpdatedDateTime = OnTimeConstants.MinValidDate;
		}

		public int FeatureId { get; set; }
		public int ProjectId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Notes { get; set; }
		public int WorkflowStepId { get; set; }
		public int StatusTypeId { get; set; }
		public int PriorityTypeId { get; set; }
		public byte PercentComplete { get; set; }
		public int AssignedToId { get; set; }
		public int RequestedById { get; set; }
		public int EstimatedMinutes { get; set; }
		public int ActualMinutes { get; set; }
		public string PlannedBuildNumber { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime DueDate { get; set; }
		public DateTime CompletionDate { get; set; }

		/// <summary>
		/// When the record was last stored, as read.
		/// </summary>
		public DateTime LastUpdatedDateTime { get; set; }
	}

	/// <summary>
	/// Reads and writes features.
	/// </summary>
	public class Features : DataAccess {

		/// <summary>
		/// The order here is the order of the INSERT's VALUES list; featureid must stay first
		/// because AddFeature cuts it off by the length of "featureid, ".
		/// </summary>
		private const string Columns = "featureid, projectid, name, description, notes, workflowstepid, statustypeid, prioritytypeid, percentcomplete, " +
			"assignedtoid, requestedbyid, estimatedminutes, actualminutes, plannedbuildnumber, startdate, duedate, completiondate, lastupdateddatetime";

		#region Constructor

		public Features() {
		}

		public Features( string conString ) : base( conString ) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// The features of the project and the projects below it (all for 0), with the names of
		/// their project, people, status, workflow step and priority, and those ids, which saved filters
		/// name; keyed by FeatureId.
		/// </summary>
		public DataSet GetByProjectIdWithNames( int projectId ) {
			// LEFT JOINs with COALESCE keep features whose project, people or lookup ids match
			// nothing, showing '' names and 0 display orders. Items.Duration gives e.g. "1:30" for
			// 90 minutes and "" for 0. Items.ProjectCondition reads @project and takes the project
			// with every project below it, or all for 0. Keyed then makes FeatureId the primary
			// key.
			return Items.Keyed( GetDataSet(
				"SELECT f.featureid AS \"FeatureId\", f.name AS \"Name\", f.projectid AS \"ProjectId\", COALESCE(p.name, '') AS \"ProjectName\", " +
				Items.UserName( "a" ) + " AS \"AssignedToName\", " + Items.UserName( "r" ) + " AS \"RequestedByName\", " +
				"COALESCE(s.name, '') AS \"Status\", COALESCE(s.displayorder, 0) AS \"StatusDisplayOrder\", f.workflowstepid AS \"WorkflowStepId\", " +
				"COALESCE(w.name, '') AS \"WorkflowStepName\", COALESCE(w.displayorder, 0) AS \"WorkflowStep\", COALESCE(pr.name, '') AS \"Priority\", " +
				"COALESCE(pr.displayorder, 0) AS \"PriorityDisplayOrder\", f.percentcomplete::integer AS \"PercentComplete\", " +
				Items.Duration( "f.estimatedminutes" ) + " AS \"EstimatedDuration\", f.estimatedminutes AS \"DurationMinutes\", " +
				Items.Duration( "f.actualminutes" ) + " AS \"ActualDuration\", f.actualminutes AS \"ActualMinutes\", f.plannedbuildnumber AS \"PlannedBuildNumber\", " +
				"f.startdate AS \"StartDate\", f.duedate AS \"DueDate\", f.completiondate AS \"CompletionDate\", f.lastupdateddatetime AS \"LastUpdatedDateTime\", " +
				"f.description AS \"Description\", f.notes AS \"Notes\", " +
				"f.statustypeid AS \"StatusTypeId\", f.prioritytypeid AS \"PriorityTypeId\", f.assignedtoid AS \"AssignedToId\", f.requestedbyid AS \"RequestedById\" " +
				"FROM features f LEFT JOIN projects p ON p.projectid = f.projectid LEFT JOIN users a ON a.userid = f.assignedtoid " +
				"LEFT JOIN users r ON r.userid = f.requestedbyid LEFT JOIN statustypes s ON s.statustypeid = f.statustypeid " +
				"LEFT JOIN workflowsteps w ON w.workflowstepid = f.workflowstepid LEFT JOIN prioritytypes pr ON pr.prioritytypeid = f.prioritytypeid " +
				"WHERE " + Items.ProjectCondition( "f.projectid" ) + " ORDER BY f.featureid",
				Param( "project", projectId ) ), "FeatureId" );
		}

		/// <summary>
		/// Adds the features of another project (and those below it) to a set of
		/// GetByProjectIdWithNames; features already in it are not added twice.
		/// </summary>
		public void AppendByProjectIdWithNames( int projectId, DataSet into ) {
			// A feature found in both sets is kept once, with the newly read row replacing the old
			// one.
			Items.Append( GetByProjectIdWithNames( projectId ), into, "FeatureId" );
		}

		/// <summary>
		/// The feature, or null.
		/// </summary>
		public Feature GetByFeatureId( int featureId ) {
			DataTable table = GetDataSet( "SELECT " + Columns + " FROM features WHERE featureid = @id", Param( "id", featureId ) ).Tables[0];
			if( table.Rows.Count == 0 ) {
				return null;
			}
			DataRow row = table.Rows[0];
			Feature ftr = new Feature();
			ftr.FeatureId = (int)row["featureid"];
			ftr.ProjectId = (int)row["projectid"];
			ftr.Name = (string)row["name"];
			ftr.Description = (string)row["description"];
			ftr.Notes = (string)row["notes"];
			ftr.WorkflowStepId = (int)row["workflowstepid"];
			ftr.StatusTypeId = (int)row["statustypeid"];
			ftr.PriorityTypeId = (int)row["prioritytypeid"];
			// Convert.ToByte is needed because the value is written as a short, and a boxed short
			// cannot be unboxed straight to byte.
			ftr.PercentComplete = Convert.ToByte( row["percentcomplete"] );
			ftr.AssignedToId = (int)row["assignedtoid"];
			ftr.RequestedById = (int)row["requestedbyid"];
			ftr.EstimatedMinutes = (int)row["estimatedminutes"];
			ftr.ActualMinutes = (int)row["actualminutes"];
			ftr.PlannedBuildNumber = (string)row["plannedbuildnumber"];
			ftr.StartDate = (DateTime)row["startdate"];
			ftr.DueDate = (DateTime)row["duedate"];
			ftr.CompletionDate = (DateTime)row["completiondate"];
			ftr.LastUpdatedDateTime = (DateTime)row["lastupdateddatetime"];
			return ftr;
		}

		/// <summary>
		/// Stores a new feature and sets its FeatureId.
		/// </summary>
		public void AddFeature( Feature ftr ) {
			// Stored in whole seconds via Items.Now, so the value read back later equals this one
			// and UpdateFeature's comparison can succeed.
			ftr.LastUpdatedDateTime = Items.Now();
			// The VALUES placeholders follow Columns from projectid on; @build fills
			// plannedbuildnumber, and RETURNING gives the id the database generated.
			ftr.FeatureId = Convert.ToInt32( ExecuteScalar( "INSERT INTO features (" + Columns.Substring( "featureid, ".Length ) + ") VALUES (" +
				"@project, @name, @description, @notes, @step, @status, @priority, @percent, @assigned, @requested, @estimated, @actual, @build, " +
				"@start, @due, @completion, @updated) RETURNING featureid", Parameters( ftr ) ) );
		}

		/// <summary>
		/// Stores the feature with the source of the change. With failIfChanged, a feature stored
		/// by someone else since it was read is left alone; either way RecordNotUpdatedException
		/// tells that nothing was stored.
		/// </summary>
		public void UpdateFeature( Feature ftr, AuditSources source, bool failIfChanged ) {
			// Kept before it is overwritten, since it is the version the WHERE clause must find in
			// the row.
			DateTime read = ftr.LastUpdatedDateTime;
			ftr.LastUpdatedDateTime = Items.Now();
			NpgsqlParameter[] parameters = Parameters( ftr );
			// Four slots are added for the key, audit source, check flag and old stamp, which
			// Parameters does not supply.
			Array.Resize( ref parameters, parameters.Length + 4 );
			parameters[parameters.Length - 4] = Param( "id", ftr.FeatureId );
			parameters[parameters.Length - 3] = Param( "source", (int)source );
			parameters[parameters.Length - 2] = Param( "check", failIfChanged );
			parameters[parameters.Length - 1] = Param( "read", read );
			// When @check is false, only the id must match, so only a removed feature updates
			// nothing; when true, any store by someone else since the read has changed
			// lastupdateddatetime and no row matches.
			int rows = ExecuteNonQuery( "UPDATE features SET projectid = @project, name = @name, description = @description, notes = @notes, " +
				"workflowstepid = @step, statustypeid = @status, prioritytypeid = @priority, percentcomplete = @percent, assignedtoid = @assigned, " +
				"requestedbyid = @requested, estimatedminutes = @estimated, actualminutes = @actual, plannedbuildnumber = @build, startdate = @start, " +
				"duedate = @due, completiondate = @completion, lastupdateddatetime = @updated, lastupdatesource = @source " +
				"WHERE featureid = @id AND (NOT @check OR lastupdateddatetime = @read)", parameters );
			if( rows == 0 ) {
				// Restoring the stamp keeps the object consistent with what was read, so the
				// caller can reload or retry.
				ftr.LastUpdatedDateTime = read;
				throw new RecordNotUpdatedException( "Feature " + ftr.FeatureId + " was changed or removed since it was read." );
			}
		}

		/// <summary>
		/// An id that isn't there deletes nothing, and nothing is raised for it here.
		/// </summary>
		public void Delete( int featureId ) {
			ExecuteNonQuery( "DELETE FROM features WHERE featureid = @id", Param( "id", featureId ) );
		}

		/// <summary>
		/// Null strings go as "" and PercentComplete as a short; every name must match a
		/// placeholder of both the INSERT and the UPDATE.
		/// </summary>
		private static NpgsqlParameter[] Parameters( Feature ftr ) {
			return new NpgsqlParameter[] {
				Param( "project", ftr.ProjectId ), Param( "name", ftr.Name ?? "" ), Param( "description", ftr.Description ?? "" ),
				Param( "notes", ftr.Notes ?? "" ), Param( "step", ftr.WorkflowStepId ), Param( "status", ftr.StatusTypeId ),
				Param( "priority", ftr.PriorityTypeId ), Param( "percent", (short)ftr.PercentComplete ), Param( "assigned", ftr.AssignedToId ),
				Param( "requested", ftr.RequestedById ), Param( "estimated", ftr.EstimatedMinutes ), Param( "actual", ftr.ActualMinutes ),
				Param( "build", ftr.PlannedBuildNumber ?? "" ), Param( "start", ftr.StartDate ), Param( "due", ftr.DueDate ),
				Param( "completion", ftr.CompletionDate ), Param( "updated", ftr.LastUpdatedDateTime ) };
		}

		#endregion
	}
}
