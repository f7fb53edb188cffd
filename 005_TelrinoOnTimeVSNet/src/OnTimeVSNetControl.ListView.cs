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
    /// A worker thread's body. On Mono an Abort that lands while System.Data stores a value reaches
    /// the thread as an exception wrapping the ThreadAbortException, which would end the process;
    /// here it ends the thread, as the abort itself does.
    /// </summary>
    private static ThreadStart Abortable(ThreadStart body)
    {
      return delegate
      {
        try
        {
          body();
        }
        catch(Exception e) when (e.InnerException is ThreadAbortException)
        {
        }
      };
    }

    #endregion
  }
}
