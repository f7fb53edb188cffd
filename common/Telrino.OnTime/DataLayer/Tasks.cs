using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A task (table tasks): a to-do of one user, optionally tied to a defect or feature
	/// (RelatedItemType an Items.ItemTypes code, RelatedItemId its id; 0 = none).
	/// </summary>
	public class Task {

		public Task() {
			this.Name = "";
			this.TaskNumber = "";
			this.Notes = "";
			this.StartDate = DateTime.Now;
			this.DueDate = OnTimeConstants.MinValidDate;
			this.CompletionDate = OnTimeConstants.MinValidDate;
			this.LastUpdatedDateTime = OnTimeConstants.MinValidDate;
		}

		public int TaskId { get; set; }
		public int ProjectId { get; set; }
		public int AssignedToId { get; set; }
		public string Name { get; set; }
		public string TaskNumber { get; set; }
		public string Notes { get; set; }
		public int CategoryTypeId { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime DueDate { get; set; }
		public DateTime CompletionDate { get; set; }
		public bool IsCompleted { get; set; }
		public bool IsPublic { get; set; }
		public int RelatedItemId { get; set; }
		public int RelatedItemType { get; set; }

		/// <summary>
		/// When the record was last stored, as read.
		/// </summary>
		public DateTime LastUpdatedDateTime { get; set; }
	}

	/// <summary>
	/// Reads and writes tasks.
	/// </summary>
	public class Tasks : DataAccess {

		private const string Columns = "taskid, projectid, assignedtoid, name, tasknumber, notes, categorytypeid, startdate, duedate, completiondate, " +
			"iscompleted, ispublic, relateditemid, relateditemtype, lastupdateddatetime";

		#region Constructor

		public Tasks() {
		}

		public Tasks( string conString ) : base( conString ) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// The tasks of the project and the projects below it (all for 0), with the names of their
		/// project, assignee and category; without showCompleted only the open ones. Keyed by TaskId.
		/// </summary>
		public DataSet GetByProjectIdWithNames( int projectId, bool showCompleted ) {
			return Items.Keyed( GetDataSet(
				"SELECT t.taskid AS \"TaskId\", t.name AS \"Name\", t.projectid AS \"ProjectId\", COALESCE(p.name, '') AS \"ProjectName\", " +
				Items.UserName( "a" ) + " AS \"AssignedToName\", t.tasknumber AS \"TaskNumber\", t.startdate AS \"StartDate\", t.duedate AS \"DueDate\", " +
				"t.completiondate AS \"CompletionDate\", t.lastupdateddatetime AS \"LastUpdatedDateTime\", COALESCE(c.name, '') AS \"Category\", " +
				"COALESCE(c.displayorder, 0) AS \"CategoryDisplayOrder\", t.ispublic AS \"IsPublic\", t.iscompleted AS \"IsCompleted\", " +
				"t.relateditemid AS \"RelatedItemId\", t.relateditemtype AS \"RelatedItemType\", t.notes AS \"Notes\" " +
				"FROM tasks t LEFT JOIN projects p ON p.projectid = t.projectid LEFT JOIN users a ON a.userid = t.assignedtoid " +
				"LEFT JOIN categorytypes c ON c.categorytypeid = t.categorytypeid " +
				"WHERE " + Items.ProjectCondition( "t.projectid" ) + " AND (@completed OR NOT t.iscompleted) ORDER BY t.taskid",
				Param( "project", projectId ), Param( "completed", showCompleted ) ), "TaskId" );
		}

		/// <summary>
		/// Adds the tasks of another project (and those below it) to a set of
		/// GetByProjectIdWithNames; tasks already in it are not added twice.
		/// </summary>
		public void AppendByProjectIdWithNames( int projectId, bool showCompleted, DataSet into ) {
			Items.Append( GetByProjectIdWithNames( projectId, showCompleted ), into, "TaskId" );
		}

		/// <summary>
		/// The task, or null.
		/// </summary>
		public Task GetByTaskId( int taskId ) {
			DataTable table = GetDataSet( "SELECT " + Columns + " FROM tasks WHERE taskid = @id", Param( "id", taskId ) ).Tables[0];
			if( table.Rows.Count == 0 ) {
				return null;
			}
			DataRow row = table.Rows[0];
			Task task = new Task();
			task.TaskId = (int)row["taskid"];
			task.ProjectId = (int)row["projectid"];
			task.AssignedToId = (int)row["assignedtoid"];
			task.Name = (string)row["name"];
			task.TaskNumber = (string)row["tasknumber"];
			task.Notes = (string)row["notes"];
			task.CategoryTypeId = (int)row["categorytypeid"];
			task.StartDate = (DateTime)row["startdate"];
			task.DueDate = (DateTime)row["duedate"];
			task.CompletionDate = (DateTime)row["completiondate"];
			task.IsCompleted = (bool)row["iscompleted"];
			task.IsPublic = (bool)row["ispublic"];
			task.RelatedItemId = (int)row["relateditemid"];
			task.RelatedItemType = (int)row["relateditemtype"];
			task.LastUpdatedDateTime = (DateTime)row["lastupdateddatetime"];
			return task;
		}

		/// <summary>
		/// Stores a new task and sets its TaskId.
		/// </summary>
		public void AddTask( Task task ) {
			task.LastUpdatedDateTime = Items.Now();
			task.TaskId = Convert.ToInt32( ExecuteScalar( "INSERT INTO tasks (" + Columns.Substring( "taskid, ".Length ) + ") VALUES (" +
				"@project, @assigned, @name, @number, @notes, @category, @start, @due, @completion, @completed, @public, @relatedid, @relatedtype, " +
				"@updated) RETURNING taskid", Parameters( task ) ) );
		}

		/// <summary>
		/// Stores the task; setLastUpdated marks it as changed now. A task that is no longer there
		/// gives RecordNotUpdatedException.
		/// </summary>
		public void UpdateTask( Task task, bool setLastUpdated ) {
			UpdateTask( task, setLastUpdated, false, null, false );
		}

		/// <summary>
		/// Stores the task; setLastUpdated marks it as changed now. With failIfChanged, a task
		/// stored by someone else since it was read is left alone. changedBy (null = nobody named)
		/// becomes the task's last editor. A task that was changed (with failIfChanged) or is no
		/// longer there gives RecordNotUpdatedException, unless ignoreMissing.
		/// </summary>
		public void UpdateTask( Task task, bool setLastUpdated, bool failIfChanged, User changedBy, bool ignoreMissing ) {
			DateTime read = task.LastUpdatedDateTime;
			if( setLastUpdated ) {
				task.LastUpdatedDateTime = Items.Now();
			}
			NpgsqlParameter[] parameters = Parameters( task );
			Array.Resize( ref parameters, parameters.Length + 4 );
			parameters[parameters.Length - 4] = Param( "id", task.TaskId );
			parameters[parameters.Length - 3] = Param( "check", failIfChanged );
			parameters[parameters.Length - 2] = Param( "read", read );
			parameters[parameters.Length - 1] = Param( "editor", changedBy != null ? changedBy.UserId : 0 );
			int rows = ExecuteNonQuery( "UPDATE tasks SET projectid = @project, assignedtoid = @assigned, name = @name, tasknumber = @number, " +
				"notes = @notes, categorytypeid = @category, startdate = @start, duedate = @due, completiondate = @completion, iscompleted = @completed, " +
				"ispublic = @public, relateditemid = @relatedid, relateditemtype = @relatedtype, lastupdateddatetime = @updated, " +
				"lastupdatedbyid = CASE WHEN @editor = 0 THEN lastupdatedbyid ELSE @editor END " +
				"WHERE taskid = @id AND (NOT @check OR lastupdateddatetime = @read)", parameters );
			if( rows == 0 && !ignoreMissing ) {
				task.LastUpdatedDateTime = read;
				throw new RecordNotUpdatedException( "Task " + task.TaskId + " was changed or removed since it was read." );
			}
		}

		public void Delete( int taskId ) {
			ExecuteNonQuery( "DELETE FROM tasks WHERE taskid = @id", Param( "id", taskId ) );
		}

		private static NpgsqlParameter[] Parameters( Task task ) {
			return new NpgsqlParameter[] {
				Param( "project", task.ProjectId ), Param( "assigned", task.AssignedToId ), Param( "name", task.Name ?? "" ),
				Param( "number", task.TaskNumber ?? "" ), Param( "notes", task.Notes ?? "" ), Param( "category", task.CategoryTypeId ),
				Param( "start", task.StartDate ), Param( "due", task.DueDate ), Param( "completion", task.CompletionDate ),
				Param( "completed", task.IsCompleted ), Param( "public", task.IsPublic ), Param( "relatedid", task.RelatedItemId ),
				Param( "relatedtype", task.RelatedItemType ), Param( "updated", task.LastUpdatedDateTime ) };
		}

		#endregion
	}
}
