using System;
using System.Windows.Forms;

namespace Telrino.OnTimeWinControls
{
	/// <summary>
	/// Control for choosing fields. The programs take this type's assembly to find the shared
	/// OnTimeWinControls strings embedded beside it.
	/// </summary>
	public class FieldSelectionControl : System.Windows.Forms.UserControl
	{
	}
}
