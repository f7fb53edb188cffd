using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A saved filter: a DataTable.Select expression over the defect, feature or task set.
	/// </summary>
	public class Filter {
		private string _filterString;
		private FilterTypes _filterType;
		private string _conString;

		internal Filter( string filterString, FilterTypes filterType, string conString ) {
			_filterString = filterString;
			_filterType = filterType;
			_conString = conString;
		}

		/// <summary>
		/// True when the filter has an expression to apply, and for defects, features and tasks one
		/// their item set (GetByProjectIdWithNames) can apply: Select on it would otherwise throw.
		/// </summary>
		public bool IsFilterValid() {
			if( _filterString.Trim() == "" ) {
				return false;
			}
			DataSet items;
			switch( _filterType ) {
				case FilterTypes.Defect:
					items = new Defects( _conString ).GetByProjectIdWithNames( -1 );
					break;
				case FilterTypes.Feature:
					items = new Features( _conString ).GetByProjectIdWithNames( -1 );
					break;
				case FilterTypes.Task:
					items = new Tasks( _conString ).GetByProjectIdWithNames( -1, true );
					break;
				default:
					return true;
			}
			try {
				items.Tables[0].Select( _filterString );
				return true;
			}
			catch( InvalidExpressionException ) {
				return false;
			}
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
			return new Filter( ds.Tables[0].Rows[0]["FilterString"].ToString(), (FilterTypes)(int)ds.Tables[0].Rows[0]["FilterType"], ConnectionString );
		}
	}
}
