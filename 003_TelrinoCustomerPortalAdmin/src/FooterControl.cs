namespace Telrino.CustomerPortalAdmin
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using Telrino.Common.Utilities;
	using Telrino.OnTime.DataLayer;

	/// <summary>
	/// Placeholder footer. footerLiteral is public so the page can fill it, and this control sets
	/// no text of its own.
	/// </summary>
	public abstract class FooterControl : BaseControl
	{
		public System.Web.UI.WebControls.Literal footerLiteral;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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
		#endregion
	}
}
