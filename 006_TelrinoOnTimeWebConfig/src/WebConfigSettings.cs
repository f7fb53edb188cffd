/*
 * Keeps, per application key, the folder where each web application is installed, and stores that
 * map as XML in WebConfigSettings.config in the running program's base directory. GetInstallPath
 * and SetInstallPath scan the WebInstallPaths list for an exact key match. Deserialize reads the
 * file; if reading or parsing throws, it traces the message and returns a fresh object seeded with
 * four default entries. Serialize writes the whole object back to the same file, so callers
 * deserialize, change a path, then serialize.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Collections;

namespace Telrino.OnTimeWebConfig
{
	/// <summary>
	/// Summary description for WebConfigSettings.
	/// </summary>
	public class WebConfigSettings
	{
		/// <summary>
		/// Single path kept as its own XML element beside the list; the constructor gives it a
		/// default folder, which a loaded file then replaces.
		/// </summary>
		[XmlElement()]
		public string WebInstallPath; // Obsolete, for backward compatibility only

		/// <summary>
		/// Items are written as InstallPath elements, and the foreach loops below cast every item
		/// to InstallPath.
		/// </summary>
		[XmlElement(typeof(InstallPath))]
		public ArrayList WebInstallPaths;

		#region Constructor

		public WebConfigSettings() {
			this.WebInstallPath = @"c:\Inetpub\wwwroot\OnTime2005Web\";
			this.WebInstallPaths = new ArrayList();
		}

		#endregion


		/// <summary>
		/// Returns the Path of the first entry whose Application equals the key by ordinal,
		/// case-sensitive comparison, or null when the list is null or nothing matches;
		/// "Enterprise" on the defaults finds its folder, "enterprise" gives null.
		/// </summary>
		public string GetInstallPath( string application ) {
			string path = null;
			if( this.WebInstallPaths != null ) {
				foreach( InstallPath installPath in this.WebInstallPaths ) {
					if( installPath.Application == application ) {
						path = installPath.Path;
						break;
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Creates the list if needed, overwrites the first matching entry in place, otherwise
		/// appends, so repeated calls with one key add it once; duplicates already in a loaded file
		/// stay, and only the first is changed.
		/// </summary>
		public void SetInstallPath( string application, string path ) {
			if( this.WebInstallPaths == null ) {
				this.WebInstallPaths = new ArrayList();
			}
			foreach( InstallPath installPath in this.WebInstallPaths ) {
				if( installPath.Application == application ) {
					installPath.Path = path;
					return;
				}
			}
			// application not found so add it
			this.WebInstallPaths.Add( new InstallPath( application, path ) );
		}



		public void Serialize() {
			// Same file name that Deserialize() reaches through its empty-path branch, so saving
			// and loading use one location.
			Serialize(AppDomain.CurrentDomain.BaseDirectory + "\\WebConfigSettings.config");
		}

		private void Serialize( string filePath ) {
			XmlSerializer serializer = new XmlSerializer(typeof(WebConfigSettings));
			StreamWriter writer;
			if(filePath == null || filePath == "") {
				writer = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\WebConfigSettings.config");
			}
			else {
				writer = new StreamWriter( filePath );
			}
			serializer.Serialize(writer, this);
			writer.Close();
		}

		public static WebConfigSettings Deserialize() {
			return Deserialize(null);
		}

		/// <summary>
		/// Any exception, including a missing file, falls through to the defaults below instead of
		/// reaching the caller.
		/// </summary>
		private static WebConfigSettings Deserialize( string filePath ) {
			try {
				XmlSerializer deSerializer = new XmlSerializer(typeof(WebConfigSettings));
				StreamReader reader;
				if(filePath == null || filePath == "") {
					reader = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "\\WebConfigSettings.config");
				}
				else {
					reader = new StreamReader(filePath);
				}

				WebConfigSettings settings = (WebConfigSettings)deSerializer.Deserialize(reader);
				reader.Close();
				return settings;
			}
			catch( Exception e ) {
				Trace.WriteLine( e.Message );
				if( e.InnerException != null ) {
					Trace.WriteLine( e.InnerException.Message );
				}
			}
			// Reached only after an exception; WebInstallPath keeps the constructor default.
			WebConfigSettings newSettings = new WebConfigSettings();
			// Initialize with default values
			newSettings.SetInstallPath( "OnTimeWeb", @"c:\Inetpub\wwwroot\OnTime2005Web\" );
			newSettings.SetInstallPath( "CustomerPortal", @"c:\Inetpub\wwwroot\OnTime2005CustomerPortal\" );
			newSettings.SetInstallPath( "CustomerPortalAdmin", @"c:\Inetpub\wwwroot\OnTime2005CustomerPortalAdmin\" );
			newSettings.SetInstallPath( "Enterprise", @"c:\Inetpub\wwwroot\OnTime2005EnterpriseServer\" );
			return newSettings;
		}	

	}


	[Serializable()]
	public class InstallPath {
		public string Application;

		public string Path;

		/// <summary>
		/// Parameterless constructor lets XmlSerializer create each item while reading.
		/// </summary>
		public InstallPath() : this( "", "" ) {}

		public InstallPath( string app, string path ) {
			this.Application = app;
			this.Path = path;
		}
	}
}
