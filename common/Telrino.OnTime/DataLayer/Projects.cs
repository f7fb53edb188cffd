/*
 * Project carries one project's fields with defaults, and Projects reads and writes those rows in
 * the projects table. Every set built by GetAllDataSet gains a Path column computed in memory by
 * AddPaths from the ParentId of each row. GetVisibleProjects builds on that set: it asks
 * Permissions about each project, then uses the paths to keep every ancestor of a visible project.
 * AddProject and UpdateProject share GetParameters, so both write the same six columns.
 */
using System;
using System.Collections;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A project; top-level projects have ParentId 0.
	/// </summary>
	public class Project {
		private int _projectId = 0;
		private string _name = "";
		private bool _isActive = true;
		private int _parentId = 0;
		/// <summary>
		/// MinValidDate stands for "no date", so a new project has neither start nor due date until
		/// one is set.
		/// </summary>
		private DateTime _startDate = OnTimeConstants.MinValidDate;
		private DateTime _dueDate = OnTimeConstants.MinValidDate;
		private string _description = "";

		public int ProjectId {
			get { return _projectId; }
			set { _projectId = value; }
		}

		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		public bool IsActive {
			get { return _isActive; }
			set { _isActive = value; }
		}

		public int ParentId {
			get { return _parentId; }
			set { _parentId = value; }
		}

		public DateTime StartDate {
			get { return _startDate; }
			set { _startDate = value; }
		}

		public DateTime DueDate {
			get { return _dueDate; }
			set { _dueDate = value; }
		}

		public string Description {
			get { return _description; }
			set { _description = value; }
		}
	}

	/// <summary>
	/// Reads and writes the projects table. The sets hold ProjectId, Name, ParentId, IsActive,
	/// StartDate, DueDate, Description and Path, the ids from the top project down to the project's
	/// own, between pipes (e.g. "|1|4|9|").
	/// </summary>
	public class Projects : DataAccess {
		private const string SelectSql = "SELECT projectid AS \"ProjectId\", name AS \"Name\", parentid AS \"ParentId\", isactive AS \"IsActive\", startdate AS \"StartDate\", " +
			"duedate AS \"DueDate\", description AS \"Description\" FROM projects";

		public DataSet GetAllDataSet() {
			// Only sets from this method carry Path; GetByProjectId reads the same columns without
			// it.
			DataSet ds = GetDataSet( SelectSql + " ORDER BY name, projectid" );
			AddPaths( ds.Tables[0] );
			return ds;
		}

		/// <summary>
		/// The projects whose defects or features the user may see, with their parents so the tree
		/// stays whole.
		/// </summary>
		public DataSet GetVisibleProjects( Permissions permissions ) {
			DataSet ds = GetAllDataSet();
			DataTable table = ds.Tables[0];
			Hashtable keep = new Hashtable();
			foreach( DataRow dr in table.Rows ) {
				int projectId = (int)dr["ProjectId"];
				// A project with either view right keeps every id on its path, so its parents stay
				// in the set even when the user has no right on them.
				if( permissions.HasProjectFeatureAccess( projectId, SecuredProjectFeatures.ViewDefects ) || permissions.HasProjectFeatureAccess( projectId, SecuredProjectFeatures.ViewFeatures ) ) {
					foreach( string id in ( (string)dr["Path"] ).Split( new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries ) ) {
						// The split gives strings, so the keys are strings and the check below
						// compares ProjectId.ToString().
						keep[id] = true;
					}
				}
			}
			// Walking from the last row down keeps RemoveAt from shifting rows that are still to
			// be checked.
			for( int i = table.Rows.Count - 1; i >= 0; i-- ) {
				if( !keep.ContainsKey( table.Rows[i]["ProjectId"].ToString() ) ) {
					table.Rows.RemoveAt( i );
				}
			}
			table.AcceptChanges();
			return ds;
		}

		public Project GetByProjectId( int projectId ) {
			DataSet ds = GetDataSet( SelectSql + " WHERE projectid = @id", Param( "id", projectId ) );
			if( ds.Tables[0].Rows.Count == 0 ) {
				return null;
			}
			DataRow dr = ds.Tables[0].Rows[0];
			Project project = new Project();
			project.ProjectId = (int)dr["ProjectId"];
			project.Name = dr["Name"].ToString();
			project.ParentId = (int)dr["ParentId"];
			project.IsActive = (bool)dr["IsActive"];
			project.StartDate = (DateTime)dr["StartDate"];
			project.DueDate = (DateTime)dr["DueDate"];
			project.Description = dr["Description"].ToString();
			return project;
		}

		/// <summary>
		/// Adds the project and sets its ProjectId.
		/// </summary>
		public void AddProject( Project project ) {
			project.ProjectId = Convert.ToInt32( ExecuteScalar( "INSERT INTO projects (name, parentid, isactive, startdate, duedate, description) " +
				"VALUES (@name, @parentid, @isactive, @startdate, @duedate, @description) RETURNING projectid", GetParameters( project ) ) );
		}

		public void UpdateProject( Project project ) {
			NpgsqlParameter[] parameters = GetParameters( project );
			// The id goes last, after the six values from GetParameters, for the WHERE clause.
			Array.Resize( ref parameters, parameters.Length + 1 );
			parameters[parameters.Length - 1] = Param( "id", project.ProjectId );
			ExecuteNonQuery( "UPDATE projects SET name = @name, parentid = @parentid, isactive = @isactive, startdate = @startdate, duedate = @duedate, " +
				"description = @description WHERE projectid = @id", parameters );
		}

		public void Delete( int projectId ) {
			ExecuteNonQuery( "DELETE FROM projects WHERE projectid = @id", Param( "id", projectId ) );
		}

		/// <summary>
		/// A null Name or Description is stored as an empty string.
		/// </summary>
		private static NpgsqlParameter[] GetParameters( Project project ) {
			return new NpgsqlParameter[] {
				Param( "name", project.Name ?? "" ),
				Param( "parentid", project.ParentId ),
				Param( "isactive", project.IsActive ),
				Param( "startdate", project.StartDate ),
				Param( "duedate", project.DueDate ),
				Param( "description", project.Description ?? "" ) };
		}

		private static void AddPaths( DataTable table ) {
			// The whole map is built first, so a parent is found whatever order the rows come in.
			Hashtable parents = new Hashtable();
			foreach( DataRow dr in table.Rows ) {
				parents[(int)dr["ProjectId"]] = (int)dr["ParentId"];
			}

			table.Columns.Add( "Path", typeof(string) );
			foreach( DataRow dr in table.Rows ) {
				string path = "|";
				int id = (int)dr["ProjectId"];
				// walk up to the top, stopping at a missing parent or a loop
				for( int depth = 0; id != 0 && depth <= parents.Count; depth++ ) {
					// Prepending makes the path read from the top down: for 9 under 4 under 1, it
					// grows from "|" to "|9|", then "|4|9|", then "|1|4|9|".
					path = "|" + id + path;
					// A parent that is not in the table counts as 0 and ends the walk, so such a
					// project's path starts at the highest id found.
					id = parents.ContainsKey( id ) ? (int)parents[id] : 0;
				}
				dr["Path"] = path;
			}
			// The added Path values are accepted, so the rows are not reported as changed.
			table.AcceptChanges();
		}
	}
}
