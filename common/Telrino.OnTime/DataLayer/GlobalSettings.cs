using System;
using System.Collections;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Settings of the whole installation kept in the database (table globalsettings, name and
	/// value), read once and kept until ResetCache, e.g. after another database was chosen.
	/// </summary>
	public sealed class GlobalSettings {
		private GlobalSettings() {
		}

		private static Hashtable _values = null;
		private static readonly object _lock = new object();

		/// <summary>
		/// The value stored under the name; null when there is none.
		/// </summary>
		public static string GetValue( string name ) {
			lock( _lock ) {
				if( _values == null ) {
					Hashtable values = new Hashtable();
					foreach( DataRow row in new DataAccess().GetDataSet( "SELECT name, value FROM globalsettings" ).Tables[0].Rows ) {
						values[row["name"]] = row["value"];
					}
					_values = values;
				}
				return _values[name] as string;
			}
		}

		/// <summary>
		/// Forgets the values read, so they are read again when next asked.
		/// </summary>
		public static void ResetCache() {
			lock( _lock ) {
				_values = null;
			}
		}
	}
}
