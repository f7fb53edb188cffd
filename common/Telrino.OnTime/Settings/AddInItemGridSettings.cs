using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace Telrino.OnTime.Settings {
	/// <summary>
	/// The columns of the tool window's item grid (ColumnSettings, ColumnSetting items), kept as
	/// an XML string in AddInSettings.ItemGridSettings. The grid's columns are built in the order
	/// of ColumnSettings, and widths and display positions read back from the grid are given in
	/// that same order.
	/// </summary>
	public class AddInItemGridSettings {

		#region Private Members

		private ArrayList _columnSettings = new ArrayList();

		#endregion

		#region Constructor

		public AddInItemGridSettings() {
		}

		#endregion

		#region Properties

		/// <summary>
		/// The ColumnSetting items.
		/// </summary>
		public ArrayList ColumnSettings {
			get { return this._columnSettings; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// The columns of a user who has not chosen any: Id, name, project, assignee, status,
		/// workflow step, priority, due date and category show; the other Items columns are there
		/// hidden.
		/// </summary>
		public static ArrayList GetDefaultColumnSettings() {
			ArrayList list = new ArrayList();
			list.Add( new ColumnSetting( "ItemId", "ItemId", "gridHeader_ItemId", "", true, 50, 0 ) );
			list.Add( new ColumnSetting( "Name", "Name", "gridHeader_Name", "", true, 250, 1 ) );
			list.Add( new ColumnSetting( "ProjectName", "ProjectName", "gridHeader_ProjectName", "", true, 120, 2 ) );
			list.Add( new ColumnSetting( "AssignedToName", "AssignedToName", "gridHeader_AssignedToName", "", true, 120, 3 ) );
			list.Add( new ColumnSetting( "ReportedByName", "ReportedByName", "gridHeader_ReportedByName", "", false, 120, 4 ) );
			list.Add( new ColumnSetting( "Status", "StatusDisplayOrder", "gridHeader_Status", "", true, 80, 5 ) );
			list.Add( new ColumnSetting( "WorkflowStepName", "WorkflowStep", "gridHeader_WorkflowStepName", "", true, 100, 6 ) );
			list.Add( new ColumnSetting( "Priority", "PriorityDisplayOrder", "gridHeader_Priority", "", true, 80, 7 ) );
			list.Add( new ColumnSetting( "Severity", "SeverityDisplayOrder", "gridHeader_Severity", "", false, 80, 8 ) );
			list.Add( new ColumnSetting( "PercentComplete", "PercentComplete", "gridHeader_PercentComplete", "{0}%", false, 60, 9 ) );
			list.Add( new ColumnSetting( "EstimatedDuration", "DurationMinutes", "gridHeader_EstimatedDuration", "", false, 80, 10 ) );
			list.Add( new ColumnSetting( "ActualDuration", "ActualMinutes", "gridHeader_ActualDuration", "", false, 80, 11 ) );
			list.Add( new ColumnSetting( "BuildNumber", "BuildNumber", "gridHeader_BuildNumber", "", false, 80, 12 ) );
			list.Add( new ColumnSetting( "BuildNumberOfFix", "BuildNumberOfFix", "gridHeader_BuildNumberOfFix", "", false, 80, 13 ) );
			list.Add( new ColumnSetting( "DateFound", "DateFound", "gridHeader_DateFound", "{0:d}", false, 80, 14 ) );
			list.Add( new ColumnSetting( "DateFixed", "DateFixed", "gridHeader_DateFixed", "{0:d}", false, 80, 15 ) );
			list.Add( new ColumnSetting( "StartDate", "StartDate", "gridHeader_StartDate", "{0:d}", false, 80, 16 ) );
			list.Add( new ColumnSetting( "DueDate", "DueDate", "gridHeader_DueDate", "{0:d}", true, 80, 17 ) );
			list.Add( new ColumnSetting( "CompletionDate", "CompletionDate", "gridHeader_CompletionDate", "{0:d}", false, 80, 18 ) );
			list.Add( new ColumnSetting( "LastModifiedDate", "LastModifiedDate", "gridHeader_LastModifiedDate", "{0:d}", false, 80, 19 ) );
			list.Add( new ColumnSetting( "Category", "CategoryDisplayOrder", "gridHeader_Category", "", true, 100, 20 ) );
			list.Add( new ColumnSetting( "IsCompleted", "IsCompleted", "gridHeader_IsCompleted", "", false, 60, 21 ) );
			list.Add( new ColumnSetting( "IsPublic", "IsPublic", "gridHeader_IsPublic", "", false, 60, 22 ) );
			list.Add( new ColumnSetting( "RelatedItem", "RelatedItem", "gridHeader_RelatedItem", "", false, 100, 23 ) );
			return list;
		}

		/// <summary>
		/// Takes the columns of a GetSettings string; "" or an unreadable string gives the default
		/// columns. When the string names the same columns as held now, only their values change
		/// and the order stays, because a grid built from this order is still showing; otherwise
		/// the columns are replaced and put in display order.
		/// </summary>
		public void SetSettings( string settings ) {
			ArrayList list = null;
			if( !string.IsNullOrEmpty( settings ) ) {
				try {
					ColumnSetting[] columns = (ColumnSetting[])new XmlSerializer( typeof(ColumnSetting[]) ).Deserialize( new StringReader( settings ) );
					list = new ArrayList( columns );
				}
				catch( InvalidOperationException ) {
				}
			}
			if( list == null || list.Count == 0 ) {
				list = GetDefaultColumnSettings();
			}

			if( SameColumns( list ) ) {
				foreach( ColumnSetting cs in this._columnSettings ) {
					ColumnSetting from = Find( list, cs.DataFieldName );
					cs.DataSortName = from.DataSortName;
					cs.HeaderName = from.HeaderName;
					cs.HeaderNameIsResource = from.HeaderNameIsResource;
					cs.FormatString = from.FormatString ?? "";
					cs.IsVisible = from.IsVisible;
					cs.Size = from.Size;
					cs.DisplayOrder = from.DisplayOrder;
				}
			}
			else {
				foreach( ColumnSetting cs in list ) {
					if( cs.FormatString == null ) {
						cs.FormatString = "";
					}
				}
				list.Sort();
				this._columnSettings = list;
			}
		}

		/// <summary>
		/// The columns as an XML string for AddInSettings.ItemGridSettings.
		/// </summary>
		public string GetSettings() {
			StringWriter writer = new StringWriter();
			new XmlSerializer( typeof(ColumnSetting[]) ).Serialize( writer, (ColumnSetting[])this._columnSettings.ToArray( typeof(ColumnSetting) ) );
			return writer.ToString();
		}

		/// <summary>
		/// The grid's column widths, in ColumnSettings order. Hidden columns (width 0 in the grid)
		/// keep their width for when they show again.
		/// </summary>
		public void SetColumnWidths( int[] widths ) {
			for( int i = 0; i < widths.Length && i < this._columnSettings.Count; i++ ) {
				ColumnSetting cs = (ColumnSetting)this._columnSettings[i];
				if( cs.IsVisible ) {
					cs.Size = widths[i];
				}
			}
		}

		/// <summary>
		/// The grid's display position of each column, in ColumnSettings order.
		/// </summary>
		public void SetColumnOrder( int[] orders ) {
			for( int i = 0; i < orders.Length && i < this._columnSettings.Count; i++ ) {
				( (ColumnSetting)this._columnSettings[i] ).DisplayOrder = orders[i];
			}
		}

		private bool SameColumns( ArrayList list ) {
			if( list.Count != this._columnSettings.Count ) {
				return false;
			}
			foreach( ColumnSetting cs in this._columnSettings ) {
				if( Find( list, cs.DataFieldName ) == null ) {
					return false;
				}
			}
			return true;
		}

		private static ColumnSetting Find( ArrayList list, string dataFieldName ) {
			foreach( ColumnSetting cs in list ) {
				if( cs.DataFieldName == dataFieldName ) {
					return cs;
				}
			}
			return null;
		}

		#endregion
	}
}
