using System;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// What defects, features and tasks share: their type codes and the SQL pieces their lists
	/// with names are read with.
	/// </summary>
	public class Items {

		/// <summary>
		/// The item types; the values are the codes stored in tasks.relateditemtype.
		/// </summary>
		public enum ItemTypes {
			Defect = 1,
			Feature = 2,
			Task = 3
		}

		/// <summary>
		/// Condition on a projectid column: the project @project and all projects below it; every
		/// project for @project = 0.
		/// </summary>
		internal static string ProjectCondition( string column ) {
			return "(@project = 0 OR " + column + " IN (WITH RECURSIVE sub(id) AS (SELECT @project UNION " +
				"SELECT p2.projectid FROM projects p2 JOIN sub ON p2.parentid = sub.id AND p2.projectid <> sub.id) SELECT id FROM sub))";
		}

		/// <summary>
		/// A user's full name from the users table alias.
		/// </summary>
		internal static string UserName( string alias ) {
			return "COALESCE(trim(" + alias + ".firstname || ' ' || " + alias + ".lastname), '')";
		}

		/// <summary>
		/// Minutes as "h:mm"; "" for none.
		/// </summary>
		internal static string Duration( string column ) {
			return "CASE WHEN " + column + " > 0 THEN (" + column + " / 60) || ':' || lpad((" + column + " % 60)::text, 2, '0') ELSE '' END";
		}

		/// <summary>
		/// The time a change is stored with, in whole seconds, so it reads back equal.
		/// </summary>
		internal static DateTime Now() {
			DateTime now = DateTime.Now;
			return new DateTime( now.Ticks - now.Ticks % TimeSpan.TicksPerSecond );
		}

		/// <summary>
		/// Makes the key column the table's primary key, so later rows of the same item replace it
		/// instead of being added twice.
		/// </summary>
		internal static DataSet Keyed( DataSet ds, string keyColumn ) {
			DataTable table = ds.Tables[0];
			table.PrimaryKey = new DataColumn[] { table.Columns[keyColumn] };
			return ds;
		}

		/// <summary>
		/// Adds the rows of the set to the existing set; rows of items already there replace them.
		/// </summary>
		internal static void Append( DataSet from, DataSet into, string keyColumn ) {
			DataTable target = into.Tables[0];
			if( target.PrimaryKey.Length == 0 ) {
				target.PrimaryKey = new DataColumn[] { target.Columns[keyColumn] };
			}
			target.Merge( from.Tables[0], false, MissingSchemaAction.Ignore );
			target.AcceptChanges();
		}
	}

	/// <summary>
	/// Who changed a record, kept with it (lastupdatesource).
	/// </summary>
	public enum AuditSources {
		/// <summary>
		/// The Visual Studio tool window.
		/// </summary>
		VSNetUpdate = 1
	}

	/// <summary>
	/// An update found its record changed or removed since it was read, and changed nothing.
	/// </summary>
	public class RecordNotUpdatedException : Exception {
		public RecordNotUpdatedException( string message ) : base( message ) {
		}
	}
}
