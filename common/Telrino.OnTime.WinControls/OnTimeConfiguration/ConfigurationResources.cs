using System.Resources;

namespace Telrino.OnTimeConfiguration {
	/// <summary>
	/// The texts of the configuration dialogs (OnTimeConfiguration.resx).
	/// </summary>
	internal sealed class ConfigurationResources {
		private ConfigurationResources() {
		}

		internal static readonly ResourceManager Manager = new ResourceManager( "Telrino.OnTimeConfiguration.OnTimeConfiguration", typeof(ConfigurationResources).Assembly );
	}
}
