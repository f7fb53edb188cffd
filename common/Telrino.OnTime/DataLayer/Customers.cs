using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A customer company of the portal.
	/// </summary>
	public class Customer {
		private int _customerId = 0;
		private string _companyName = "";
		private string _companyURL = "";

		public int CustomerId {
			get { return _customerId; }
			set { _customerId = value; }
		}

		public string CompanyName {
			get { return _companyName; }
			set { _companyName = value; }
		}

		public string CompanyURL {
			get { return _companyURL; }
			set { _companyURL = value; }
		}
	}

	/// <summary>
	/// Reads and writes the customers table.
	/// </summary>
	public class Customers : DataAccess {
		private const string SelectSql = "SELECT customerid AS \"CustomerId\", companyname AS \"CompanyName\", companyurl AS \"CompanyURL\" FROM customers";

		/// <summary>
		/// The customer with this id, or null (always null for 0, a contact with no company yet).
		/// </summary>
		public Customer GetByCustomerId( int customerId ) {
			return ToCustomer( GetDataSet( SelectSql + " WHERE customerid = @id", Param( "id", customerId ) ) );
		}

		/// <summary>
		/// The customer with exactly this company name, or null.
		/// </summary>
		public Customer GetByCompanyName( string companyName ) {
			return ToCustomer( GetDataSet( SelectSql + " WHERE companyname = @name ORDER BY customerid", Param( "name", companyName ?? "" ) ) );
		}

		/// <summary>
		/// Adds the customer and writes its new id into customer.CustomerId.
		/// </summary>
		public void AddCustomer( Customer customer ) {
			customer.CustomerId = Convert.ToInt32( ExecuteScalar( "INSERT INTO customers (companyname, companyurl) VALUES (@name, @url) RETURNING customerid",
				Param( "name", customer.CompanyName ?? "" ), Param( "url", customer.CompanyURL ?? "" ) ) );
		}

		private static Customer ToCustomer( DataSet ds ) {
			if( ds.Tables[0].Rows.Count == 0 ) {
				return null;
			}
			DataRow dr = ds.Tables[0].Rows[0];
			Customer customer = new Customer();
			customer.CustomerId = (int)dr["CustomerId"];
			customer.CompanyName = dr["CompanyName"].ToString();
			customer.CompanyURL = dr["CompanyURL"].ToString();
			return customer;
		}
	}
}
