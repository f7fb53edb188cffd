namespace Telrino.CustomerPortalAdmin
{
	using System;
	using System.Resources;
	using Telrino.OnTime.DataLayer;

	/// <summary>
	/// Base class of the site's user controls. It hands its subclasses the application's resource
	/// manager and the signed-in user of the session, both set in OnInit before Load runs. The user
	/// is the session's own instance, so settings changed through it are saved with it when the
	/// page unloads.
	/// </summary>
	public class BaseControl : System.Web.UI.UserControl
	{
		protected ResourceManager rm = null;
		protected User currentUser = null;

		override protected void OnInit(EventArgs e)
		{
			base.OnInit(e);

			rm = (ResourceManager)Application["rm"];
			if(Context.User == null || Context.User.Identity.Name == "")
				currentUser = null;
			else
				currentUser = (User)Session["CurrentUser"];
		}
	}
}
