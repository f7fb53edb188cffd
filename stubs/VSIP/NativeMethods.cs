// Stand-in for Microsoft.VisualStudio.VSIP.NativeMethods.SetParent (the Win32 SetParent call),
// which has no user32 to call here: the child window's managed control is moved into the
// parent's managed control instead.
using System;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.VSIP
{
  public static class NativeMethods
  {
    /// <summary>
    /// Re-parents the control behind hWndChild into the control behind hWndNewParent and returns
    /// the old parent's handle (IntPtr.Zero when there was none or a handle is not a control).
    /// </summary>
    public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
    {
      Control child = Control.FromHandle(hWndChild);
      Control parent = Control.FromHandle(hWndNewParent);
      if(child == null || parent == null)
      {
        return IntPtr.Zero;
      }

      IntPtr old = child.Parent != null ? child.Parent.Handle : IntPtr.Zero;
      parent.Controls.Add(child);
      return old;
    }
  }
}
