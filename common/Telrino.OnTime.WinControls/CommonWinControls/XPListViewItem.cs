using System;
using System.Windows.Forms;

namespace Telrino.Common.WinControls
{
  /// <summary>
  /// A list view row built from its cell texts.
  /// </summary>
  public class XPListViewItem : ListViewItem
  {
    public XPListViewItem(string[] subItems) : base(subItems)
    {
    }
  }
}
