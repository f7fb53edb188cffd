/*
 * Displays the message of the exception that the base page's error handler stored in session, or a
 * generic localized message when none is stored, for example when the page is opened directly.
 */
using System;
using System.Web;

using Telrino.Common.Utilities;

namespace Telrino.CustomerPortalAdmin
{
	public class ErrorPage : BasePage
	{
		protected System.Web.UI.WebControls.Literal errorHeaderLiteral;
		protected System.Web.UI.WebControls.Literal errorMessageLiteral;

        private void Page_Load(object sender, System.EventArgs e)
		{
            base.Page_Load (sender, e);

			StyleSheetsArray.Add(Utils.GetAppPath() + "/CSS/MainStyleSheet.css");
			BindStyleSheets();

			Exception ex = (Exception)Session["LastError"];
			// Removed as soon as it is read, so a refresh or a later visit does not show a stale
			// error.
			Session.Remove("LastError");

			if(ex == null)
			{
				errorMessageLiteral.Text = rm.GetString("unexpectedApplicationError");
			}
			else
			{
				errorMessageLiteral.Text = ex.Message;
			}

			errorHeaderLiteral.Text = rm.GetString("errorHeader");
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
