using System;
using System.Data;
using System.Windows.Forms;

namespace Telrino.WinControls
{
  /// <summary>
  /// A combo box filled from a table: DataTextField is shown, DataIdField is the value. The text
  /// stays editable, so a caller can read a value that is not in the list.
  /// </summary>
  public class DataComboBox : ComboBox
  {
    private DataTable _dataTableSource = null;
    private string _dataTextField = "";
    private string _dataIdField = "";

    private class DataItem
    {
      public string Text;
      public int Value;

      public override string ToString()
      {
        return Text;
      }
    }

    public DataComboBox()
    {
    }

    public DataTable DataTableSource { set { _dataTableSource = value; } }
    public string DataTextField { set { _dataTextField = value; } }
    public string DataIdField { set { _dataIdField = value; } }

    /// <summary>
    /// Refills the list from DataTableSource, in table order.
    /// </summary>
    public void RefreshDataComboBox()
    {
      BeginUpdate();
      Items.Clear();
      if(_dataTableSource != null)
      {
        foreach(DataRow dr in _dataTableSource.Rows)
        {
          DataItem item = new DataItem();
          item.Text = dr[_dataTextField].ToString();
          item.Value = Convert.ToInt32(dr[_dataIdField]);
          Items.Add(item);
        }
      }
      EndUpdate();
    }

    /// <summary>
    /// The id of the selected entry; 0 when none is selected.
    /// </summary>
    public int GetSelectedItemValue()
    {
      DataItem item = SelectedItem as DataItem;
      return item != null ? item.Value : 0;
    }

    /// <summary>
    /// Selects the entry with the given id; leaves the selection alone when there is none.
    /// </summary>
    public void SelectItemByValue(int value)
    {
      for(int i = 0; i < Items.Count; i++)
      {
        DataItem item = Items[i] as DataItem;
        if(item != null && item.Value == value)
        {
          SelectedIndex = i;
          return;
        }
      }
    }
  }
}
