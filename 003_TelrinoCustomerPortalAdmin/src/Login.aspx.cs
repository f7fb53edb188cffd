/*
 * Serves the admin portal login page, with two ways to sign in: automatic sign-in from the Windows
 * identity the server reports, and a login id and password form. On each load the page clears the
 * forms-auth ticket if asked, tries the Windows sign-in when a connection string is set, and
 * localizes the labels and the authentication help panel. Both sign-in paths store the User in
 * Session["CurrentUser"] and then call FormsAuthentication.RedirectFromLoginPage with the user id
 * and a non-persistent cookie. Settings come from the AppDomain data slot "AppSettings", which
 * must be filled before the page runs.
 */
using System;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.Common.Utilities;
using System.Web.Security;

namespace Telrino.CustomerPortalAdmin
{
	public class Login : Telrino.CustomerPortalAdmin.BasePage
	{
		protected System.Web.UI.WebControls.TextBox loginIdTextbox;
		protected System.Web.UI.WebControls.TextBox passwordTextbox;
		protected System.Web.UI.WebControls.Button loginButton;
        protected System.Web.UI.WebControls.Literal loginLiteral;
        protected System.Web.UI.WebControls.Literal loginIdLiteral;
        protected System.Web.UI.WebControls.Literal passwordLiteral;
        protected System.Web.UI.WebControls.LinkButton learnAuthLinkButton;
        protected System.Web.UI.HtmlControls.HtmlGenericControl learnAuthDiv;
        protected System.Web.UI.WebControls.Literal authInformationLiteral;
        protected System.Web.UI.HtmlControls.HtmlGenericControl loginFormDiv;
		protected System.Web.UI.WebControls.Label invalidLoginLabel;

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
            this.learnAuthLinkButton.Click += new System.EventHandler(this.learnAuthLinkButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		protected override void Page_Load(object sender, EventArgs e) 
		{
			base.Page_Load(sender, e);
			// The sheet must be in StyleSheetsArray before BindStyleSheets runs.
			StyleSheetsArray.Add(Utils.GetAppPath() + "/CSS/MainStyleSheet.css");
			BindStyleSheets();

			// After signing out, the load goes on as usual, so with a connection string the
			// Windows sign-in below still runs.
			if (Request.QueryString["Action"] != null && Request.QueryString["Action"].ToString() == "Logout")
			{ 
				FormsAuthentication.SignOut();
			}
    
			AppSettings appSettings = (AppSettings)System.AppDomain.CurrentDomain.GetData("AppSettings");

			if(appSettings.ConString != null && appSettings.ConString != "")
			{
				try  
				{
					// Any exception from the automatic sign-in is discarded, so the form still
					// renders.
					AutoWindowsLogin();
				}
				catch
				{}
			}
			// Hidden on every load; only the click handler shows it again.
			invalidLoginLabel.Visible = false;
			if(appSettings.ShowLoginInfo)
			{
				// With no connection string the form cannot work, so only the help panel is shown,
				// without the link that opens it.
				if(appSettings.ConString == null || appSettings.ConString.Length == 0)
				{
					loginFormDiv.Visible = false;
					learnAuthDiv.Visible = true;
					learnAuthLinkButton.Visible = false; 
				}
				else
				{
					loginFormDiv.Visible = true;
					learnAuthLinkButton.Visible = true;
					learnAuthDiv.Visible = false;
				}
				string windowsLogin = "";
				// This is null or empty when no Windows identity reached the server, as with
				// anonymous access.
				windowsLogin = Request.ServerVariables["LOGON_USER"];
			
				string windowsCredentials;
				if(windowsLogin == null || windowsLogin == "")
				{
					// The outer resource string takes one argument, filled with either the
					// no-credentials text or the formatted Windows login.
					authInformationLiteral.Text =  System.String.Format(rm.GetString("allAboutAuthentication"), rm.GetString("noWindowsCredentials"));
				}
				else
				{
					windowsCredentials = System.String.Format(rm.GetString("windowsCredentials"), windowsLogin);
					authInformationLiteral.Text = System.String.Format(rm.GetString("allAboutAuthentication"), windowsCredentials);
				}

			}
			else
			{
				learnAuthLinkButton.Visible = false; 
			}
			loginLiteral.Text = rm.GetString("ontimeLoginLabel");
            learnAuthLinkButton.Text = rm.GetString("integratedLoginButton");
			loginIdLiteral.Text = rm.GetString("loginIdLabel");
			passwordLiteral.Text = rm.GetString("passwordLabel");
			loginButton.Text = rm.GetString("loginButton");
			SetDefaultControlFocus(loginIdTextbox.ClientID);				
		}

		private void AutoWindowsLogin() 
		{
			Users users = new Users();

			string windowsLogin = "";
			windowsLogin = Request.ServerVariables["LOGON_USER"];

      // The Windows login is passed as read, even if it is null or empty.
      User user = users.GetByWindowsId(windowsLogin);

      // Every condition must hold for the sign-in to happen; otherwise the method returns and the
      // normal form is shown.
      if(user != null && user.UseWindowsAuth && user.IsActive && 
        (user.Permissions.HasFeatureAccess(SecuredFeatures.CustomerPortalAccess)
			|| user.Permissions.HasFeatureAccess(SecuredFeatures.CustomerPortalAccess)))
			{
				Session["CurrentUser"] = user;
	            FormsAuthentication.RedirectFromLoginPage(user.UserId.ToString(), false);
			}
		}

		private void loginButton_Click(object sender, System.EventArgs e) 
		{           	
			AppSettings appSettings = (AppSettings)System.AppDomain.CurrentDomain.GetData("AppSettings");

			if(appSettings.ConString != null && appSettings.ConString != "")
			{
				Users users = new Users();
				// The login id is lowercased before lookup, so "Admin" and "admin" find the same
				// user.
				User user = users.GetByLoginId(loginIdTextbox.Text.ToLower());

				//If this isn't a valid user for login or the password is wrong 
				if(user == null || user.Password != Security.ComputeHash(passwordTextbox.Text) || user.UseWindowsAuth || !user.IsActive)
				{
					invalidLoginLabel.Text = rm.GetString("invalidLogin");
					invalidLoginLabel.Visible = true;
					// The typed password is cleared after a failed attempt.
					passwordTextbox.Text = "";
				}
				else if(user.Permissions.HasFeatureAccess(SecuredFeatures.CustomerPortalAccess)
					|| user.Permissions.HasFeatureAccess(SecuredFeatures.CustomerPortalAccess))	//If this user has the correct permissions
				{
                    Session["CurrentUser"] = user;
                    FormsAuthentication.RedirectFromLoginPage(user.UserId.ToString(), false);
				}
				else	//If this user doesn't have the correct permission
				{
					invalidLoginLabel.Text = rm.GetString("permissionDenied");
					invalidLoginLabel.Visible = true;
					passwordTextbox.Text = "";
				}
			}
			else
			{
				// With no connection string there is no user lookup, only this message.
				invalidLoginLabel.Text = rm.GetString("invalidDatabase");
				invalidLoginLabel.Visible = true;
			}
			

		}

		private void learnAuthLinkButton_Click(object sender, System.EventArgs e) 
		{
			// Page_Load runs before this handler on postback, so these settings override the
			// visibility it set.
			learnAuthDiv.Visible = true;
			learnAuthLinkButton.Visible = false; 		
		}
	}
}
