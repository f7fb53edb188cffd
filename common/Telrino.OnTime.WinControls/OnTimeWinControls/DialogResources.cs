using System.Resources;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// The texts of the tool window's dialogs and checks (Dialogs.resx).
	/// </summary>
	internal sealed class DialogResources {
		private DialogResources() {
		}

		internal static readonly ResourceManager Manager = new ResourceManager( "Telrino.OnTimeWinControls.Dialogs", typeof(DialogResources).Assembly );
	}
}
