using System;
using System.Windows.Forms;

namespace Telrino.WinControls
{
  /// <summary>
  /// A list view whose column widths and display order can be read back, so a caller can save
  /// them with its grid settings.
  /// </summary>
  public class ColumnOrderListView : ListView
  {
    public ColumnOrderListView()
    {
    }

    /// <summary>
    /// The width of each column, in column-index order.
    /// </summary>
    public int[] GetColumnWidths()
    {
      int[] widths = new int[Columns.Count];
      for(int i = 0; i < Columns.Count; i++)
      {
        widths[i] = Columns[i].Width;
      }
      return widths;
    }

    /// <summary>
    /// The display position of each column, in column-index order; null when there are no
    /// columns.
    /// </summary>
    public int[] GetColumnOrders()
    {
      if(Columns.Count == 0)
      {
        return null;
      }

      int[] orders = new int[Columns.Count];
      for(int i = 0; i < Columns.Count; i++)
      {
        orders[i] = Columns[i].DisplayIndex;
      }
      return orders;
    }

    /// <summary>
    /// Repaints one item. An index outside the list (e.g. -1 for an item never added) is ignored.
    /// </summary>
    public void UpdateItem(int index)
    {
      if(index >= 0 && index < Items.Count && IsHandleCreated)
      {
        Invalidate(GetItemRect(index));
      }
    }
  }
}
