// BasePage.cs

using System;
using System.Collections;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.Common.Utilities;

namespace Telrino.CustomerPortalAdmin
{
	public class BasePage :	System.Web.UI.Page
	{
	    private HeaderControl headerControl = null;
		private FooterControl footerControl = null;
		private ArrayList styleSheetsArray = null;

		protected ResourceManager rm = null;
		protected User currentUser = null;
		protected ActivationKey activationKey = null;

		protected System.Web.UI.HtmlControls.HtmlGenericControl htmlTag;
		protected System.Web.UI.HtmlControls.HtmlGenericControl headTag;
		protected System.Web.UI.HtmlControls.HtmlGenericControl bodyTag;
		protected System.Web.UI.HtmlControls.HtmlGenericControl mainPageDiv;
		protected System.Web.UI.HtmlControls.HtmlGenericControl titleTag;

        private string _referringPage = null;

		public HeaderControl HeaderControl
		{
			get {return headerControl;}
		}

		public FooterControl FooterControl
		{
			get{ return footerControl;}
		}

		public ArrayList StyleSheetsArray
		{
			get { return styleSheetsArray; }
		}

        public string ReferringPage
        {
            get{ return _referringPage; }
        }

		public BasePage()
		{
			styleSheetsArray = new ArrayList();
		}

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit (e);

			rm  = (ResourceManager)Application["rm"];
			if(User.Identity.Name == "")
				currentUser = null;
			else
				currentUser = (User)Session["CurrentUser"];

            RegisterClientScriptBlock("localizedDate", Utils.GetLocalizedDateFunctionJS());

			// load controls and put them into the page
			headerControl = (HeaderControl)LoadControl(Utils.GetAppPath() + "/Controls/HeaderControl.ascx");
			footerControl = (FooterControl)LoadControl(Utils.GetAppPath() + "/Controls/FooterControl.ascx");

			// collect all the contents of the aspx page
			HtmlForm form = new HtmlForm();
			form.ID = "MainForm";
			form.Controls.Add(headerControl);

			int i;
			for (i = Controls.Count;i>0;i--) 
			{
				Control ctl = Controls[0];
				form.Controls.Add(ctl);
				Controls.Remove(ctl);
			}
			
			form.Controls.Add(footerControl);

			// put the controls and html tags into a div tag, to insert the style sheets link to the HEAD attribute.
			htmlTag = new HtmlGenericControl("HTML");
			headTag = new HtmlGenericControl("HEAD");
			bodyTag = new HtmlGenericControl("body");
			titleTag = new HtmlGenericControl("title");
			titleTag.InnerText = rm.GetString("pageTitle");
			headTag.Controls.Add(titleTag);
			
			mainPageDiv = new HtmlGenericControl("DIV");
			mainPageDiv.Attributes.Add("class", "BasePage");
			mainPageDiv.Controls.Add(form);

			bodyTag.Controls.Add(mainPageDiv);

			htmlTag.Controls.Add(headTag);
			htmlTag.Controls.Add(bodyTag);

			Controls.Add(htmlTag);

			// Add validators to the Page.Validators collection if any exist
			foreach (Control c in form.Controls)
			{
				if (c is IValidator)
					Validators.Add((IValidator)c);

				AddValidators( c );
			}

			// Event handlers
			this.Unload += new EventHandler(this.BasePage_Unload);
			this.Error += new EventHandler(this.BasePage_Error);
		}

		private void AddValidators(Control parent)
		{
			foreach(Control c in parent.Controls)
			{
				if (c is IValidator)
					Validators.Add((IValidator)c);

				AddValidators( c );
			}
		}

		public void BindStyleSheets()
		{
			if(StyleSheetsArray.Count > 0)
			{

				foreach(string s in StyleSheetsArray)
					headTag.Controls.Add(new LiteralControl("<LINK href=\"" + s + "\" type=\"text/css\" rel=\"stylesheet\">"));
			}
		}

		protected virtual void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				if(Request.UrlReferrer != null)
				{
					_referringPage = Request.UrlReferrer.ToString();
					ViewState["ReferringPage"] = ReferringPage;
				}
                
			}
			else
			{
				if(ViewState["ReferringPage"] != null)
					_referringPage = (string)ViewState["ReferringPage"];
			}

			PerformProductKeyChecks();
		}

		private void PerformProductKeyChecks()
		{
			AppSettings settings = (AppSettings)System.AppDomain.CurrentDomain.GetData("AppSettings");
			activationKey = ActivationKey.Deserialize();

			ArrayList doNotCheckArray = new ArrayList();
			doNotCheckArray.Add(Utils.GetAppPath().ToLower() + "/errorpage.aspx".ToLower());
			doNotCheckArray.Add(Utils.GetAppPath().ToLower() + "/login.aspx".ToLower());
			doNotCheckArray.Add(Utils.GetAppPath().ToLower() + "/registration.aspx".ToLower());
			doNotCheckArray.Sort();

			if(doNotCheckArray.BinarySearch(this.Request.Url.AbsolutePath.ToLower()) < 0)
			{
				// we are not at the ErrorPage.aspx and not at the Login.aspx. should perform checks
				if(activationKey == null)
				{
					throw new ApplicationException(rm.GetString("noCustomerPortalActivationError"));
				}
				if(!activationKey.VerifyClientAccess(ValidProducts.OnTimeForCustomerPortal))
				{
					throw new ApplicationException(rm.GetString("noCustomerPortalActivationError"));
				}

				// Check Date. If demo, or NewInstallation not expired, then its ok. Else, if demo is expired, or is running on 
				// new installation beyond free term, prompt to register
				DateTime now = DateTime.Now;
				DateTime expiry = activationKey.GetProductExpiration();

				if(activationKey.IsDemo || activationKey.IsNewInstallation)
				{
					if(expiry < now)
					{
						//there's no point in displaying footer info
						//The registration page will show it all now
						Response.Redirect(Utils.GetAppPath() + "/Registration.aspx");
					}
					else
					{
						if(expiry < now.AddYears(1))	// even though trial is for 30 days, after leap year, there could be 31
						{
							int days = (expiry - now).Days;
							footerControl.footerLiteral.Text = String.Format(rm.GetString("demoInfo"), days, expiry.ToShortDateString(), Utils.GetAppPath() + "/Registration.aspx");
						}
					}
				}
			}
		}

		private void BasePage_Unload(object sender, EventArgs e)
		{
			if(currentUser != null)
			{
				Users users = new Users();
				users.UpdateUserSettings(currentUser);
			}
		}

		private void BasePage_Error(object sender, EventArgs e)
		{
			Session["LastError"] = Context.Error;
			Response.Redirect("~/ErrorPage.aspx");
		}

		public void GoBack()
		{
			GoBack(Utils.GetAppPath() + "");
		}

		/// <summary>
		/// Redirects to the Referring Page if it exists, else redirects to the url specified in the parameter.
		/// </summary>
		/// <param name="defaultURL">The url to redirect to if the referring page does not exist.</param>
		public void GoBack(string defaultURL)
		{
			if(ReferringPage != null && ReferringPage != Request.Url.ToString())
			{
				// make sure there's a referring url and not just its own URL
				if(ReferringPage == "")
					Response.Redirect("/");
				else
					Response.Redirect(ReferringPage);
			}
			if(defaultURL ==  "")
				defaultURL = "/";

			Response.Redirect(defaultURL);
		}

		/// <summary>
		/// Sets the Client Side control focus.
		/// </summary>
		/// <param name="controlName">Name of the control to focus to</param>
		public void SetDefaultControlFocus(string controlName)
		{
			string script = "<script language='javascript'>" +
				"var o = document.getElementById('" + controlName + "'); if(o != null) o.focus();</script>";
			RegisterStartupScript("defaultControlFocus", script);
		}
	}
}
