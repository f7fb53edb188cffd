using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;

namespace Telrino.OnTimeVSNet
{
  public partial class OnTimeVSNetControl
  {
    #region list view fill

    /// <summary>
    /// Runs on _itemThread once FillItemsThreaded has rebuilt _items. The list is cleared, then
    /// the rows are added in the user's sort order (SortString, "" = table order), and the row of
    /// the selected item is selected again. Every list change is pushed to the UI thread with
    /// Invoke; AddItemToListView drops the rows once a newer fill has replaced this thread.
    /// </summary>
    private void RefreshListView()
    {
      if(_currentUser == null || _items == null)
      {
        return;
      }

      Invoke(new ItemsListViewItemsClearInvoker(ItemsListViewItemsClear));

      DataRow[] rows;
      lock(_items)
      {
        rows = _items.Tables[0].Select("", _currentUser.Settings.AddInSettings.SortString);
      }

      string threadName = Thread.CurrentThread.Name;
      foreach(DataRow dr in rows)
      {
        bool isSelected = (int)dr["ItemId"] == _selectedItemId && (Items.ItemTypes)(int)dr["ItemType"] == _selectedItemType;
        // The cell array is sized on the UI thread, where the column settings change.
        Invoke(new MethodInvoker(delegate { AddItemToListView(dr, isSelected, new string[_gridSettings.ColumnSettings.Count], threadName); }));
      }

      Invoke(new UpdateInvoker(ItemsListViewUpdate));
    }

    private void ItemsListViewItemsClear()
    {
      itemsListView.Items.Clear();
    }

    /// <summary>
    /// Repaints the list once all rows are in.
    /// </summary>
    private void ItemsListViewUpdate()
    {
      itemsListView.Refresh();
    }

    /// <summary>
    /// Runs FillItemsThreaded on _itemThread. A newer fill aborts it; an abort that lands inside a
    /// DataRow assignment comes out wrapped in the DataSet's ArgumentException, which would end the
    /// process, so it ends only this thread, as the abort meant.
    /// </summary>
    private void FillItemsThreadedUntilAborted()
    {
      try
      {
        FillItemsThreaded();
      }
      catch(ArgumentException) when((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
      {
      }
    }

    #endregion
  }
}
