/*
 * Exercises sign-in, logout and page gating on the served site, using a fresh SiteClient session
 * in each test and checking the final address and text of every page. The "admin" account signs
 * in, but every gated page then ends on ErrorPage.aspx with the activation message, while login,
 * registration, the error page and static files stay reachable. Users added through PortalDb with
 * the password "pw" cover inactive accounts and missing portal access. One test targets a second
 * site address that has no database configured.
 */
using System;
using System.Collections.Generic;
using Telrino.OnTime.DataLayer;
using Xunit;

namespace Telrino.Tests.CustomerPortalAdmin
{
	/// <summary>
	/// The site's jobs in front of the licence check, through the real host (nginx + fastcgi-mono-server4).
	/// </summary>
	public class SiteJobTests
	{
		private const string ActivationMessage = "The customer portal is not activated.";

		[Fact]
		public void SignInWithTheRightPassword_EndsOnTheErrorPageWithTheActivationMessage()
		{
			var site = new SiteClient();
			// The right password is expected to pass login, after which the activation check sends
			// the user to the error page.
			site.SignIn("admin", "admin");
			Assert.EndsWith("/ErrorPage.aspx", site.Url);
			Assert.Contains(ActivationMessage, site.Html);
		}

		[Fact]
		public void GatedPages_EndOnTheErrorPage_WhileLoginRegistrationAndErrorPageWork()
		{
			var site = new SiteClient();
			site.SignIn("admin", "admin");
			// The bare root "/" is included to show that it is gated like the named pages.
			foreach (string page in new[] { "/Default.aspx", "/AddEditCustomer.aspx", "/Default.aspx?SelectedTab=General", "/" })
			{
				site.Get(page);
				Assert.EndsWith("/ErrorPage.aspx", site.Url);
				Assert.Contains(ActivationMessage, site.Html);
			}
			site.Get("/Registration.aspx");
			Assert.Contains("<h2>Registration</h2>", site.Html);
			site.Get("/ErrorPage.aspx");
			Assert.Contains("An unexpected error occurred.", site.Html);
			site.Get("/Login.aspx");
			Assert.Contains("loginIdTextbox", site.Html);
		}

		[Fact]
		public void AnonymousVisitors_AreSentToLogin_ButReachTheExemptPages()
		{
			var site = new SiteClient();
			site.Get("/Default.aspx");
			Assert.Contains("/Login.aspx", site.Url);
			site.Get("/Registration.aspx");
			// Anonymous visitors reach registration, but they are expected to see the trial-ended
			// text instead of the form.
			Assert.Contains("The trial period of the customer portal has ended.", site.Html);
			site.Get("/CSS/tabStyle.css");
			Assert.Contains(".Level1TabBreak", site.Html);
		}

		[Fact]
		public void SignInWithAWrongPassword_ShowsInvalidLogin_AndKeepsTheLoginId()
		{
			var site = new SiteClient();
			site.SignIn("admin", "wrong");
			Assert.EndsWith("/Login.aspx", site.Url);
			Assert.Contains("Invalid login ID or password.", site.Html);
			// The rejected login id is expected back in the login text box.
			Assert.Contains("value=\"admin\"", site.Html);
		}

		[Fact]
		public void SignInOfAnInactiveUser_ShowsInvalidLogin()
		{
			string login = PortalDb.AddUser(false, false, SecuredFeatures.CustomerPortalAccess);
			var site = new SiteClient();
			site.SignIn(login, "pw");
			Assert.Contains("Invalid login ID or password.", site.Html);
		}

		[Fact]
		public void SignInWithoutPortalAccess_IsDenied_WithItTheUserGetsIn()
		{
			var site = new SiteClient();
			// Administration and EditCustomer without CustomerPortalAccess are expected to be
			// refused at sign-in.
			site.SignIn(PortalDb.AddUser(false, true, SecuredFeatures.Customer_Portal_Administration, SecuredFeatures.EditCustomer), "pw");
			Assert.Contains("You do not have permission to do this.", site.Html);

			site = new SiteClient();
			// The id is sent in upper case, so reaching the error page shows that login ids match
			// without regard to case.
			site.SignIn(PortalDb.AddUser(false, true, SecuredFeatures.CustomerPortalAccess).ToUpper(), "pw");
			Assert.EndsWith("/ErrorPage.aspx", site.Url);
		}

		[Fact]
		public void SignInWithNoDatabaseConfigured_ShowsInvalidDatabase()
		{
			// A second site, served without a database connection, on its own port unless the
			// variable names another address.
			string url = Environment.GetEnvironmentVariable("TELRINO_SITE_NODB_URL") ?? "http://127.0.0.1:8004";
			var site = new SiteClient();
			site.Get(url + "/Login.aspx");
			site.PostBack(new Dictionary<string, string> { { "loginIdTextbox", "admin" }, { "passwordTextbox", "admin" }, { "loginButton", "Sign in" } });
			Assert.Contains("The database connection is not configured.", site.Html);
		}

		[Fact]
		public void TheHelpText_OpensFromTheLink()
		{
			var site = new SiteClient();
			site.Get("/Login.aspx");
			Assert.Contains("How do I sign in?", site.Html);
			Assert.DoesNotContain("The web server passed no Windows credentials", site.Html);
			// The help text appears only after the link button's postback, which raises it with an
			// empty argument.
			site.DoPostBack("learnAuthLinkButton", "");
			Assert.Contains("You can sign in with your login ID and password", site.Html);
			Assert.Contains("The web server passed no Windows credentials for this request.", site.Html);
		}

		[Fact]
		public void LogOut_SignsTheUserOut()
		{
			var site = new SiteClient();
			site.SignIn("admin", "admin");
			// the logout item of the tab strip (shown by the test host behind the licence check)
			site.Get("/TestHost.aspx");
			// The logout link is read from the tab strip, so its target is checked before it is
			// followed.
			string logout = System.Text.RegularExpressions.Regex.Match(site.Html, "<a href=\"([^\"]*)\">Logout \\(").Groups[1].Value;
			Assert.Equal("/Login.aspx?action=Logout", logout);
			site.Get(logout);
			site.Get("/Default.aspx");
			// A gated page now sends the user to login with a ReturnUrl, which shows the session
			// has ended.
			Assert.Contains("/Login.aspx?ReturnUrl=", site.Url);
		}
	}
}
