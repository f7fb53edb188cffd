using System;
using System.Collections;
using System.Data;
using System.Resources;
using System.Text;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Helpers for DataTables, filter texts and the shared resources.
	/// </summary>
	public sealed class DataTools {
		private DataTools() {
		}

		/// <summary>
		/// The resources of this library ("Telrino.OnTime.OnTime"), e.g. the grid column headers.
		/// </summary>
		public static ResourceManager GetResourceManager() {
			return new ResourceManager( "Telrino.OnTime.OnTime", typeof(DataTools).Assembly );
		}

		/// <summary>
		/// A new table with the source's columns and the rows the filter selects, in the given
		/// order. The source's DefaultView (and any filter on it) is not used.
		/// </summary>
		public static DataTable CopySubTable( DataTable source, string rowFilter, string sort ) {
			DataTable table = source.Clone();
			foreach( DataRow row in source.Select( rowFilter, sort ) ) {
				table.ImportRow( row );
			}
			return table;
		}

		/// <summary>
		/// Text for a quoted string in a filter expression: quotes doubled; for a LIKE pattern
		/// also the wildcards and brackets enclosed in brackets, so they match themselves.
		/// </summary>
		public static string PrepareSqlString( string text, bool forLike ) {
			StringBuilder sb = new StringBuilder();
			foreach( char c in text ?? "" ) {
				if( c == '\'' ) {
					sb.Append( "''" );
				}
				else if( forLike && ( c == '[' || c == ']' || c == '*' || c == '%' ) ) {
					sb.Append( '[' ).Append( c ).Append( ']' );
				}
				else {
					sb.Append( c );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The values joined with commas, e.g. "1,4,7"; "" for none.
		/// </summary>
		public static string GetCSVFromArray( ICollection values ) {
			if( values == null ) {
				return "";
			}
			StringBuilder sb = new StringBuilder();
			foreach( object value in values ) {
				if( sb.Length > 0 ) {
					sb.Append( ',' );
				}
				sb.Append( value );
			}
			return sb.ToString();
		}
	}
}
