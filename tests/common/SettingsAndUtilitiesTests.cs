/*
 * Covers saving and loading AppSettings, Utils.LocalizeControls against the web configuration
 * tool's resources, and Security's hashing and reversible encryption. Each settings test uses a
 * path under the temp folder made unique with a new GUID, so runs never share files.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Telrino.Common.Utilities;
using Telrino.OnTime.Settings;
using Xunit;

namespace Telrino.Tests.Common {
	/// <summary>
	/// AppSettings' file, LocalizeControls and Security.
	/// </summary>
	public class SettingsAndUtilitiesTests {

		[Fact]
		public void MissingSettingsFileGivesDefaults() {
			// The folder in this path does not exist, so loading must fall back to the defaults
			// instead of throwing.
			AppSettings settings = AppSettings.Deserialize( Path.Combine( Path.GetTempPath(), Guid.NewGuid() + "\\ontime.config" ) );
			Assert.Equal( "", settings.ConString );
			Assert.True( settings.ShowLoginInfo );
			Assert.True( settings.EnableDataCache );
		}

		[Fact]
		public void SettingsRoundTripThroughTheFile() {
			// The N format gives the GUID's 32 hex digits without hyphens.
			string dir = Path.Combine( Path.GetTempPath(), "ontime_settings_" + Guid.NewGuid().ToString( "N" ) );
			try {
				AppSettings settings = new AppSettings();
				settings.ConString = "Host=127.0.0.1;Database=x";
				settings.ShowLoginInfo = false;
				settings.EnableDataCache = false;
				// The folder does not exist yet; the file check below shows that Serialize creates
				// it.
				settings.Serialize( dir + "\\ontime.config" );
				Assert.True( File.Exists( Path.Combine( dir, "ontime.config" ) ) );

				AppSettings read = AppSettings.Deserialize( dir + "\\ontime.config" );
				Assert.Equal( "Host=127.0.0.1;Database=x", read.ConString );
				Assert.False( read.ShowLoginInfo );
				Assert.False( read.EnableDataCache );
			}
			finally {
				// Deleting recursively removes the written file together with the folder.
				Directory.Delete( dir, true );
			}
		}

		[Fact]
		public void LocalizeControlsReplacesPrefixedTextsOfRootAndNestedChildren() {
			// The resource base name inside the tool's assembly, where the texts below are looked
			// up.
			ResourceManager rm = new ResourceManager( "Telrino.OnTimeWebConfig.OnTimeWebConfig", typeof(Telrino.OnTimeWebConfig.mainForm).Assembly );
			using( Form form = new Form() ) {
				GroupBox group = new GroupBox();
				Button inner = new Button();
				Label plain = new Label();
				Label unknown = new Label();
				form.Text = "res_webConfig_Title";
				group.Text = "res_webConfig_LocationGroup";
				inner.Text = "res_webConfig_Browse";
				// Only texts that start with the prefix are replaced, and a prefixed text with no
				// matching resource keeps its text, as the last two asserts show.
				plain.Text = "webConfig_Exit";
				unknown.Text = "res_noSuchKey";
				// The button sits inside the group, so only descent into child controls reaches
				// it.
				group.Controls.Add( inner );
				form.Controls.AddRange( new Control[] { group, plain, unknown } );

				Utils.LocalizeControls( form, rm, "res_" );

				Assert.Equal( "Web Site Configuration", form.Text );
				Assert.Equal( "Web site folder", group.Text );
				Assert.Equal( "Browse...", inner.Text );
				Assert.Equal( "webConfig_Exit", plain.Text );
				Assert.Equal( "res_noSuchKey", unknown.Text );
			}
		}

		[Fact]
		public void HashIsOneWayAndStable() {
			string hash = Security.ComputeHash( "secret" );
			Assert.Equal( hash, Security.ComputeHash( "secret" ) );
			Assert.NotEqual( hash, Security.ComputeHash( "Secret" ) );
			// The hash must not contain the input in clear text.
			Assert.DoesNotContain( "secret", hash );
		}

		[Fact]
		public void EncryptionIsReversible() {
			// The non-ASCII character checks that the text survives encryption and decryption
			// intact.
			string encrypted = Security.EncryptString( "pass wört" );
			Assert.NotEqual( "pass wört", encrypted );
			Assert.Equal( "pass wört", Security.DecryptString( encrypted ) );
		}
	}
}
