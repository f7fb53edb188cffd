using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace Telrino.Common.Utilities {
	/// <summary>
	/// Helpers shared by the programs and the web site: localising designer texts, the program's
	/// folder and config file, versions, and the site's virtual path.
	/// </summary>
	public sealed class Utils {
		private Utils() {
		}

		#region Private Members

		private static string _applicationAssemblyPath = null;

		#endregion

		#region Properties

		/// <summary>
		/// The folder of the calling program or add-in, as its host knows it. Callers append a
		/// backslash; it is kept as a trailing separator of this machine.
		/// </summary>
		public static string ApplicationAssemblyPath {
			set {
				_applicationAssemblyPath = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Every Text of the root and of all its children that starts with the prefix becomes the
		/// resource named by the rest of that text. Texts whose resource is missing stay as they are.
		/// </summary>
		public static void LocalizeControls( Control root, ResourceManager rm, string prefix ) {
			if( root.Text != null && root.Text.StartsWith( prefix ) ) {
				string text = rm.GetString( root.Text.Substring( prefix.Length ) );
				if( text != null ) {
					root.Text = text;
				}
			}
			foreach( Control child in root.Controls ) {
				LocalizeControls( child, rm, prefix );
			}
		}

		/// <summary>
		/// The program's folder with a trailing separator: ApplicationAssemblyPath when set,
		/// else the AppDomain's base folder.
		/// </summary>
		public static string GetWinAppPath() {
			string path = _applicationAssemblyPath;
			if( string.IsNullOrEmpty( path ) ) {
				path = AppDomain.CurrentDomain.BaseDirectory;
			}
			path = path.TrimEnd( '\\', '/' );
			return path + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// The user's own settings file: OnTime.config in the folder Telrino of the user's
		/// application data.
		/// </summary>
		public static string GetConfigPath() {
			string folder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "Telrino" );
			return Path.Combine( folder, "OnTime.config" );
		}

		/// <summary>
		/// The assembly's version, e.g. "1.0.0.0"; "" when it has none.
		/// </summary>
		public static string GetAssemblyVersion( Assembly assembly ) {
			Version version = assembly.GetName().Version;
			return version == null ? "" : version.ToString();
		}

		/// <summary>
		/// The web application's virtual path without a trailing slash: "" at the site root,
		/// "/admin" below it.
		/// </summary>
		public static string GetAppPath() {
			string path = HttpContext.Current != null ? HttpContext.Current.Request.ApplicationPath : HttpRuntime.AppDomainAppVirtualPath;
			return ( path ?? "" ).TrimEnd( '/' );
		}

		/// <summary>
		/// A whole script block defining the JavaScript function localizedDate(date), which writes
		/// a date in the current culture's short date pattern.
		/// </summary>
		public static string GetLocalizedDateFunctionJS() {
			DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
			StringBuilder sb = new StringBuilder();
			sb.Append( "<script type=\"text/javascript\">\n" );
			sb.Append( "function localizedDate(date) {\n" );
			sb.Append( "\tvar d = date.getDate(), m = date.getMonth() + 1, y = date.getFullYear();\n" );
			sb.Append( "\tvar pattern = \"" ).Append( HttpUtility.JavaScriptStringEncode( format.ShortDatePattern ) ).Append( "\";\n" );
			sb.Append( "\treturn pattern.replace(/yyyy/, y).replace(/yy/, String(y).substr(2))" );
			sb.Append( ".replace(/MM/, (m < 10 ? \"0\" : \"\") + m).replace(/M/, m)" );
			sb.Append( ".replace(/dd/, (d < 10 ? \"0\" : \"\") + d).replace(/d/, d);\n" );
			sb.Append( "}\n" );
			sb.Append( "</script>\n" );
			return sb.ToString();
		}

		#endregion
	}
}
