using System;
using System.IO;
using System.Xml.Serialization;

namespace Telrino.OnTime.Settings {
	/// <summary>
	/// The settings of one installation, kept in ontime.config as XML. The programs share the
	/// loaded object through the AppDomain data slot "AppSettings", where the data classes find
	/// the connection string.
	/// </summary>
	[Serializable]
	public class AppSettings {

		#region Constructor

		/// <summary>
		/// Defaults: no database, login help shown, data cache on.
		/// </summary>
		public AppSettings() {
			this.ConString = "";
			this.ShowLoginInfo = true;
			this.EnableDataCache = true;
			this.LastLoginId = "";
		}

		#endregion

		#region Properties

		/// <summary>
		/// Npgsql connection string, e.g. Host=127.0.0.1;Port=5432;Database=ontime;Username=ontime;Password=…
		/// </summary>
		public string ConString { get; set; }

		/// <summary>
		/// Whether the web site's login page offers the help about signing in.
		/// </summary>
		public bool ShowLoginInfo { get; set; }

		/// <summary>
		/// Whether lookup data may be kept in memory (Cache.EnableCache).
		/// </summary>
		public bool EnableDataCache { get; set; }

		/// <summary>
		/// The login id last used in the sign-in dialog, offered again next time.
		/// </summary>
		public string LastLoginId { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Reads the settings file. A missing file gives defaults.
		/// </summary>
		public static AppSettings Deserialize( string path ) {
			if( !File.Exists( path ) ) {
				return new AppSettings();
			}
			XmlSerializer serializer = new XmlSerializer( typeof(AppSettings) );
			using( StreamReader reader = new StreamReader( path ) ) {
				return (AppSettings)serializer.Deserialize( reader );
			}
		}

		/// <summary>
		/// Writes the settings file, creating its folder if needed.
		/// </summary>
		public void Serialize( string path ) {
			string dir = Path.GetDirectoryName( path );
			if( !string.IsNullOrEmpty( dir ) && !Directory.Exists( dir ) ) {
				Directory.CreateDirectory( dir );
			}
			XmlSerializer serializer = new XmlSerializer( typeof(AppSettings) );
			using( StreamWriter writer = new StreamWriter( path ) ) {
				serializer.Serialize( writer, this );
			}
		}

		#endregion
	}
}
