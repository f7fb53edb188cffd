using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The fields of defects, features and tasks (table fields).
	/// </summary>
	public class Fields : DataAccess {
		/// <summary>
		/// FieldId, FieldLabel, TableFieldName, IsEditable, DisplayOrder and RecordType of the fields
		/// of one record type, in display order.
		/// </summary>
		public DataSet GetByRecordType( FieldRecordTypes recordType ) {
			return GetDataSet( "SELECT fieldid AS \"FieldId\", fieldlabel AS \"FieldLabel\", tablefieldname AS \"TableFieldName\", iseditable AS \"IsEditable\", " +
				"displayorder AS \"DisplayOrder\", recordtype AS \"RecordType\" FROM fields WHERE recordtype = @type ORDER BY displayorder, fieldid",
				Param( "type", (int)recordType ) );
		}
	}
}
