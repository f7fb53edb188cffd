using System;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The status list (StatusTypeId, Name, DisplayOrder). The lookup lists below are kept in the
	/// Cache per database.
	/// </summary>
	public class StatusTypes : DataAccess {
		public DataSet GetAllDataSet() {
			return Cache.GetDataSet( ConnectionString + "|statustypes", delegate { return GetDataSet( "SELECT statustypeid AS \"StatusTypeId\", name AS \"Name\", displayorder AS \"DisplayOrder\" FROM statustypes ORDER BY displayorder, name" ); } );
		}
	}

	/// <summary>
	/// The priority list (PriorityTypeId, Name, DisplayOrder).
	/// </summary>
	public class PriorityTypes : DataAccess {
		public DataSet GetAllDataSet() {
			return Cache.GetDataSet( ConnectionString + "|prioritytypes", delegate { return GetDataSet( "SELECT prioritytypeid AS \"PriorityTypeId\", name AS \"Name\", displayorder AS \"DisplayOrder\" FROM prioritytypes ORDER BY displayorder, name" ); } );
		}
	}

	/// <summary>
	/// The severity list (SeverityTypeId, Name, DisplayOrder).
	/// </summary>
	public class SeverityTypes : DataAccess {
		public DataSet GetAllDataSet() {
			return Cache.GetDataSet( ConnectionString + "|severitytypes", delegate { return GetDataSet( "SELECT severitytypeid AS \"SeverityTypeId\", name AS \"Name\", displayorder AS \"DisplayOrder\" FROM severitytypes ORDER BY displayorder, name" ); } );
		}
	}

	/// <summary>
	/// The units durations are given in (TimeUnitTypeId, Name, Minutes, DisplayOrder).
	/// </summary>
	public class TimeUnitTypes : DataAccess {
		public DataSet GetAllDataSet() {
			return Cache.GetDataSet( ConnectionString + "|timeunittypes", delegate { return GetDataSet( "SELECT timeunittypeid AS \"TimeUnitTypeId\", name AS \"Name\", minutes AS \"Minutes\", displayorder AS \"DisplayOrder\" FROM timeunittypes ORDER BY displayorder, name" ); } );
		}
	}
}
