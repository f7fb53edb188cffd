/*
 * Drives the admin tabs through the served TestHost.aspx page as signed-in users. It then checks
 * both the returned HTML and what the data layer reads back from the shared test database.
 * SignedIn creates and signs in a fresh active user with portal access, while Row and MenuTarget
 * pick out a table row and the menu's postback target from the HTML. Company names come from
 * PortalDb.Unique, so each test finds only its own rows. Several tests change the portal settings
 * shared by the whole database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Telrino.OnTime.DataLayer;
using Xunit;

namespace Telrino.Tests.CustomerPortalAdmin
{
	/// <summary>
	/// The tab controls behind the licence check, loaded by the test-only host page TestHost.aspx
	/// (tests/003_TelrinoCustomerPortalAdmin/host) in the served test site.
	/// </summary>
	public class TabTests
	{
		/// <summary>
		/// Makes data classes created inside the tests read the same database as the site.
		/// </summary>
		public TabTests() => PortalDb.UseTestDatabase();

		private static SiteClient SignedIn(out string login, params SecuredFeatures[] features)
		{
			// With no features the user is made an admin. Otherwise it holds exactly the given
			// features, for example EditCustomer and Customer_Portal_Administration plus
			// CustomerPortalAccess, which is always added so that sign-in passes.
			login = PortalDb.AddUser(features.Length == 0, true, features.Concat(new[] { SecuredFeatures.CustomerPortalAccess }).ToArray());
			var site = new SiteClient();
			site.SignIn(login, "pw");
			return site;
		}

		/// <summary>
		/// Splits on the literal "&lt;tr&gt;" and returns the first piece containing the text, or
		/// null when none does.
		/// </summary>
		private static string Row(string html, string text) => html.Split(new[] { "<tr>" }, StringSplitOptions.None).FirstOrDefault(r => r.Contains(text));

		/// <summary>
		/// The __doPostBack call sits inside an attribute with its quotes encoded as &amp;#39;, and
		/// the captured id is the control whose name ends in tabSubMenu.
		/// </summary>
		private static string MenuTarget(string html) => Regex.Match(html, "__doPostBack\\(&#39;([^&]*tabSubMenu)&#39;").Groups[1].Value;

		[Fact]
		public void CustomersTab_ListsTheContacts_WithEditLinks_AndApproveRejectForNewOnes()
		{
			string company = PortalDb.Unique("View");
			int id = PortalDb.AddContact(company, company + "@test.example", CustomerContactStatus.New);
			PortalDb.AddContact(company + "B", company + "b@test.example", CustomerContactStatus.Approved);
			var site = SignedIn(out _);
			site.Get("/TestHost.aspx?SelectedTab=Customers");
			// Matching on the name plus "</td>" keeps the "B" company's row, whose cell ends in
			// "B</td>", from being picked.
			string row = Row(site.Html, company + "</td>");
			Assert.Contains("href=\"/AddEditCustomer.aspx?id=" + id + "\"", row);
			Assert.Contains(company + "@test.example", row);
			Assert.Contains("<td>New</td>", row);
			Assert.Contains("value=\"Approve\"", row);
			row = Row(site.Html, company + "B</td>");
			Assert.Contains("<td>Approved</td>", row);
			// An approved contact is expected to have no Approve button at all.
			Assert.DoesNotContain("Approve\"", row);
		}

		[Fact]
		public void StatusFilter_IsStoredWithTheUser_AndFiltersTheList()
		{
			string company = PortalDb.Unique("Filter");
			PortalDb.AddContact(company + "N", company + "n@test.example", CustomerContactStatus.New);
			PortalDb.AddContact(company + "R", company + "r@test.example", CustomerContactStatus.Rejected);
			var site = SignedIn(out string login);
			site.Get("/TestHost.aspx?SelectedTab=Customers");
			// The menu command is "filterStatus_" followed by the status number. It is expected
			// both to filter the list and to be saved in the user's settings.
			site.DoPostBack(MenuTarget(site.Html), "filterStatus_" + (int)CustomerPortalStatus.Rejected);
			Assert.Contains(company + "R</td>", site.Html);
			Assert.DoesNotContain(company + "N</td>", site.Html);
			// The chosen menu item is marked by the check2.gif image placed just before its text.
			Assert.Matches("check2.gif[^<]*/>Rejected", site.Html);
			var settings = new Users(PortalDb.ConString).GetByLoginId(login).Settings.CustomerPortalAdminSettings;
			Assert.True(settings.CustomersFilterUseStatus);
			Assert.Equal((int)CustomerContactStatus.Rejected, settings.CustomersFilterStatus);

			// "filterStatus_All" switches status filtering off instead of storing a status.
			site.DoPostBack(MenuTarget(site.Html), "filterStatus_All");
			Assert.Contains(company + "N</td>", site.Html);
			Assert.False(new Users(PortalDb.ConString).GetByLoginId(login).Settings.CustomerPortalAdminSettings.CustomersFilterUseStatus);
		}

		[Fact]
		public void ApproveSendsTheApprovalEmail_RejectDoesNot()
		{
			using (var smtp = new SmtpSink())
			{
				// These rows point the site's mail at the sink's port, and they stay in the shared
				// settings table after the test.
				PortalDb.SetSetting("SmtpServer", "127.0.0.1");
				PortalDb.SetSetting("SmtpPort", smtp.Port.ToString());
				PortalDb.SetSetting("SendApprovalEmail", "True");
				PortalDb.SetSetting("FromEmailAddress", "portal@test.example");
				string company = PortalDb.Unique("Approve");
				// The contact's password is stored encrypted, but the approval mail is expected to
				// carry it in plain text.
				int approved = PortalDb.AddContact(company + "A", company + "a@test.example", CustomerContactStatus.New, "s3cret");
				int rejected = PortalDb.AddContact(company + "R", company + "r@test.example", CustomerContactStatus.New);
				var site = SignedIn(out _);
				site.Get("/TestHost.aspx?SelectedTab=Customers");
				// The button's name is taken from this contact's row. Posting that name with its
				// value raises that one button's click.
				string button = Regex.Match(Row(site.Html, company + "A</td>"), "name=\"([^\"]*approveButton)\"").Groups[1].Value;
				site.PostBack(new Dictionary<string, string> { { button, "Approve" } });
				Assert.Contains("<td>Approved</td>", Row(site.Html, company + "A</td>"));
				Assert.Equal(CustomerContactStatus.Approved, new CustomerContacts().GetByCustomerContactId(approved).Status);
				string mail = smtp.WaitForMessage();
				Assert.Contains(company + "a@test.example", mail);
				Assert.Contains("s3cret", mail);
				Assert.Contains("Subject: Your customer portal account", mail);

				button = Regex.Match(Row(site.Html, company + "R</td>"), "name=\"([^\"]*rejectButton)\"").Groups[1].Value;
				site.PostBack(new Dictionary<string, string> { { button, "Reject" } });
				Assert.Equal(CustomerContactStatus.Rejected, new CustomerContacts().GetByCustomerContactId(rejected).Status);
				// Waits the full 20 s. A null result means rejecting sent no second mail.
				Assert.Null(smtp.WaitForMessage(2));
			}
		}

		[Fact]
		public void DefectsTab_SavesBitMasksAndFieldLists_AndRefusesViewingWithoutFields()
		{
			var site = SignedIn(out _);
			site.Get("/TestHost.aspx?SelectedTab=Defects");
			Assert.Contains("Viewing defects", site.Html);
			Assert.Contains(">All projects</option>", site.Html);
			// The save button's name has to be posted, or its click handler never runs.
			string save = site.FieldName("saveButton");
			// Viewing is allowed with no fields chosen, so validation is expected to refuse it and
			// save nothing.
			var form = new Dictionary<string, string> { { site.FieldName("allowViewDefectsCheckBox"), "on" }, { save, "Save" } };
			site.PostBack(form);
			Assert.Contains("Select at least one field.", site.Html);
			Assert.False(new CustomerPortalSettingsHandler().GetCustomerPortalSettings().AllowViewDefects);

			// Entries are added to the same form, so the view permission and the save button are
			// posted again with the chosen fields.
			form[site.FieldName("viewDefectFieldsCheckBoxList$2")] = site.BoxValue("viewDefectFieldsCheckBoxList$2");	// Name
			form[site.FieldName("viewDefectFieldsCheckBoxList$7")] = site.BoxValue("viewDefectFieldsCheckBoxList$7");	// Status
			form[site.FieldName("allowViewDefectAttachmentsCheckBox")] = "on";
			form[site.FieldName("allowAddPublicDefectAttachmentsCheckBox")] = "on";
			form[site.FieldName("allowEditOwnDefectsCheckbox")] = "on";
			form[site.FieldName("requireAuthForEditDefectsCheckbox")] = "on";
			form[site.FieldName("editDefectFieldsCheckBoxList$0")] = site.BoxValue("editDefectFieldsCheckBoxList$0");
			site.PostBack(form);
			Assert.DoesNotContain("Select at least one field.", site.Html);
			CustomerPortalSettings settings = new CustomerPortalSettingsHandler().GetCustomerPortalSettings();
			Assert.True(settings.AllowViewDefects);
			// Each group has two boxes ticked, and both masks are expected to equal 5 (1 | 4).
			Assert.Equal(1 | 4, settings.DefectAttachmentSettings);
			Assert.Equal(1 | 4, settings.DefectEditSettings);
			var names = new Fields().GetByRecordType(FieldRecordTypes.defect).Tables[0];
			// Field ids are mapped back to their table column names. The order follows the boxes,
			// with DisplayOrder 1 and 2.
			Assert.Equal(new[] { "Name", "StatusTypeId" }, settings.AccessibleFields.ViewDefectFields.Select(f => (string)names.Select("FieldId = " + f.FieldId)[0]["TableFieldName"]));
			Assert.Equal(new[] { 1, 2 }, settings.AccessibleFields.ViewDefectFields.Select(f => f.DisplayOrder));
			Assert.Single(settings.AccessibleFields.EditDefectFields);
		}

		[Fact]
		public void FeaturesTab_AddFieldsKeepEveryOfferedFieldWithItsDefault()
		{
			var site = SignedIn(out _);
			site.Get("/TestHost.aspx?SelectedTab=Features");
			// RequestedByCustomerContactId is expected not to be offered as an add field.
			Assert.DoesNotContain("checkbox_RequestedByCustomerContactId", site.Html);
			// Each field has its own controls named checkbox_, text_, check_ or dropdown_ followed
			// by the column name, found here by suffix.
			site.PostBack(new Dictionary<string, string> {
				{ site.FieldName("allowAddFeaturesCheckBox"), "on" },
				{ site.FieldName("$checkbox_Name"), "on" },
				{ site.FieldName("$text_Name"), "From the portal" },
				{ site.FieldName("$check_PubliclyViewable"), "on" },
				{ site.FieldName("$dropdown_PriorityTypeId"), "2" },
				{ site.FieldName("saveButton"), "Save" } });
			CustomerPortalSettings settings = new CustomerPortalSettingsHandler().GetCustomerPortalSettings();
			var fields = new Fields().GetByRecordType(FieldRecordTypes.Feature).Tables[0];
			Func<string, FieldTemplate> field = name => settings.AccessibleFields.AddFeatureFields.Cast<FieldTemplate>().Single(f => f.FieldId == (int)fields.Select("TableFieldName = '" + name + "'")[0]["FieldId"]);
			Assert.True(settings.AllowAddFeatures);
			// Every editable field except RequestedByCustomerContactId is stored, whether selected
			// or not.
			Assert.Equal(fields.Select("IsEditable = 1 And TableFieldName <> 'RequestedByCustomerContactId'").Length, settings.AccessibleFields.AddFeatureFields.Count);
			Assert.True(field("Name").Selected);
			Assert.Equal("From the portal", field("Name").DefaultValue);
			// The check_ box posted as "on" is expected to be stored as the default "True".
			Assert.Equal("True", field("PubliclyViewable").DefaultValue);
			Assert.Equal("2", field("PriorityTypeId").DefaultValue);
			// Description was not posted, so it is stored as unselected.
			Assert.False(field("Description").Selected);

			site.Get("/TestHost.aspx?SelectedTab=Features");
			// Reloading the tab is expected to show the saved default in the text box.
			Assert.Contains("value=\"From the portal\"", site.Html);
		}

		[Fact]
		public void GeneralTab_SavesTheRegistrationAndEmailSettings()
		{
			var site = SignedIn(out _);
			site.Get("/TestHost.aspx?SelectedTab=General");
			site.PostBack(new Dictionary<string, string> {
				{ site.FieldName("allowSelfRegistrationCheckBox"), "on" },
				{ site.FieldName("sendApprovalEmailCheckBox"), "on" },
				{ site.FieldName("fromAddressTextBox"), "portal@test.example" },
				{ site.FieldName("registrationApprovalEmailSubjectTextBox"), "Your customer portal account" },
				{ site.FieldName("registrationApprovalEmailTextBox"), "Welcome [email], your password is <[password]>" },
				{ site.FieldName("baseUrlTextBox"), "http://portal.test/" },
				{ site.FieldName("saveButton"), "Save" } });
			CustomerPortalSettings settings = new CustomerPortalSettingsHandler().GetCustomerPortalSettings();
			Assert.True(settings.AllowSelfRegistration);
			// The approval box was not posted, which a checkbox reads as unchecked, so the setting
			// is expected to be false.
			Assert.False(settings.RequireRegistrationApproval);
			Assert.Equal("Welcome [email], your password is <[password]>", settings.RegistrationApprovalEmailMessage);
			Assert.Equal("http://portal.test/", settings.CustomerPortalBaseUrl);
		}

		[Fact]
		public void Permissions_DecideWhichTabsAreEnabledAndShown()
		{
			var site = SignedIn(out _, SecuredFeatures.Customer_Portal_Administration, SecuredFeatures.EditCustomer);
			site.Get("/TestHost.aspx?SelectedTab=Customers");
			// An enabled tab renders as a link, while a disabled tab, such as Defects here, shows
			// only its text in a span.
			Assert.Contains("<a href=\"/Default.aspx?SelectedTab=Customers\">", site.Html);
			Assert.DoesNotContain("<a href=\"/Default.aspx?SelectedTab=Defects\">", site.Html);
			Assert.Contains("Defect settings</span>", site.Html);
			Assert.Contains("New customer</span>", site.Html);	// no activation key, no seats
			Assert.Contains("<th>Company</th>", site.Html);
			site.Get("/TestHost.aspx?SelectedTab=Defects");
			// Without the defect permission the Defects content is expected not to render.
			Assert.DoesNotContain("Viewing defects", site.Html);
		}
	}
}
