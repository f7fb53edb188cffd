namespace Telrino.CustomerPortalAdmin
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using Telrino.Common.Utilities;
	using Telrino.OnTime.DataLayer;

	/// <summary>
	/// The Customers tab: the customer contacts with their company, filtered by the signed-in user's
	/// status filter, each linking to AddEditCustomer.aspx. New contacts (self-registered ones) can be
	/// approved, which sends the approval e-mail when the settings ask for it, or rejected.
	/// </summary>
	public class CustomersControl : BaseControl
	{
		protected System.Web.UI.WebControls.Repeater customersRepeater;
		protected System.Web.UI.WebControls.Literal noCustomersLiteral;

		private CustomerPortalSettings _settings = null;

		/// <summary>
		/// Write-only. Set by the hosting page before Load; used for the approval e-mail.
		/// </summary>
		public CustomerPortalSettings Settings
		{
			set { _settings = value; }
		}

		/// <summary>
		/// The list is bound on the first request only; on a postback the repeater comes back from
		/// view state so the clicked button raises its command.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if ( !IsPostBack )
			{
				LoadCustomers();
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.customersRepeater.ItemDataBound += new System.Web.UI.WebControls.RepeaterItemEventHandler(this.customersRepeater_ItemDataBound);
			this.customersRepeater.ItemCommand += new System.Web.UI.WebControls.RepeaterCommandEventHandler(this.customersRepeater_ItemCommand);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void LoadCustomers()
		{
			CustomerContacts contacts = new CustomerContacts();
			DataView dv = new DataView(contacts.GetAllDataSet().Tables[0]);
			if ( currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterUseStatus )
			{
				dv.RowFilter = "Status = " + currentUser.Settings.CustomerPortalAdminSettings.CustomersFilterStatus;
			}
			dv.Sort = "CompanyName, LastName, FirstName";

			customersRepeater.DataSource = dv;
			customersRepeater.DataBind();

			noCustomersLiteral.Visible = dv.Count == 0;
			noCustomersLiteral.Text = rm.GetString("noCustomers");
		}

		private string GetStatusText(CustomerContactStatus status)
		{
			switch ( status )
			{
				case CustomerContactStatus.New:
					return rm.GetString("statusNew");
				case CustomerContactStatus.Approved:
					return rm.GetString("statusApproved");
				case CustomerContactStatus.Rejected:
					return rm.GetString("statusRejected");
				default:
					return status.ToString();
			}
		}

		private void customersRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			switch ( e.Item.ItemType )
			{
				case ListItemType.Header:
					((Literal)e.Item.FindControl("companyHeaderLiteral")).Text	= rm.GetString("company").TrimEnd(':');
					((Literal)e.Item.FindControl("nameHeaderLiteral")).Text		= rm.GetString("name");
					((Literal)e.Item.FindControl("emailHeaderLiteral")).Text	= rm.GetString("email").TrimEnd(':');
					((Literal)e.Item.FindControl("phoneHeaderLiteral")).Text	= rm.GetString("phone").TrimEnd(':');
					((Literal)e.Item.FindControl("statusHeaderLiteral")).Text	= rm.GetString("status");
					break;

				case ListItemType.Item:
				case ListItemType.AlternatingItem:
					DataRowView dataItem	= (DataRowView)e.Item.DataItem;
					string id				= dataItem["CustomerContactId"].ToString();
					CustomerContactStatus status = (CustomerContactStatus)Convert.ToInt32(dataItem["Status"]);

					Literal literal			= (Literal)e.Item.FindControl("companyLiteral");
					literal.Text			= Server.HtmlEncode(dataItem["CompanyName"].ToString());

					HyperLink link			= (HyperLink)e.Item.FindControl("nameHyperLink");
					link.Text				= Server.HtmlEncode(dataItem["FirstName"] + " " + dataItem["LastName"]);
					link.NavigateUrl		= Utils.GetAppPath() + "/AddEditCustomer.aspx?id=" + id;

					literal					= (Literal)e.Item.FindControl("emailLiteral");
					literal.Text			= Server.HtmlEncode(dataItem["Email"].ToString());
					literal					= (Literal)e.Item.FindControl("phoneLiteral");
					literal.Text			= Server.HtmlEncode(dataItem["Phone"].ToString());
					literal					= (Literal)e.Item.FindControl("statusLiteral");
					literal.Text			= GetStatusText(status);

					// Only contacts still waiting for a decision can be approved or rejected.
					Button button			= (Button)e.Item.FindControl("approveButton");
					button.Text				= rm.GetString("approveButton");
					button.CommandArgument	= id;
					button.Visible			= status == CustomerContactStatus.New;
					button					= (Button)e.Item.FindControl("rejectButton");
					button.Text				= rm.GetString("rejectButton");
					button.CommandArgument	= id;
					button.Visible			= status == CustomerContactStatus.New;
					break;
			}
		}

		private void customersRepeater_ItemCommand(object source, RepeaterCommandEventArgs e)
		{
			CustomerContacts contacts	= new CustomerContacts();
			CustomerContact contact		= contacts.GetByCustomerContactId(int.Parse((string)e.CommandArgument));
			if ( contact != null && contact.Status == CustomerContactStatus.New )
			{
				if ( e.CommandName == "Approve" )
				{
					contact.Status = CustomerContactStatus.Approved;
					contacts.UpdateCustomerContact(contact);
					SendApprovalEmail(contact);
				}
				else if ( e.CommandName == "Reject" )
				{
					contact.Status = CustomerContactStatus.Rejected;
					contacts.UpdateCustomerContact(contact);
				}
			}

			// A fresh GET shows the list with the new status and stops a refresh from re-posting.
			Response.Redirect(Request.Url.ToString());
		}

		/// <summary>
		/// The same e-mail AddEditCustomer sends for a contact it adds.
		/// </summary>
		private void SendApprovalEmail(CustomerContact contact)
		{
			try
			{
				if ( _settings != null && _settings.SendApprovalEmail )
				{
					MailMessage message		= new MailMessage();
					message.EmailFrom		= _settings.FromEmailAddress;
					message.MessageType		= Telrino.Plugins.Mail.MessageType.Plain;
					message.AddEmailTo(contact.Email);
					message.EmailMessage	= _settings.RegistrationApprovalEmailMessage.Replace("[email]", contact.Email).Replace("[password]", Security.DecryptString(contact.Password));
					message.EmailSubject	= _settings.RegistrationApprovalEmailSubject;
					Mail.CreateInstance().SendEmail(message);
				}
			}
			catch
			{
				// as in AddEditCustomer, a mail failure does not stop the approval
			}
		}
	}
}
