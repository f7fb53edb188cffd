/*
 * Holds a defect record and the data access that lists, reads, inserts, updates and deletes it in
 * the defects table. Defect is the row in memory; Defects reads it through the columns named in
 * Columns and writes it through the named parameters built by Parameters. The list methods return
 * DataSets with display names joined in and a primary key on DefectId, so
 * AppendByProjectIdWithNames can merge more projects into an earlier set. UpdateDefect treats
 * LastUpdatedDateTime as a version stamp, so callers must hand back the object with the value it
 * was read with.
 */
using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A defect (table defects). Ids of 0 mean none; durations are in minutes.
	/// </summary>
	public class Defect {

		/// <summary>
		/// Strings start empty rather than null, and dates meaning "not set yet" start at
		/// OnTimeConstants.MinValidDate; only DateFound starts at the current local time.
		/// </summary>
		public Defect() {
			this.Name = "";
			this.Description = "";
			this.Notes = "";
			this.ReplicationProcedures = "";
			this.Resolution = "";
			this.BuildNumber = "";
			this.BuildNumberOfFix = "";
			this.DateFound = DateTime.Now;
			this.DateFixed = OnTimeConstants.MinValidDate;
			this.LastUpdatedDateTime = OnTimeConstants.MinValidDate;
		}

		public int DefectId { get; set; }
		public int ProjectId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Notes { get; set; }
		public string ReplicationProcedures { get; set; }
		public string Resolution { get; set; }
		public int WorkflowStepId { get; set; }
		public int StatusTypeId { get; set; }
		public int PriorityTypeId { get; set; }
		public int SeverityTypeId { get; set; }
		public byte PercentComplete { get; set; }
		public int AssignedToId { get; set; }
		public int ReportedById { get; set; }
		public int EstimatedMinutes { get; set; }
		public int ActualMinutes { get; set; }
		public string BuildNumber { get; set; }
		public string BuildNumberOfFix { get; set; }
		public DateTime DateFound { get; set; }
		public DateTime DateFixed { get; set; }

		/// <summary>
		/// When the record was last stored, as read.
		/// </summary>
		public DateTime LastUpdatedDateTime { get; set; }
	}

	/// <summary>
	/// Reads and writes defects.
	/// </summary>
	public class Defects : DataAccess {

		/// <summary>
		/// The order here is the order of the INSERT's VALUES list, and defectid must stay first
		/// because AddDefect strips it off by the length of "defectid, "; a new column belongs
		/// here, in both VALUES and SET, in Parameters and in GetByDefectId.
		/// </summary>
		private const string Columns = "defectid, projectid, name, description, notes, replicationprocedures, resolution, workflowstepid, statustypeid, " +
			"prioritytypeid, severitytypeid, percentcomplete, assignedtoid, reportedbyid, estimatedminutes, actualminutes, buildnumber, buildnumberoffix, " +
			"datefound, datefixed, lastupdateddatetime";

		#region Constructor

		public Defects() {
		}

		public Defects( string conString ) : base( conString ) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// The defects of the project and the projects below it (all for 0), with the names of
		/// their project, people, status, workflow step, priority and severity, and those ids, which saved
		/// filters name; keyed by DefectId.
		/// </summary>
		public DataSet GetByProjectIdWithNames( int projectId ) {
			// The LEFT JOINs keep defects whose project, people or lookup ids are 0 or match
			// nothing, with COALESCE giving '' for names and 0 for display orders. Items.Duration
			// turns minutes into text, e.g. 125 gives "2:05" and 0 gives "". @project feeds
			// Items.ProjectCondition, whose recursive query gathers the project and its
			// descendants. Keyed then makes DefectId the primary key.
			return Items.Keyed( GetDataSet(
				"SELECT d.defectid AS \"DefectId\", d.name AS \"Name\", d.projectid AS \"ProjectId\", COALESCE(p.name, '') AS \"ProjectName\", " +
				Items.UserName( "a" ) + " AS \"AssignedToName\", " + Items.UserName( "r" ) + " AS \"ReportedByName\", " +
				"COALESCE(s.name, '') AS \"Status\", COALESCE(s.displayorder, 0) AS \"StatusDisplayOrder\", d.workflowstepid AS \"WorkflowStepId\", " +
				"COALESCE(w.name, '') AS \"WorkflowStepName\", COALESCE(w.displayorder, 0) AS \"WorkflowStep\", COALESCE(pr.name, '') AS \"Priority\", " +
				"COALESCE(pr.displayorder, 0) AS \"PriorityDisplayOrder\", COALESCE(sv.name, '') AS \"Severity\", COALESCE(sv.displayorder, 0) AS \"SeverityDisplayOrder\", " +
				"d.percentcomplete::integer AS \"PercentComplete\", " + Items.Duration( "d.estimatedminutes" ) + " AS \"EstimatedDuration\", d.estimatedminutes AS \"DurationMinutes\", " +
				Items.Duration( "d.actualminutes" ) + " AS \"ActualDuration\", d.actualminutes AS \"ActualMinutes\", d.buildnumber AS \"BuildNumber\", " +
				"d.buildnumberoffix AS \"BuildNumberOfFix\", d.datefound AS \"DateFound\", d.datefixed AS \"DateFixed\", d.lastupdateddatetime AS \"LastUpdatedDateTime\", " +
				"d.description AS \"Description\", d.notes AS \"Notes\", d.replicationprocedures AS \"ReplicationProcedures\", d.resolution AS \"Resolution\", " +
				"d.statustypeid AS \"StatusTypeId\", d.prioritytypeid AS \"PriorityTypeId\", d.severitytypeid AS \"SeverityTypeId\", d.assignedtoid AS \"AssignedToId\", d.reportedbyid AS \"ReportedById\" " +
				"FROM defects d LEFT JOIN projects p ON p.projectid = d.projectid LEFT JOIN users a ON a.userid = d.assignedtoid " +
				"LEFT JOIN users r ON r.userid = d.reportedbyid LEFT JOIN statustypes s ON s.statustypeid = d.statustypeid " +
				"LEFT JOIN workflowsteps w ON w.workflowstepid = d.workflowstepid LEFT JOIN prioritytypes pr ON pr.prioritytypeid = d.prioritytypeid " +
				"LEFT JOIN severitytypes sv ON sv.severitytypeid = d.severitytypeid WHERE " + Items.ProjectCondition( "d.projectid" ) + " ORDER BY d.defectid",
				Param( "project", projectId ) ), "DefectId" );
		}

		/// <summary>
		/// Adds the defects of another project (and those below it) to a set of
		/// GetByProjectIdWithNames; defects already in it are not added twice.
		/// </summary>
		public void AppendByProjectIdWithNames( int projectId, DataSet into ) {
			// Items.Append merges on DefectId, so a defect in both sets ends up once with the
			// newly read values; columns the target lacks are ignored, and AcceptChanges leaves
			// every row unmodified.
			Items.Append( GetByProjectIdWithNames( projectId ), into, "DefectId" );
		}

		/// <summary>
		/// The defect, or null.
		/// </summary>
		public Defect GetByDefectId( int defectId ) {
			DataTable table = GetDataSet( "SELECT " + Columns + " FROM defects WHERE defectid = @id", Param( "id", defectId ) ).Tables[0];
			if( table.Rows.Count == 0 ) {
				return null;
			}
			DataRow row = table.Rows[0];
			Defect def = new Defect();
			def.DefectId = (int)row["defectid"];
			def.ProjectId = (int)row["projectid"];
			def.Name = (string)row["name"];
			def.Description = (string)row["description"];
			def.Notes = (string)row["notes"];
			def.ReplicationProcedures = (string)row["replicationprocedures"];
			def.Resolution = (string)row["resolution"];
			def.WorkflowStepId = (int)row["workflowstepid"];
			def.StatusTypeId = (int)row["statustypeid"];
			def.PriorityTypeId = (int)row["prioritytypeid"];
			def.SeverityTypeId = (int)row["severitytypeid"];
			// A plain cast to byte would fail, because the value is written as a short (see
			// Parameters) and a boxed value unboxes only to its own type; Convert.ToByte takes any
			// numeric value from 0 to 255.
			def.PercentComplete = Convert.ToByte( row["percentcomplete"] );
			def.AssignedToId = (int)row["assignedtoid"];
			def.ReportedById = (int)row["reportedbyid"];
			def.EstimatedMinutes = (int)row["estimatedminutes"];
			def.ActualMinutes = (int)row["actualminutes"];
			def.BuildNumber = (string)row["buildnumber"];
			def.BuildNumberOfFix = (string)row["buildnumberoffix"];
			def.DateFound = (DateTime)row["datefound"];
			def.DateFixed = (DateTime)row["datefixed"];
			def.LastUpdatedDateTime = (DateTime)row["lastupdateddatetime"];
			return def;
		}

		/// <summary>
		/// Stores a new defect and sets its DefectId.
		/// </summary>
		public void AddDefect( Defect def ) {
			// Set before Parameters runs so that @updated carries it; Items.Now drops the part
			// below a second, so a later read returns a value equal to this one, which
			// UpdateDefect's check relies on.
			def.LastUpdatedDateTime = Items.Now();
			// Columns without its first entry lists projectid through lastupdateddatetime,
			// matching the placeholders one for one; RETURNING hands back the id the database
			// generated.
			def.DefectId = Convert.ToInt32( ExecuteScalar( "INSERT INTO defects (" + Columns.Substring( "defectid, ".Length ) + ") VALUES (" +
				"@project, @name, @description, @notes, @repro, @resolution, @step, @status, @priority, @severity, @percent, @assigned, @reported, " +
				"@estimated, @actual, @build, @buildfix, @found, @fixed, @updated) RETURNING defectid", Parameters( def ) ) );
		}

		/// <summary>
		/// Stores the defect with the source of the change. With failIfChanged, a defect stored by
		/// someone else since it was read is left alone; either way RecordNotUpdatedException tells
		/// that nothing was stored.
		/// </summary>
		public void UpdateDefect( Defect def, AuditSources source, bool failIfChanged ) {
			// The stamp the caller read is the version the WHERE clause compares against, so it
			// must be captured before being overwritten.
			DateTime read = def.LastUpdatedDateTime;
			def.LastUpdatedDateTime = Items.Now();
			NpgsqlParameter[] parameters = Parameters( def );
			// The four extra slots carry the key, the audit source, the check flag and the old
			// stamp, none of which Parameters supplies.
			Array.Resize( ref parameters, parameters.Length + 4 );
			parameters[parameters.Length - 4] = Param( "id", def.DefectId );
			parameters[parameters.Length - 3] = Param( "source", (int)source );
			parameters[parameters.Length - 2] = Param( "check", failIfChanged );
			parameters[parameters.Length - 1] = Param( "read", read );
			// With @check false the clause reduces to defectid = @id, so only a removed defect
			// fails. With it true, a defect read at 10:00:00 and stored by someone else at
			// 10:05:00 no longer has lastupdateddatetime = 10:00:00, so no row changes.
			int rows = ExecuteNonQuery( "UPDATE defects SET projectid = @project, name = @name, description = @description, notes = @notes, " +
				"replicationprocedures = @repro, resolution = @resolution, workflowstepid = @step, statustypeid = @status, prioritytypeid = @priority, " +
				"severitytypeid = @severity, percentcomplete = @percent, assignedtoid = @assigned, reportedbyid = @reported, estimatedminutes = @estimated, " +
				"actualminutes = @actual, buildnumber = @build, buildnumberoffix = @buildfix, datefound = @found, datefixed = @fixed, " +
				"lastupdateddatetime = @updated, lastupdatesource = @source WHERE defectid = @id AND (NOT @check OR lastupdateddatetime = @read)", parameters );
			if( rows == 0 ) {
				// Restoring the old stamp leaves the object matching what was read, so the caller
				// can reload or retry.
				def.LastUpdatedDateTime = read;
				throw new RecordNotUpdatedException( "Defect " + def.DefectId + " was changed or removed since it was read." );
			}
		}

		/// <summary>
		/// The rows affected are not checked, so an id that isn't there deletes nothing and raises
		/// nothing here.
		/// </summary>
		public void Delete( int defectId ) {
			ExecuteNonQuery( "DELETE FROM defects WHERE defectid = @id", Param( "id", defectId ) );
		}

		/// <summary>
		/// Null strings are sent as "" and PercentComplete as a short; these names must match the
		/// placeholders of both the INSERT and the UPDATE.
		/// </summary>
		private static NpgsqlParameter[] Parameters( Defect def ) {
			return new NpgsqlParameter[] {
				Param( "project", def.ProjectId ), Param( "name", def.Name ?? "" ), Param( "description", def.Description ?? "" ),
				Param( "notes", def.Notes ?? "" ), Param( "repro", def.ReplicationProcedures ?? "" ), Param( "resolution", def.Resolution ?? "" ),
				Param( "step", def.WorkflowStepId ), Param( "status", def.StatusTypeId ), Param( "priority", def.PriorityTypeId ),
				Param( "severity", def.SeverityTypeId ), Param( "percent", (short)def.PercentComplete ), Param( "assigned", def.AssignedToId ),
				Param( "reported", def.ReportedById ), Param( "estimated", def.EstimatedMinutes ), Param( "actual", def.ActualMinutes ),
				Param( "build", def.BuildNumber ?? "" ), Param( "buildfix", def.BuildNumberOfFix ?? "" ), Param( "found", def.DateFound ),
				Param( "fixed", def.DateFixed ), Param( "updated", def.LastUpdatedDateTime ) };
		}

		#endregion
	}
}
