/*
 * Loads and saves portal settings by reflection. Loading starts from defaults, sets each property
 * whose name matches a customerportalsettings row, then adds each customerportalfields row to the
 * list named by its listname, in saved position order. Saving upserts every writable property as
 * invariant-culture text, then deletes all field rows and inserts each list again with positions
 * counted from 0. Each statement runs on its own connection.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Loads and saves CustomerPortalSettings: each plain property is a name/value row of
	/// customerportalsettings, each field list a set of customerportalfields rows.
	/// </summary>
	public class CustomerPortalSettingsHandler : DataAccess {
		public CustomerPortalSettingsHandler() {
		}

		/// <summary>
		/// The stored settings; a property without a row keeps its default (false, 0 or "").
		/// </summary>
		public CustomerPortalSettings GetCustomerPortalSettings() {
			CustomerPortalSettings settings = new CustomerPortalSettings();

			DataSet ds = GetDataSet( "SELECT name, value FROM customerportalsettings" );
			foreach( DataRow dr in ds.Tables[0].Rows ) {
				// GetProperty is case-sensitive; rows naming no public property are skipped.
				PropertyInfo property = typeof(CustomerPortalSettings).GetProperty( (string)dr["name"] );
				if( property == null || !property.CanWrite || dr["value"] == DBNull.Value ) {
					continue;
				}
				// Convert.ChangeType parses the stored text with the current culture, e.g. "True"
				// into a bool or "5" into an int.
				property.SetValue( settings, Convert.ChangeType( (string)dr["value"], property.PropertyType ), null );
			}

			// Ordering by position returns each list's fields in the order they were saved, so
			// list.Add rebuilds that order.
			ds = GetDataSet( "SELECT listname, fieldid, selected, displayorder, defaultvalue FROM customerportalfields ORDER BY listname, position" );
			foreach( DataRow dr in ds.Tables[0].Rows ) {
				IList list = settings.AccessibleFields.GetList( (string)dr["listname"] );
				// Rows naming an unknown list are skipped.
				if( list == null ) {
					continue;
				}
				FieldTemplate field = new FieldTemplate();
				field.FieldId = (int)dr["fieldid"];
				field.Selected = (bool)dr["selected"];
				field.DisplayOrder = (int)dr["displayorder"];
				field.DefaultValue = dr["defaultvalue"].ToString();
				list.Add( field );
			}
			return settings;
		}

		/// <summary>
		/// Replaces the stored settings and field lists with these.
		/// </summary>
		public void UpdateCustomerPortalSettings( CustomerPortalSettings settings ) {
			foreach( PropertyInfo property in typeof(CustomerPortalSettings).GetProperties() ) {
				// AccessibleFields has only a getter, so the lists are saved separately below.
				if( !property.CanWrite || property.PropertyType == typeof(AccessibleFields) ) {
					continue;
				}
				object value = property.GetValue( settings, null );
				// ON CONFLICT (name) needs a unique constraint or index on name.
				ExecuteNonQuery( "INSERT INTO customerportalsettings (name, value) VALUES (@name, @value) ON CONFLICT (name) DO UPDATE SET value = EXCLUDED.value",
					Param( "name", property.Name ), Param( "value", value == null ? "" : Convert.ToString( value, System.Globalization.CultureInfo.InvariantCulture ) ) );
			}

			// All field rows are removed first, so a list emptied in settings ends up empty in the
			// table.
			ExecuteNonQuery( "DELETE FROM customerportalfields" );
			foreach( string listName in AccessibleFields.ListNames ) {
				// Position restarts at 0 for each list, e.g. the third field of AddDefectFields
				// gets position 2.
				int position = 0;
				foreach( FieldTemplate field in settings.AccessibleFields.GetList( listName ) ) {
					ExecuteNonQuery( "INSERT INTO customerportalfields (listname, position, fieldid, selected, displayorder, defaultvalue) VALUES (@list, @position, @fieldid, @selected, @order, @default)",
						Param( "list", listName ), Param( "position", position++ ), Param( "fieldid", field.FieldId ),
						Param( "selected", field.Selected ), Param( "order", field.DisplayOrder ), Param( "default", field.DefaultValue ) );
				}
			}
		}
	}
}
