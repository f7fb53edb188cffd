/*
 * Serves the page that adds a new customer contact or edits an existing one, depending on whether
 * the query string carries a positive numeric id. On every request, Page_Load parses the id, runs
 * the permission and license check, and then loads the contact being edited or creates a blank
 * approved one, so the form fill and the update handler both work on _contact. On the first
 * request the form is filled from the contact and its company. On submit the contact is tied to a
 * company found or created by name and saved, and for a new contact an approval email is attempted
 * before the user is sent back to the main page.
 */
using System;
using System.Resources;
using Telrino.OnTime.DataLayer;
using Telrino.Common.Utilities;

namespace Telrino.CustomerPortalAdmin
{
	public class AddEditCustomer : Telrino.CustomerPortalAdmin.BasePage
	{
		/// <summary>
		/// Zero means add mode and any positive value is the id of an existing contact; it stays
		/// zero when the query string has no id.
		/// </summary>
		private int _contactIdToEdit = 0;
		/// <summary>
		/// Set again on every request, postbacks included, because page fields do not survive from
		/// one request to the next.
		/// </summary>
		private Telrino.OnTime.DataLayer.CustomerContact _contact = null;

		protected System.Web.UI.WebControls.Literal customerHeaderLiteral;
		protected System.Web.UI.WebControls.Literal companyInfoLiteral;
		protected System.Web.UI.WebControls.Literal companyLiteral;
		protected System.Web.UI.WebControls.TextBox companyTextbox;
		protected System.Web.UI.WebControls.RequiredFieldValidator companyRequiredFieldValidator;
		protected System.Web.UI.WebControls.Literal companyUrlLiteral;
		protected System.Web.UI.WebControls.TextBox companyUrlTextbox;
		protected System.Web.UI.WebControls.Literal contactInfoLiteral;
		protected System.Web.UI.WebControls.Literal firstNameLiteral;
		protected System.Web.UI.WebControls.TextBox firstNameTextbox;
		protected System.Web.UI.WebControls.RequiredFieldValidator firstNameRequiredFieldValidator;
		protected System.Web.UI.WebControls.Literal lastNameLiteral;
		protected System.Web.UI.WebControls.TextBox lastNameTextbox;
		protected System.Web.UI.WebControls.RequiredFieldValidator lastNameRequiredFieldValidator;
		protected System.Web.UI.WebControls.Literal emailLiteral;
		protected System.Web.UI.WebControls.TextBox emailTextbox;
		protected System.Web.UI.WebControls.RequiredFieldValidator emailRequiredFieldValidator;
		protected System.Web.UI.WebControls.Literal phoneLiteral;
		protected System.Web.UI.WebControls.TextBox phoneTextbox;
		protected System.Web.UI.WebControls.Literal passwordLiteral;
		protected System.Web.UI.WebControls.TextBox passwordTextbox;
		protected System.Web.UI.WebControls.RequiredFieldValidator passwordRequiredFieldValidator;
		protected System.Web.UI.WebControls.Literal confirmLiteral;
		protected System.Web.UI.WebControls.TextBox confirmTextbox;
		protected System.Web.UI.WebControls.RequiredFieldValidator confirmRequiredFieldValidator;
		protected System.Web.UI.WebControls.CompareValidator passwordCompareValidator;
		protected System.Web.UI.WebControls.Button updateButton;
		protected System.Web.UI.WebControls.Button backButton;

		private void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);

			StyleSheetsArray.Add(Utils.GetAppPath() + "/CSS/MainStyleSheet.css");
			BindStyleSheets();

			if(Request.QueryString["id"] != null)
			{
				// A non-numeric id throws here, and the base page's Error handler then stores the
				// exception and sends the user to the error page.
				_contactIdToEdit = int.Parse(Request.QueryString["id"]);
			}

			// Runs only after the id is parsed, because the license limit applies to adds and not
			// to edits.
			SecurityCheck();

			// if we are editing any specific contact
			if(_contactIdToEdit > 0)
			{
				CustomerContacts contacts = new CustomerContacts();
				_contact = contacts.GetByCustomerContactId(_contactIdToEdit);
			}
				// if we are adding a new contact
			else
			{
				_contact = new CustomerContact();
				// A contact added from this admin page starts out approved.
				_contact.Status = CustomerContactStatus.Approved;
			}

			Localize();

			SetDefaultControlFocus(companyTextbox.ClientID);

			if(!IsPostBack)
			{
				// Runs only on the first request, so a postback keeps what the user typed instead
				// of reloading the stored values over it.
				PutInAddEditMode();
			}
		}

		private void Localize()
		{
			if(_contactIdToEdit > 0)
			{
				customerHeaderLiteral.Text = rm.GetString("customerHeaderLiteralEdit");
				updateButton.Text = rm.GetString("udpateButton"); // typo here is intentional
			}
			else
			{
				customerHeaderLiteral.Text = rm.GetString("customerHeaderLiteralAdd");
				updateButton.Text = rm.GetString("addButton");
			}

			companyInfoLiteral.Text = rm.GetString("companyInfoLiteral");
			companyLiteral.Text = rm.GetString("company");
			companyUrlLiteral.Text = rm.GetString("companyUrl");
			contactInfoLiteral.Text = rm.GetString("contactInfoLiteral");
			firstNameLiteral.Text = rm.GetString("firstName");
			lastNameLiteral.Text = rm.GetString("lastName");
			emailLiteral.Text = rm.GetString("email");
			phoneLiteral.Text = rm.GetString("phone");
			passwordLiteral.Text = rm.GetString("password");
			confirmLiteral.Text = rm.GetString("confirm");

			backButton.Text = rm.GetString("backButton");

			companyRequiredFieldValidator.ErrorMessage = rm.GetString("fieldRequired");
			firstNameRequiredFieldValidator.ErrorMessage = rm.GetString("fieldRequired");
			lastNameRequiredFieldValidator.ErrorMessage = rm.GetString("fieldRequired");
			emailRequiredFieldValidator.ErrorMessage = rm.GetString("fieldRequired");

			passwordCompareValidator.ErrorMessage = rm.GetString("confirmPasswordInvalid");

		}

		#region Security Check
		private void SecurityCheck()
		{
			// The same permission is required for both adding and editing.
			if(!currentUser.Permissions.HasFeatureAccess(SecuredFeatures.EditCustomer))
			{
				throw new ApplicationException(rm.GetString("permissionDenied"));
			}

			// check for x number client licenses
			ActivationKey activationKey = ActivationKey.Deserialize();
			// Only adding uses up a license. For example, if the key reports 0 remaining, adding
			// throws, while editing contact 5 still passes.
			if(_contactIdToEdit == 0)
			{
				if(activationKey == null || (activationKey != null && activationKey.GetRemainingCustomerPortalLicenses() <= 0))
				{
					throw new ApplicationException(rm.GetString("customerLimitReachedError"));
				}
			}
		}
		#endregion

		protected override void OnInit(EventArgs e)
		{
			// Hooks the Load and button handlers before the base page rebuilds the control tree.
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
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			this.updateButton.Click += new System.EventHandler(this.updateButton_Click);

		}
		#endregion

		private void PutInAddEditMode()
		{
			// Null only when the edit lookup returned nothing, in which case the form stays empty.
			if(_contact != null)
			{
				Customers customers = new Customers();
				// A lookup that finds no customer leaves the company boxes empty while the contact
				// fields are still filled.
				Customer customer = customers.GetByCustomerId(_contact.CustomerId);
				if(customer != null)
				{
					companyTextbox.Text = customer.CompanyName;
					companyUrlTextbox.Text = customer.CompanyURL;
				}
				firstNameTextbox.Text = _contact.FirstName;
				lastNameTextbox.Text = _contact.LastName;
				emailTextbox.Text = _contact.Email;
				phoneTextbox.Text = _contact.Phone;
			}
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			Response.Redirect(Utils.GetAppPath() + "/Default.aspx?SelectedTab=0");
		}

		private void updateButton_Click(object sender, System.EventArgs e)
		{
			CustomerContacts contact = new CustomerContacts();
			// Email must be unique among contacts, and a match is accepted only when it is the
			// contact being edited. For example, editing contact 7 with its own address passes,
			// but an address that belongs to contact 9 is rejected.
			OnTime.DataLayer.CustomerContact cc = contact.GetByEmail(emailTextbox.Text);
			if(cc == null || (cc != null && cc.CustomerContactId == _contact.CustomerContactId))
			{			
				Customers customers = new Customers();
				// Companies are matched by name. An unknown name creates a new customer with the
				// entered URL, while a matched company keeps its stored URL even if the URL box
				// was changed.
				Customer customer = customers.GetByCompanyName(companyTextbox.Text);
				if(customer == null)
				{
					customer = new Customer();
					customer.CompanyName = companyTextbox.Text;
					customer.CompanyURL = companyUrlTextbox.Text;
					customers.AddCustomer(customer);
				}

				_contact.CustomerId = customer.CustomerId;
				_contact.FirstName = firstNameTextbox.Text;
				_contact.LastName = lastNameTextbox.Text;
				_contact.Email = emailTextbox.Text;
				_contact.Phone = phoneTextbox.Text;
				// On edit a blank password box leaves the stored password as it is; a new contact
				// always has the box's value encrypted and stored.
				if(passwordTextbox.Text != "" || _contact.CustomerContactId == 0)
				{
					_contact.Password = Security.EncryptString(passwordTextbox.Text);
				}

				if(_contactIdToEdit > 0)
				{
					contact.UpdateCustomerContact(_contact);
				}
				else
				{
					contact.AddCustomerContact(_contact);
					// The approval email is sent only for new contacts and only after the contact
					// has been saved.
					SendApprovalEmail(_contact);
				}

				Response.Redirect(Utils.GetAppPath() + "/Default.aspx?SelectedTab=0");
			}
			else
			{
				// Marking the email validator invalid shows the "exists" message next to the email
				// box, and the page renders again without saving anything.
				emailRequiredFieldValidator.IsValid = false;
				emailRequiredFieldValidator.ErrorMessage = rm.GetString("emailExists");
			}
		}

		/// <summary>
		/// Any failure, such as missing settings or a mail error, is swallowed, so the add still
		/// completes and the redirect still happens.
		/// </summary>
		private void SendApprovalEmail(CustomerContact contact)
		{
			try
			{
				OnTime.DataLayer.CustomerPortalSettingsHandler configManager = new Telrino.OnTime.DataLayer.CustomerPortalSettingsHandler();
				Telrino.OnTime.DataLayer.CustomerPortalSettings settings = configManager.GetCustomerPortalSettings();
				if(settings.SendApprovalEmail == true)
				{
					Telrino.OnTime.DataLayer.MailMessage message = new MailMessage();
					message.EmailFrom = settings.FromEmailAddress;
					message.MessageType = Telrino.Plugins.Mail.MessageType.Plain;
					message.AddEmailTo(contact.Email);
					// The template's [email] and [password] placeholders are replaced with the
					// contact's address and the decrypted password.
					message.EmailMessage = settings.RegistrationApprovalEmailMessage.Replace("[email]", contact.Email).Replace("[password]", Security.DecryptString(contact.Password));
					message.EmailSubject = settings.RegistrationApprovalEmailSubject;
					Telrino.OnTime.DataLayer.Mail mail = OnTime.DataLayer.Mail.CreateInstance();
					mail.SendEmail(message);
				}
			}
			catch
			{
				// dont worry about exceptions right now. we will be notified if its something the user needs to know
			}
		}

	}
}
