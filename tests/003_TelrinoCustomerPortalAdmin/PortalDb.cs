using System;
using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;

namespace Telrino.Tests.CustomerPortalAdmin
{
	/// <summary>
	/// The test database (ONTIME_TEST_CONSTRING, made by scripts/test.sh), shared with the served test site.
	/// </summary>
	public static class PortalDb
	{
		public static readonly string ConString = Environment.GetEnvironmentVariable("ONTIME_TEST_CONSTRING");
		public static readonly DataAccess Db = new DataAccess(ConString);
		private static int _counter;

		/// <summary>Points the data classes built without a connection string at the test database, as the site's settings do.</summary>
		public static void UseTestDatabase()
		{
			AppDomain.CurrentDomain.SetData("AppSettings", new AppSettings { ConString = ConString });
		}

		public static string Unique(string prefix) => prefix + DateTime.Now.Ticks + "_" + (++_counter);

		/// <summary>Adds a user (password "pw") holding the given features; returns its login id.</summary>
		public static string AddUser(bool isAdmin, bool isActive, params SecuredFeatures[] features)
		{
			var user = new User { LoginId = Unique("user"), FirstName = "Test", LastName = "User", Password = Security.ComputeHash("pw"), IsAdmin = isAdmin, IsActive = isActive };
			new Users(ConString).AddUser(user);
			foreach (SecuredFeatures feature in features)
				Db.ExecuteNonQuery("INSERT INTO userpermissions (userid, feature) VALUES (@u, @f)", DataAccess.Param("u", user.UserId), DataAccess.Param("f", (int)feature));
			return user.LoginId;
		}

		/// <summary>Adds a contact of a new company; returns its id.</summary>
		public static int AddContact(string company, string email, CustomerContactStatus status, string password = "secret")
		{
			var customer = new Customer { CompanyName = company, CompanyURL = "http://" + company + ".test" };
			new Customers().AddCustomer(customer);
			var contact = new CustomerContact { CustomerId = customer.CustomerId, FirstName = "Ann", LastName = company, Email = email, Phone = "555", Password = Security.EncryptString(password), Status = status };
			new CustomerContacts().AddCustomerContact(contact);
			return contact.CustomerContactId;
		}

		public static void SetSetting(string name, string value) =>
			Db.ExecuteNonQuery("INSERT INTO customerportalsettings (name, value) VALUES (@n, @v) ON CONFLICT (name) DO UPDATE SET value = EXCLUDED.value", DataAccess.Param("n", name), DataAccess.Param("v", value));
	}
}
