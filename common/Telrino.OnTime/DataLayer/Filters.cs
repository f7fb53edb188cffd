using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A saved filter: a DataTable.Select expression over the defect, feature or task set.
	/// </summary>
	public class Filter {
		private string _filterString;

		internal Filter( string filterString ) {
			_filterString = filterString;
		}

		/// <summary>
		/// True when the filter has an expression to apply.
		/// </summary>
		public bool IsFilterValid() {
			return _filterString.Trim() != "";
		}

		/// <summary>
		/// The expression for DataTable.Select.
		/// </summary>
		public string GetSqlFilterString() {
			return _filterString;
		}
	}

	/// <summary>
	/// Reads the filters table (FilterId, Name, FilterType, Private, UserId, FilterString).
	/// </summary>
	public class Filters : DataAccess {
		private const string SelectSql = "SELECT filterid AS \"FilterId\", name AS \"Name\", filtertype AS \"FilterType\", private AS \"Private\", userid AS \"UserId\", " +
			"filterstring AS \"FilterString\" FROM filters";

		/// <summary>
		/// Every filter of one kind, private ones included, by name.
		/// </summary>
		public DataSet GetByFilterType( FilterTypes filterType ) {
			return GetDataSet( SelectSql + " WHERE filtertype = @type ORDER BY name", Param( "type", (int)filterType ) );
		}

		/// <summary>
		/// The shared filters and the user's own private ones, by name.
		/// </summary>
		public DataSet GetByUserId( int userId ) {
			return GetDataSet( SelectSql + " WHERE NOT private OR userid = @user ORDER BY name", Param( "user", userId ) );
		}

		public Filter GetByFilterId( int filterId ) {
			DataSet ds = GetDataSet( SelectSql + " WHERE filterid = @id", Param( "id", filterId ) );
			if( ds.Tables[0].Rows.Count == 0 ) {
				return null;
			}
			return new Filter( ds.Tables[0].Rows[0]["FilterString"].ToString() );
		}
	}
}
