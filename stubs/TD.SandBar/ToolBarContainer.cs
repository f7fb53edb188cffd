// Stand-in for the docking pieces of the TD.SandBar toolbar library (ToolBarContainer,
// SandBarManager, renderers), which cannot be had here. Toolbars do not move between docks here:
// a container is a docked panel whose toolbars stretch to its width.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
  /// <summary>
  /// The colours a toolbar is drawn with.
  /// </summary>
  public abstract class RendererBase
  {
    public Color BackgroundColor = SystemColors.Control;
    public Color HighlightColor = SystemColors.ControlLight;
    public Color CheckedColor = SystemColors.ControlLightLight;
    public Color BorderColor = SystemColors.Highlight;
  }

  /// <summary>
  /// Office XP look: a light background with blue-bordered hot and checked buttons.
  /// </summary>
  public class Office2002Renderer : RendererBase
  {
    public Office2002Renderer()
    {
      BackgroundColor = Color.FromArgb(239, 237, 222);
      HighlightColor = Color.FromArgb(193, 210, 238);
      CheckedColor = Color.FromArgb(225, 230, 232);
      BorderColor = Color.FromArgb(49, 106, 197);
    }
  }

  /// <summary>
  /// Ties the containers of one window together.
  /// </summary>
  public class SandBarManager : Component
  {
    private Form _ownerForm = null;
    private RendererBase _renderer = new Office2002Renderer();

    public Form OwnerForm { get { return _ownerForm; } set { _ownerForm = value; } }

    public RendererBase Renderer { get { return _renderer; } set { _renderer = value; } }
  }

  /// <summary>
  /// A docked strip holding toolbars; its height (or width) follows the toolbars in it.
  /// </summary>
  public class ToolBarContainer : Control
  {
    private SandBarManager _manager = null;

    public Guid Guid { get; set; }

    public SandBarManager Manager { get { return _manager; } set { _manager = value; } }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      foreach(Control c in Controls)
      {
        ToolBar tb = c as ToolBar;
        if(tb != null && tb.Width != ClientSize.Width - tb.Left)
        {
          tb.LayoutItems();
        }
      }
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
      if(_manager != null && _manager.Renderer != null)
      {
        e.Graphics.Clear(_manager.Renderer.BackgroundColor);
      }
      else
      {
        base.OnPaintBackground(e);
      }
    }
  }
}
