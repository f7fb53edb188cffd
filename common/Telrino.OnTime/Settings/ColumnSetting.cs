using System;

namespace Telrino.OnTime.Settings {
	/// <summary>
	/// One column of the tool window's item grid: the Items column it shows and sorts by, its
	/// header (a resource key of DataTools.GetResourceManager() when HeaderNameIsResource), a
	/// String.Format pattern ("" = the value's own text), whether it shows, its width and its
	/// place. Columns sort by DisplayOrder.
	/// </summary>
	[Serializable]
	public class ColumnSetting : IComparable {

		#region Constructor

		public ColumnSetting() {
			this.DataFieldName = "";
			this.DataSortName = "";
			this.HeaderName = "";
			this.FormatString = "";
			this.IsVisible = true;
			this.Size = 100;
		}

		public ColumnSetting( string dataFieldName, string dataSortName, string headerName, string formatString, bool isVisible, int size, int displayOrder ) {
			this.DataFieldName = dataFieldName;
			this.DataSortName = dataSortName;
			this.HeaderName = headerName;
			this.HeaderNameIsResource = true;
			this.FormatString = formatString;
			this.IsVisible = isVisible;
			this.Size = size;
			this.DisplayOrder = displayOrder;
		}

		#endregion

		#region Properties

		public string DataFieldName { get; set; }
		public string DataSortName { get; set; }
		public string HeaderName { get; set; }
		public bool HeaderNameIsResource { get; set; }
		public string FormatString { get; set; }
		public bool IsVisible { get; set; }
		public int Size { get; set; }
		public int DisplayOrder { get; set; }

		#endregion

		#region Methods

		public int CompareTo( object obj ) {
			return this.DisplayOrder.CompareTo( ( (ColumnSetting)obj ).DisplayOrder );
		}

		#endregion
	}
}
