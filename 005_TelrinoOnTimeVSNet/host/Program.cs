using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Telrino.OnTimeVSNet.Host
{
  /// <summary>
  /// Does Visual Studio's part for the tool window and no more: creates the control, gives it
  /// its site, lets it create its pane window inside a host form, and closes the pane when the
  /// form closes.
  /// </summary>
  public class Program
  {
    [STAThread]
    public static void Main(string[] args)
    {
      OnTimeVSNetControl control = new OnTimeVSNetControl();
      IVsWindowPane pane = control;
      pane.SetSite(null);

      Form form = new Form();
      form.Text = "Tool window host";
      form.ClientSize = new Size(1100, 480);
      form.Shown += delegate
      {
        IntPtr hwnd;
        pane.CreatePaneWindow(form.Handle, 0, 0, form.ClientSize.Width, form.ClientSize.Height, out hwnd);
        control.Dock = DockStyle.Fill;
      };
      form.FormClosing += delegate
      {
        pane.ClosePane();
      };

      Application.Run(form);
    }
  }
}
