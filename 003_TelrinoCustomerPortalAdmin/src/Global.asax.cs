/*
 * Sets up application-wide state at startup. It stores the base directory for the utility methods,
 * puts the shared resource manager in Application["rm"] where the base page reads it, stores a
 * library key, places the deserialized app settings in AppDomain data for the product key checks,
 * and turns off the data layer cache. Each new session is signed out of forms authentication and
 * its first request is replayed.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using Telrino.Common.Utilities;

namespace Telrino.CustomerPortalAdmin
{
	public class Global : System.Web.HttpApplication
	{
		private System.ComponentModel.IContainer components = null;
	
		public Global()
		{
			InitializeComponent();
		}	
	
		protected void Application_Start(Object sender, EventArgs e)
		{
			#region Set the Application path for All static Utils
			// Set the Application Path
			try
			{
				string path = System.AppDomain.CurrentDomain.BaseDirectory;
				// Adds a trailing backslash so file names can be appended directly to the path.
				if(!path.EndsWith(@"\"))
					path += @"\";
				Utils.ApplicationAssemblyPath = path;
			}
			catch
			{
				// don't do anything, as its not the right spot for this.
			}
			#endregion

			#region Store Localized Error Messages
            System.Resources.ResourceManager res = new System.Resources.ResourceManager("Telrino.CustomerPortalAdmin.CustomerPortalAdmin", System.Reflection.Assembly.GetExecutingAssembly());
			Application["rm"] = res;


			#endregion

			#region Configure Component Art Web.UI Key
            Application["ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for OnTime only.";
			#endregion

			#region Initialize the App settings
            Telrino.OnTime.Settings.AppSettings settings = Telrino.OnTime.Settings.AppSettings.Deserialize(System.AppDomain.CurrentDomain.BaseDirectory + "\\ontime.config");
			// The base page's product key check reads these settings back from AppDomain data
			// under this same key.
			System.AppDomain.CurrentDomain.SetData("AppSettings", settings);
			#endregion

			Telrino.OnTime.DataLayer.Cache.EnableCache = false;
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
			// to clear the Back button of the browser so authentication is always required
			FormsAuthentication.SignOut();
			// Redirecting to the same URL ends the current request, so the replayed request
			// arrives without the forms ticket that was just cleared.
			Response.Redirect(Request.Url.ToString());
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
		}
		protected void Application_Error(Object sender, EventArgs e)
		{
		}

		protected void Session_End(Object sender, EventArgs e)
		{
			FormsAuthentication.SignOut();
		}

		protected void Application_End(Object sender, EventArgs e)
		{
		}
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
