// Stand-in for the ToolBar of the TD.SandBar toolbar library, which cannot be had here.
// Written from the members the tool window (005) uses, drawn with plain WinForms: items are laid
// out left to right (wrapping when the width runs out), an item whose image is missing shows its
// tooltip text, and a click on an enabled button raises ButtonClick.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
  public class ToolBarItemEventArgs : EventArgs
  {
    private ToolbarItemBase _item;

    public ToolBarItemEventArgs(ToolbarItemBase item)
    {
      _item = item;
    }

    public ToolbarItemBase Item { get { return _item; } }
  }

  public class ToolBar : Control
  {
    public delegate void ButtonClickEventHandler(object sender, ToolBarItemEventArgs e);

    public event ButtonClickEventHandler ButtonClick;

    private const int RowHeight = 24;
    private const int ImageButtonWidth = 23;
    private const int GroupGap = 6;

    private ToolbarItemCollection _items;
    private ImageList _imageList = null;
    private RendererBase _renderer = new Office2002Renderer();
    private ToolbarItemBase _hotItem = null;
    private bool _layoutPending = false;

    public ToolBar()
    {
      _items = new ToolbarItemCollection(this, null);
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
      Height = RowHeight + 2;
    }

    /// <summary>
    /// These four settings are only stored and nothing in this stub reads them, so the toolbar
    /// can't be dragged, closed or torn off, unlike SandBar's ToolBar, where they govern those
    /// actions.
    /// </summary>
    public bool Closable { get; set; }
    public Guid Guid { get; set; }
    public bool Movable { get; set; }
    public bool ShowShortcutsInToolTips { get; set; }
    public bool Tearable { get; set; }

    public ToolbarItemCollection Items { get { return _items; } }

    public ImageList ImageList { get { return _imageList; } set { _imageList = value; ItemChanged(); } }

    public RendererBase Renderer { get { return _renderer; } set { _renderer = value == null ? new Office2002Renderer() : value; Invalidate(); } }

    /// <summary>
    /// Raises ButtonClick for an item on this toolbar, as a mouse click on it does.
    /// </summary>
    public void PerformClick(ToolbarItemBase item)
    {
      if(ButtonClick != null)
      {
        ButtonClick(this, new ToolBarItemEventArgs(item));
      }
    }

    #region items

    internal void ItemAdded(ToolbarItemBase item)
    {
      ComboBoxItem cbi = item as ComboBoxItem;
      if(cbi != null && !Controls.Contains(cbi.ComboBox))
      {
        Controls.Add(cbi.ComboBox);
      }
    }

    internal void ItemRemoved(ToolbarItemBase item)
    {
      ComboBoxItem cbi = item as ComboBoxItem;
      if(cbi != null && Controls.Contains(cbi.ComboBox))
      {
        Controls.Remove(cbi.ComboBox);
      }
    }

    /// <summary>
    /// Items may change on any thread; the layout is always done on the toolbar's own thread.
    /// </summary>
    internal void ItemChanged()
    {
      if(IsHandleCreated && InvokeRequired)
      {
        if(!_layoutPending)
        {
          _layoutPending = true;
          BeginInvoke(new MethodInvoker(LayoutItems));
        }
      }
      else
      {
        LayoutItems();
      }
    }

    private Image GetImage(ToolbarItemBase item)
    {
      if(_imageList != null && item.ImageIndex >= 0 && item.ImageIndex < _imageList.Images.Count)
      {
        return _imageList.Images[item.ImageIndex];
      }
      return null;
    }

    /// <summary>
    /// The text shown for an item without an image: its tooltip, else its text.
    /// </summary>
    private string GetCaption(ToolbarItemBase item)
    {
      // No hover tooltip is ever shown in this stub, unlike SandBar's ToolBar; ToolTipText instead
      // becomes the drawn caption of an item without an image.
      if(item is LabelItem || item.ToolTipText == "")
      {
        return item.Text;
      }
      return item.ToolTipText;
    }

    private int MeasureItem(ToolbarItemBase item)
    {
      ComboBoxItem cbi = item as ComboBoxItem;
      if(cbi != null)
      {
        return cbi.Padding.Left + cbi.ComboBox.Width + cbi.Padding.Right;
      }

      int width;
      if(!(item is LabelItem) && GetImage(item) != null)
      {
        width = ImageButtonWidth;
      }
      else
      {
        width = TextRenderer.MeasureText(GetCaption(item), Font).Width + 8;
      }
      if(item is DropDownMenuItem)
      {
        width += 10;
      }
      return width;
    }

    /// <summary>
    /// Gives every visible item its ButtonBounds and places the combo boxes. In a
    /// ToolBarContainer the toolbar grows by whole rows when its items do not fit in one;
    /// elsewhere it keeps one row and narrows the text buttons (their text then ends in "...").
    /// </summary>
    public void LayoutItems()
    {
      _layoutPending = false;
      bool wrap = Parent is ToolBarContainer;
      int maxWidth = wrap ? Math.Max(Parent.ClientSize.Width - Left, 50) : Math.Max(Width, 50);
      float scale = 1;
      if(!wrap)
      {
        int total = 2;
        int textWidth = 0;
        foreach(ToolbarItemBase item in _items)
        {
          if(item.Visible)
          {
            int w = MeasureItem(item);
            total += w + 1 + (item.BeginGroup ? GroupGap : 0);
            if(!(item is ComboBoxItem) && (item is LabelItem || GetImage(item) == null))
            {
              textWidth += w;
            }
          }
        }
        if(total > maxWidth && textWidth > 0)
        {
          scale = Math.Max(0, textWidth - (total - maxWidth)) / (float)textWidth;
        }
      }
      int x = 2;
      int y = 1;
      foreach(ToolbarItemBase item in _items)
      {
        ComboBoxItem cbi = item as ComboBoxItem;
        if(!item.Visible)
        {
          item._buttonBounds = Rectangle.Empty;
          if(cbi != null)
          {
            cbi.ComboBox.Visible = false;
          }
          continue;
        }

        int width = MeasureItem(item);
        if(scale < 1 && cbi == null && (item is LabelItem || GetImage(item) == null))
        {
          width = (int)(width * scale);
        }
        if(item.BeginGroup && x > 2)
        {
          x += GroupGap;
        }
        if(wrap && x + width > maxWidth && x > 2)
        {
          x = 2;
          y += RowHeight;
        }
        item._buttonBounds = new Rectangle(x, y, width, RowHeight - 2);
        if(cbi != null)
        {
          cbi.ComboBox.Location = new Point(x + cbi.Padding.Left, y + Math.Max(0, (RowHeight - 2 - cbi.ComboBox.Height) / 2));
          cbi.ComboBox.Enabled = cbi.Enabled;
          cbi.ComboBox.Visible = true;
        }
        x += width + 1;
      }

      int height = y + RowHeight + 1;
      if(wrap)
      {
        Size = new Size(maxWidth, height);
        Parent.Height = Bottom;
      }
      else if(Height < height)
      {
        Height = height;
      }
      Invalidate();
    }

    #endregion

    #region drawing and mouse

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      g.Clear(_renderer.BackgroundColor);

      foreach(ToolbarItemBase item in _items)
      {
        Rectangle r = item.ButtonBounds;
        if(!item.Visible || r.IsEmpty || item is ComboBoxItem)
        {
          continue;
        }

        if(item.BeginGroup && r.Left > 2)
        {
          int sx = r.Left - GroupGap / 2 - 1;
          g.DrawLine(SystemPens.ControlDark, sx, r.Top + 3, sx, r.Bottom - 3);
        }

        ButtonItem bi = item as ButtonItem;
        bool pressed = bi != null && bi.Checked;
        if(!(item is LabelItem) && item.Enabled && (item == _hotItem || pressed))
        {
          using(Brush b = new SolidBrush(pressed ? _renderer.CheckedColor : _renderer.HighlightColor))
          {
            g.FillRectangle(b, r);
          }
          using(Pen p = new Pen(_renderer.BorderColor))
          {
            g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
          }
        }

        Image image = item is LabelItem ? null : GetImage(item);
        int contentRight = item is DropDownMenuItem ? r.Right - 10 : r.Right;
        if(image != null)
        {
          Rectangle ir = new Rectangle(r.Left + (contentRight - r.Left - 16) / 2, r.Top + (r.Height - 16) / 2, 16, 16);
          if(item.Enabled)
          {
            g.DrawImage(image, ir);
          }
          else
          {
            ControlPaint.DrawImageDisabled(g, image, ir.X, ir.Y, _renderer.BackgroundColor);
          }
        }
        else
        {
          Rectangle tr = new Rectangle(r.Left + 2, r.Top, contentRight - r.Left - 4, r.Height);
          string caption = GetCaption(item);
          TextFormatFlags align = TextRenderer.MeasureText(caption, Font).Width > tr.Width ? TextFormatFlags.Left : TextFormatFlags.HorizontalCenter;
          TextRenderer.DrawText(g, caption, Font, tr, item.Enabled ? ForeColor : SystemColors.GrayText,
            align | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        }

        if(item is DropDownMenuItem)
        {
          int ax = r.Right - 8;
          int ay = r.Top + r.Height / 2 - 1;
          Brush ab = item.Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText;
          g.FillPolygon(ab, new Point[] { new Point(ax, ay), new Point(ax + 5, ay), new Point(ax + 2, ay + 3) });
        }
      }
    }

    private ToolbarItemBase ItemAt(int x, int y)
    {
      foreach(ToolbarItemBase item in _items)
      {
        if(item.Visible && item.ButtonBounds.Contains(x, y))
        {
          return item;
        }
      }
      return null;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      ToolbarItemBase item = ItemAt(e.X, e.Y);
      if(item != _hotItem)
      {
        _hotItem = item;
        Invalidate();
      }
      base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      _hotItem = null;
      Invalidate();
      base.OnMouseLeave(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if(e.Button != MouseButtons.Left)
      {
        return;
      }
      ToolbarItemBase item = ItemAt(e.X, e.Y);
      if(item != null && item.Enabled && (item is ButtonItem || item is DropDownMenuItem))
      {
        _hotItem = null;
        Invalidate();
        PerformClick(item);
      }
    }

    protected override void OnFontChanged(EventArgs e)
    {
      base.OnFontChanged(e);
      LayoutItems();
    }

    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      LayoutItems();
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      LayoutItems();
    }

    #endregion
  }
}
