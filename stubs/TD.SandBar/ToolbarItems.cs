// Stand-in for the toolbar items of the TD.SandBar toolbar library, which cannot be had here.
// Written from the members the tool window (005) uses; the items are drawn and clicked by the
// ToolBar stand-in beside this file.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
  /// <summary>
  /// Base of every toolbar and menu item. Changing a property that shows asks the owning toolbar
  /// to lay out and paint again.
  /// </summary>
  public abstract class ToolbarItemBase : Component
  {
    private int _imageIndex = -1;
    private bool _beginGroup = false;
    private string _toolTipText = "";
    private string _text = "";
    private bool _enabled = true;
    private bool _visible = true;
    private object _tag = null;
    internal ToolBar _toolBar = null;
    internal ToolbarItemBase _parentItem = null;

    public int ImageIndex { get { return _imageIndex; } set { _imageIndex = value; Changed(); } }
    public bool BeginGroup { get { return _beginGroup; } set { _beginGroup = value; Changed(); } }
    public string ToolTipText { get { return _toolTipText; } set { _toolTipText = value == null ? "" : value; Changed(); } }
    public string Text { get { return _text; } set { _text = value == null ? "" : value; Changed(); } }
    public bool Enabled { get { return _enabled; } set { _enabled = value; Changed(); } }
    public bool Visible { get { return _visible; } set { _visible = value; Changed(); } }
    public object Tag { get { return _tag; } set { _tag = value; } }

    /// <summary>
    /// The item's rectangle in the toolbar's client coordinates; empty while it is not shown.
    /// </summary>
    public Rectangle ButtonBounds { get { return _buttonBounds; } }
    internal Rectangle _buttonBounds = Rectangle.Empty;

    /// <summary>
    /// The toolbar the item sits on, directly or through the menus above it.
    /// </summary>
    internal ToolBar OwnerToolBar
    {
      get { return _toolBar != null ? _toolBar : (_parentItem != null ? _parentItem.OwnerToolBar : null); }
    }

    protected void Changed()
    {
      ToolBar tb = OwnerToolBar;
      if(tb != null)
      {
        tb.ItemChanged();
      }
    }
  }

  /// <summary>
  /// The items of a toolbar or of a menu; adding an item makes this list's owner its parent.
  /// </summary>
  public class ToolbarItemCollection : CollectionBase
  {
    private ToolBar _toolBar;
    private ToolbarItemBase _parentItem;

    internal ToolbarItemCollection(ToolBar toolBar, ToolbarItemBase parentItem)
    {
      _toolBar = toolBar;
      _parentItem = parentItem;
    }

    public int Add(ToolbarItemBase item) { return List.Add(item); }

    public void AddRange(ToolbarItemBase[] items)
    {
      foreach(ToolbarItemBase item in items)
      {
        List.Add(item);
      }
    }

    protected override void OnInsertComplete(int index, object value)
    {
      ToolbarItemBase item = (ToolbarItemBase)value;
      item._toolBar = _toolBar;
      item._parentItem = _parentItem;
      if(_toolBar != null)
      {
        _toolBar.ItemAdded(item);
      }
      Notify();
    }

    protected override void OnRemoveComplete(int index, object value)
    {
      ToolbarItemBase item = (ToolbarItemBase)value;
      item._toolBar = null;
      item._parentItem = null;
      if(_toolBar != null)
      {
        _toolBar.ItemRemoved(item);
      }
      Notify();
    }

    protected override void OnClear()
    {
      foreach(ToolbarItemBase item in InnerList)
      {
        item._toolBar = null;
        item._parentItem = null;
        if(_toolBar != null)
        {
          _toolBar.ItemRemoved(item);
        }
      }
    }

    protected override void OnClearComplete() { Notify(); }

    private void Notify()
    {
      ToolBar tb = _toolBar != null ? _toolBar : (_parentItem != null ? _parentItem.OwnerToolBar : null);
      if(tb != null)
      {
        tb.ItemChanged();
      }
    }
  }

  /// <summary>
  /// A push button; Checked draws it pressed.
  /// </summary>
  public class ButtonItem : ToolbarItemBase
  {
    private bool _checked = false;

    public bool Checked { get { return _checked; } set { _checked = value; Changed(); } }
  }

  /// <summary>
  /// A text item.
  /// </summary>
  public class LabelItem : ToolbarItemBase
  {
  }

  /// <summary>
  /// A menu entry, shown in the drop-down of a DropDownMenuItem; its own Items make a sub-menu.
  /// Choosing it raises Activate with the item as sender.
  /// </summary>
  public class MenuButtonItem : ToolbarItemBase
  {
    private bool _checked = false;
    private ToolbarItemCollection _items;

    public MenuButtonItem()
    {
      _items = new ToolbarItemCollection(null, this);
    }

    public MenuButtonItem(string text) : this()
    {
      Text = text;
    }

    public event EventHandler Activate;

    public bool Checked { get { return _checked; } set { _checked = value; } }

    public ToolbarItemCollection Items { get { return _items; } }

    public void PerformActivate()
    {
      if(Activate != null)
      {
        Activate(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// A toolbar button owning a menu of MenuButtonItems. A click raises the toolbar's ButtonClick;
  /// Show() opens the menu under the button.
  /// </summary>
  public class DropDownMenuItem : ToolbarItemBase
  {
    private ToolbarItemCollection _items;
    private ImageList _menuImageList = null;
    private ContextMenuStrip _menu = null;

    public DropDownMenuItem()
    {
      _items = new ToolbarItemCollection(null, this);
    }

    public ToolbarItemCollection Items { get { return _items; } }

    public ImageList MenuImageList { get { return _menuImageList; } set { _menuImageList = value; } }

    /// <summary>
    /// Opens the menu below the item on its toolbar (at the mouse when the item is not shown).
    /// </summary>
    public void Show()
    {
      ToolBar tb = OwnerToolBar;
      if(tb == null || !tb.IsHandleCreated)
      {
        return;
      }

      if(_menu != null)
      {
        _menu.Dispose();
      }
      _menu = new ContextMenuStrip();
      AddMenuItems(_menu.Items, _items);
      Point at = ButtonBounds.IsEmpty ? tb.PointToClient(Control.MousePosition) : new Point(ButtonBounds.Left, ButtonBounds.Bottom);
      _menu.Show(tb, at);
    }

    private void AddMenuItems(ToolStripItemCollection target, ToolbarItemCollection source)
    {
      foreach(ToolbarItemBase item in source)
      {
        if(!item.Visible)
        {
          continue;
        }
        if(item.BeginGroup && target.Count > 0)
        {
          target.Add(new ToolStripSeparator());
        }

        ToolStripMenuItem mi = new ToolStripMenuItem(item.Text);
        mi.Enabled = item.Enabled;
        if(_menuImageList != null && item.ImageIndex >= 0 && item.ImageIndex < _menuImageList.Images.Count)
        {
          mi.Image = _menuImageList.Images[item.ImageIndex];
        }

        MenuButtonItem mbi = item as MenuButtonItem;
        if(mbi != null)
        {
          mi.Checked = mbi.Checked;
          if(mbi.Items.Count > 0)
          {
            AddMenuItems(mi.DropDownItems, mbi.Items);
          }
          else
          {
            mi.Click += delegate { mbi.PerformActivate(); };
          }
        }
        target.Add(mi);
      }
    }
  }

  /// <summary>
  /// The space around a toolbar combo box; a class, so its fields can be set through the item.
  /// </summary>
  public class Padding
  {
    public int Left = 0;
    public int Top = 0;
    public int Right = 0;
    public int Bottom = 0;
  }

  /// <summary>
  /// A toolbar item holding a real ComboBox, which starts MinimumControlWidth wide.
  /// </summary>
  public class ComboBoxItem : ToolbarItemBase
  {
    private System.Windows.Forms.ComboBox _comboBox = new System.Windows.Forms.ComboBox();
    private int _minimumControlWidth = 0;
    private Padding _padding = new Padding();

    public System.Windows.Forms.ComboBox ComboBox { get { return _comboBox; } }

    public ComboBoxStyle DropDownStyle { get { return _comboBox.DropDownStyle; } set { _comboBox.DropDownStyle = value; } }

    public int MinimumControlWidth
    {
      get { return _minimumControlWidth; }
      set
      {
        _minimumControlWidth = value;
        _comboBox.Width = value;
        Changed();
      }
    }

    public Padding Padding { get { return _padding; } }
  }
}
