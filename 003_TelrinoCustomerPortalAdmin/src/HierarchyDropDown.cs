namespace Telrino.WebControls
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Drop-down list showing the rows of a table as an indented tree: each row's children (rows whose
	/// parent field holds its id) follow it one level deeper, starting at the rows whose parent is 0.
	/// The optional root item has the value "0". No item is selected by binding.
	/// </summary>
	public class HierarchyDropDown : DropDownList
	{
		private DataTable	_dataTableSource	= null;
		private string		_dataIdField		= "";
		private string		_dataParentField	= "";
		private string		_rootItemText		= "";
		private bool		_showRootItem		= false;

		public DataTable DataTableSource
		{
			set { _dataTableSource = value; }
		}

		public string DataIdField
		{
			set { _dataIdField = value; }
		}

		public string DataParentField
		{
			set { _dataParentField = value; }
		}

		public string RootItemText
		{
			set { _rootItemText = value; }
		}

		public bool ShowRootItem
		{
			set { _showRootItem = value; }
		}

		/// <summary>
		/// Fills the items from DataTableSource; without one the list binds as a plain DropDownList.
		/// </summary>
		public override void DataBind()
		{
			if ( _dataTableSource == null )
			{
				base.DataBind();
				return;
			}

			OnDataBinding(EventArgs.Empty);
			Items.Clear();
			if ( _showRootItem )
			{
				Items.Add(new ListItem(_rootItemText, "0"));
			}
			AddChildren("0", 0);
		}

		private void AddChildren(string parentId, int level)
		{
			foreach ( DataRow dr in _dataTableSource.Rows )
			{
				if ( dr.RowState == DataRowState.Deleted || dr[_dataParentField].ToString() != parentId )
				{
					continue;
				}
				string id = dr[_dataIdField].ToString();
				Items.Add(new ListItem(new string('\u00a0', level * 3) + dr[DataTextField].ToString(), id));
				AddChildren(id, level + 1);
			}
		}
	}
}
