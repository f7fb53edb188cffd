/*
 * Maps portal contacts to and from the customercontacts table. Reads run SelectSql with a WHERE
 * clause and hand the DataSet to ToContact, which turns the first row into a CustomerContact or
 * gives null when nothing matched. Adding and updating share the parameter list built by
 * GetParameters: the insert reads the generated id back through RETURNING, and the update appends
 * an @id parameter. Only code in this assembly can set a contact's id, so it always comes from a
 * stored row.
 */
using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A person of a customer company who signs in to the portal. The password is kept encrypted
	/// (Security.EncryptString).
	/// </summary>
	public class CustomerContact {
		private int _customerContactId = 0;
		private int _customerId = 0;
		/// <summary>
		/// Text fields start as "", but their setters accept null; GetParameters writes null as "".
		/// </summary>
		private string _firstName = "";
		private string _lastName = "";
		private string _email = "";
		private string _phone = "";
		/// <summary>
		/// The password is stored and read exactly as given; nothing in this class encrypts or
		/// decrypts it.
		/// </summary>
		private string _password = "";
		/// <summary>
		/// Status is stored as its integer value.
		/// </summary>
		private CustomerContactStatus _status = CustomerContactStatus.New;

		/// <summary>
		/// 0 until the contact is added.
		/// </summary>
		public int CustomerContactId {
			get { return _customerContactId; }
		}

		/// <summary>
		/// AddCustomerContact and ToContact use this to copy the database id into the contact.
		/// </summary>
		internal void SetCustomerContactId( int id ) {
			_customerContactId = id;
		}

		public int CustomerId {
			get { return _customerId; }
			set { _customerId = value; }
		}

		public string FirstName {
			get { return _firstName; }
			set { _firstName = value; }
		}

		public string LastName {
			get { return _lastName; }
			set { _lastName = value; }
		}

		public string Email {
			get { return _email; }
			set { _email = value; }
		}

		public string Phone {
			get { return _phone; }
			set { _phone = value; }
		}

		public string Password {
			get { return _password; }
			set { _password = value; }
		}

		public CustomerContactStatus Status {
			get { return _status; }
			set { _status = value; }
		}
	}

	/// <summary>
	/// Reads and writes the customercontacts table.
	/// </summary>
	public class CustomerContacts : DataAccess {
		/// <summary>
		/// The quoted aliases keep their case in PostgreSQL, so ToContact can read the columns by
		/// these names.
		/// </summary>
		private const string SelectSql = "SELECT customercontactid AS \"CustomerContactId\", customerid AS \"CustomerId\", firstname AS \"FirstName\", lastname AS \"LastName\", " +
			"email AS \"Email\", phone AS \"Phone\", password AS \"Password\", status AS \"Status\" FROM customercontacts";

		/// <summary>
		/// Null when no contact has this id.
		/// </summary>
		public CustomerContact GetByCustomerContactId( int customerContactId ) {
			return ToContact( GetDataSet( SelectSql + " WHERE customercontactid = @id", Param( "id", customerContactId ) ) );
		}

		/// <summary>
		/// The contact with this e-mail address (compared without case), or null.
		/// </summary>
		public CustomerContact GetByEmail( string email ) {
			// A null address is searched as "". When several addresses differ only in case, the
			// ordering makes the lowest id win, since ToContact takes the first row.
			return ToContact( GetDataSet( SelectSql + " WHERE lower(email) = lower(@email) ORDER BY customercontactid", Param( "email", email ?? "" ) ) );
		}

		/// <summary>
		/// Every contact with its company: CustomerContactId, CustomerId, CompanyName, CompanyURL,
		/// FirstName, LastName, Email, Phone, Status, sorted by company and name.
		/// </summary>
		public DataSet GetAllDataSet() {
			// ORDER BY 3, 6, 5 uses output positions: CompanyName, then LastName, then FirstName.
			// The LEFT JOIN keeps contacts without a matching customer, and coalesce gives them ""
			// as company.
			return GetDataSet( "SELECT cc.customercontactid AS \"CustomerContactId\", cc.customerid AS \"CustomerId\", coalesce(c.companyname, '') AS \"CompanyName\", " +
				"coalesce(c.companyurl, '') AS \"CompanyURL\", cc.firstname AS \"FirstName\", cc.lastname AS \"LastName\", cc.email AS \"Email\", cc.phone AS \"Phone\", " +
				"cc.status AS \"Status\" FROM customercontacts cc LEFT JOIN customers c ON c.customerid = cc.customerid ORDER BY 3, 6, 5" );
		}

		/// <summary>
		/// Adds the contact and sets its CustomerContactId.
		/// </summary>
		public void AddCustomerContact( CustomerContact contact ) {
			// RETURNING makes the insert yield the new id, which ExecuteScalar returns and the
			// contact then keeps.
			contact.SetCustomerContactId( Convert.ToInt32( ExecuteScalar( "INSERT INTO customercontacts (customerid, firstname, lastname, email, phone, password, status) " +
				"VALUES (@customerid, @firstname, @lastname, @email, @phone, @password, @status) RETURNING customercontactid", GetParameters( contact ) ) ) );
		}

		public void UpdateCustomerContact( CustomerContact contact ) {
			NpgsqlParameter[] parameters = GetParameters( contact );
			// The array grows by one slot so @id can follow the shared parameters.
			Array.Resize( ref parameters, parameters.Length + 1 );
			parameters[parameters.Length - 1] = Param( "id", contact.CustomerContactId );
			// Every column is overwritten, password and customerid included, so the contact should
			// be fully loaded first; with id 0 no row matches.
			ExecuteNonQuery( "UPDATE customercontacts SET customerid = @customerid, firstname = @firstname, lastname = @lastname, email = @email, " +
				"phone = @phone, password = @password, status = @status WHERE customercontactid = @id", parameters );
		}

		/// <summary>
		/// A fresh array is built on each call.
		/// </summary>
		private static NpgsqlParameter[] GetParameters( CustomerContact contact ) {
			return new NpgsqlParameter[] {
				Param( "customerid", contact.CustomerId ),
				Param( "firstname", contact.FirstName ?? "" ),
				Param( "lastname", contact.LastName ?? "" ),
				Param( "email", contact.Email ?? "" ),
				Param( "phone", contact.Phone ?? "" ),
				Param( "password", contact.Password ?? "" ),
				Param( "status", (int)contact.Status ) };
		}

		private static CustomerContact ToContact( DataSet ds ) {
			if( ds.Tables[0].Rows.Count == 0 ) {
				return null;
			}
			DataRow dr = ds.Tables[0].Rows[0];
			CustomerContact contact = new CustomerContact();
			// These casts unbox directly, so a DBNull in an integer column would throw
			// InvalidCastException.
			contact.SetCustomerContactId( (int)dr["CustomerContactId"] );
			contact.CustomerId = (int)dr["CustomerId"];
			// ToString turns a DBNull text column into "".
			contact.FirstName = dr["FirstName"].ToString();
			contact.LastName = dr["LastName"].ToString();
			contact.Email = dr["Email"].ToString();
			contact.Phone = dr["Phone"].ToString();
			contact.Password = dr["Password"].ToString();
			// Unboxed to int, then cast to the enum; an integer outside the enum's values is kept
			// as it is.
			contact.Status = (CustomerContactStatus)(int)dr["Status"];
			return contact;
		}
	}
}
