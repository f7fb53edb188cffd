using System;
using System.Collections;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Keeps DataSets of lookup data in memory while EnableCache is on. Callers get copies, so
	/// they may change what they get.
	/// </summary>
	public sealed class Cache {
		private Cache() {
		}

		private static readonly Hashtable _items = Hashtable.Synchronized( new Hashtable() );
		private static bool _enableCache = true;

		/// <summary>
		/// Off empties the cache and keeps it empty.
		/// </summary>
		public static bool EnableCache {
			get { return _enableCache; }
			set {
				_enableCache = value;
				if( !value ) {
					ResetAll();
				}
			}
		}

		/// <summary>
		/// A copy of the DataSet kept under the key; otherwise load() runs and its result is kept
		/// (when the cache is on).
		/// </summary>
		public static DataSet GetDataSet( string key, Func<DataSet> load ) {
			DataSet ds = _enableCache ? (DataSet)_items[key] : null;
			if( ds == null ) {
				ds = load();
				if( _enableCache ) {
					_items[key] = ds;
				}
			}
			return ds.Copy();
		}

		/// <summary>
		/// Forgets everything, e.g. after another database was chosen.
		/// </summary>
		public static void ResetAll() {
			_items.Clear();
		}
	}
}
