using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.UI.WebControls;
using Telrino.Common.Utilities;
using Telrino.CustomerPortalAdmin;
using Telrino.OnTime.DataLayer;
using Xunit;
using static Telrino.Tests.Common.Private;

namespace Telrino.Tests.CustomerPortalAdmin
{
	/// <summary>
	/// AddEditCustomer's save, called past the page's licence check: the page object gets its
	/// controls and contact as its Page_Load would leave them, then the Add/Update button is clicked.
	/// </summary>
	public class AddEditCustomerTests
	{
		public AddEditCustomerTests() => PortalDb.UseTestDatabase();

		/// <summary>Clicks Add (id 0) or Update; returns the page and where it redirected to (null when it stayed).</summary>
		private static AddEditCustomer Save(int contactId, string company, string email, string password, out string redirect)
		{
			var context = new HttpContext(new HttpRequest("AddEditCustomer.aspx", "http://127.0.0.1/AddEditCustomer.aspx", ""), new HttpResponse(new StringWriter()));
			// System.Web.UI.Page can't be constructed outside a hosted site under Mono: an uninitialised page gets the response it uses
			var page = (AddEditCustomer)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(AddEditCustomer));
			SetField(page, "_response", context.Response);
			SetField(page, "rm", new ResourceManager("Telrino.CustomerPortalAdmin.CustomerPortalAdmin", typeof(AddEditCustomer).Assembly));
			SetField(page, "_contactIdToEdit", contactId);
			CustomerContact contact = contactId > 0 ? new CustomerContacts().GetByCustomerContactId(contactId) : new CustomerContact { Status = CustomerContactStatus.Approved };
			SetField(page, "_contact", contact);
			SetField(page, "companyTextbox", new TextBox { Text = company });
			SetField(page, "companyUrlTextbox", new TextBox { Text = "http://" + company + ".test" });
			SetField(page, "firstNameTextbox", new TextBox { Text = "Bo" });
			SetField(page, "lastNameTextbox", new TextBox { Text = "Smith" });
			SetField(page, "emailTextbox", new TextBox { Text = email });
			SetField(page, "phoneTextbox", new TextBox { Text = "555-1" });
			SetField(page, "passwordTextbox", new TextBox { Text = password });
			SetField(page, "emailRequiredFieldValidator", new RequiredFieldValidator());
			redirect = null;
			try
			{
				Call(page, "updateButton_Click", null, EventArgs.Empty);
			}
			catch (TargetInvocationException e) when (e.InnerException is System.Threading.ThreadAbortException)
			{
				System.Threading.Thread.ResetAbort();
			}
			if (context.Response.StatusCode == 302)
				redirect = context.Response.RedirectLocation;
			return page;
		}

		[Fact]
		public void AddCustomer_StoresCompanyAndContact_AndSendsTheApprovalEmail()
		{
			using (var smtp = new SmtpSink())
			{
				PortalDb.SetSetting("SmtpServer", "127.0.0.1");
				PortalDb.SetSetting("SmtpPort", smtp.Port.ToString());
				PortalDb.SetSetting("SendApprovalEmail", "True");
				PortalDb.SetSetting("FromEmailAddress", "portal@test.example");
				PortalDb.SetSetting("RegistrationApprovalEmailMessage", "Sign in as [email] with [password].");
				string company = PortalDb.Unique("Add");
				Save(0, company, company + "@test.example", "pa55", out string redirect);
				Assert.Equal("/Default.aspx?SelectedTab=0", redirect);

				CustomerContact contact = new CustomerContacts().GetByEmail(company + "@TEST.example");
				Assert.Equal(CustomerContactStatus.Approved, contact.Status);
				Assert.Equal("pa55", Security.DecryptString(contact.Password));
				Customer customer = new Customers().GetByCustomerId(contact.CustomerId);
				Assert.Equal(company, customer.CompanyName);
				Assert.Equal("http://" + company + ".test", customer.CompanyURL);
				Assert.Contains("Sign in as " + company + "@test.example with pa55.", smtp.WaitForMessage());
			}
		}

		[Fact]
		public void EditCustomer_KeepsThePasswordWhenNoneIsTyped_AndJoinsAnExistingCompany()
		{
			string company = PortalDb.Unique("Edit");
			int id = PortalDb.AddContact(company, company + "@test.example", CustomerContactStatus.New, "old");
			int other = new CustomerContacts().GetByCustomerContactId(PortalDb.AddContact(company + "2", company + "2@test.example", CustomerContactStatus.New)).CustomerId;
			Save(id, company + "2", company + "-new@test.example", "", out string redirect);
			Assert.Equal("/Default.aspx?SelectedTab=0", redirect);
			CustomerContact contact = new CustomerContacts().GetByCustomerContactId(id);
			Assert.Equal(company + "-new@test.example", contact.Email);
			Assert.Equal(other, contact.CustomerId);
			Assert.Equal("old", Security.DecryptString(contact.Password));
			Assert.Equal(CustomerContactStatus.New, contact.Status);
		}

		[Fact]
		public void AnEmailAlreadyUsed_IsRefusedWithItsMessage()
		{
			string company = PortalDb.Unique("Dup");
			PortalDb.AddContact(company, company + "@test.example", CustomerContactStatus.Approved);
			AddEditCustomer page = Save(0, company + "X", company + "@test.example", "pw", out string redirect);
			Assert.Null(redirect);
			var validator = Field<RequiredFieldValidator>(page, "emailRequiredFieldValidator");
			Assert.False(validator.IsValid);
			Assert.Equal("A customer with this e-mail address already exists.", validator.ErrorMessage);
			Assert.Null(new Customers().GetByCompanyName(company + "X"));
		}
	}
}
