using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer
{
	/// <summary>
	/// A saved filter: a DataTable.Select expression over the defect, feature or task set.
	/// </summary>
	public class Filter
	{
		private int _filterId = 0;
		private string _name = "";
		private FilterTypes _filterType = FilterTypes.Defect;
		private bool _private = false;
		private int _userId = 0;
		private string _filterString = "";

		public int FilterId
		{
			get { return _filterId; }
			set { _filterId = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public FilterTypes FilterType
		{
			get { return _filterType; }
			set { _filterType = value; }
		}

		/// <summary>
		/// A private filter is seen by its owner (UserId) only.
		/// </summary>
		public bool Private
		{
			get { return _private; }
			set { _private = value; }
		}

		public int UserId
		{
			get { return _userId; }
			set { _userId = value; }
		}

		public string FilterString
		{
			get { return _filterString; }
			set { _filterString = value == null ? "" : value; }
		}

		/// <summary>
		/// True when the filter has an expression to apply.
		/// </summary>
		public bool IsFilterValid()
		{
			return _filterString.Trim() != "";
		}

		/// <summary>
		/// The expression for DataTable.Select.
		/// </summary>
		public string GetSqlFilterString()
		{
			return _filterString;
		}
	}

	/// <summary>
	/// Reads the filters table (FilterId, Name, FilterType, Private, UserId, FilterString).
	/// </summary>
	public class Filters : DataAccess
	{
		private const string SelectSql = "SELECT filterid AS \"FilterId\", name AS \"Name\", filtertype AS \"FilterType\", private AS \"Private\", userid AS \"UserId\", " +
			"filterstring AS \"FilterString\" FROM filters";

		/// <summary>
		/// Every filter of one kind, private ones included, by name.
		/// </summary>
		public DataSet GetByFilterType(FilterTypes filterType)
		{
			return GetDataSet(SelectSql + " WHERE filtertype = @type ORDER BY name", Param("type", (int)filterType));
		}

		/// <summary>
		/// The shared filters and the user's own private ones, by name.
		/// </summary>
		public DataSet GetByUserId(int userId)
		{
			return GetDataSet(SelectSql + " WHERE NOT private OR userid = @user ORDER BY name", Param("user", userId));
		}

		public Filter GetByFilterId(int filterId)
		{
			DataSet ds = GetDataSet(SelectSql + " WHERE filterid = @id", Param("id", filterId));
			if (ds.Tables[0].Rows.Count == 0)
				return null;
			DataRow dr = ds.Tables[0].Rows[0];
			Filter filter = new Filter();
			filter.FilterId = (int)dr["FilterId"];
			filter.Name = dr["Name"].ToString();
			filter.FilterType = (FilterTypes)(int)dr["FilterType"];
			filter.Private = (bool)dr["Private"];
			filter.UserId = (int)dr["UserId"];
			filter.FilterString = dr["FilterString"].ToString();
			return filter;
		}
	}
}
