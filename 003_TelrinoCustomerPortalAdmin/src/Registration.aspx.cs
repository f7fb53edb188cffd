using System;
using Telrino.OnTime.Settings;
using Telrino.Common.Utilities;

namespace Telrino.CustomerPortalAdmin
{
	/// <summary>
	/// Static page showing localized registration text; it has no input or actions.
	/// </summary>
	public class Registration : Telrino.CustomerPortalAdmin.BasePage
	{
		protected System.Web.UI.WebControls.Literal registrationHeaderLiteral;
		protected System.Web.UI.WebControls.Literal registrationMessageLiteral;

		private void Page_Load(object sender, System.EventArgs e) 
		{
			// The base load runs first, which sets up the resource manager used by LocalizePage.
			base.Page_Load(sender, e);

			StyleSheetsArray.Add(Utils.GetAppPath() + "/CSS/MainStyleSheet.css");
			BindStyleSheets();
			// Labels are set on every request, postbacks included, because the text always comes
			// from the resource manager.
			LocalizePage();

		}

		private void LocalizePage()
		{
			registrationHeaderLiteral.Text = rm.GetString("registrationHeader");
			registrationMessageLiteral.Text = rm.GetString("registrationMessage");
		}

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
			this.Load += new System.EventHandler(this.Page_Load);		
		}
	}
}
