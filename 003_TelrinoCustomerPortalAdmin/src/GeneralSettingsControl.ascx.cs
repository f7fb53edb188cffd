/*
 * Shows and edits the customer portal's general settings: registration options, the sender address
 * and base URL, and the subjects and bodies of the notification, registration approval and
 * forgotten password emails. The host hands in a CustomerPortalSettings object through Settings.
 * On the first request LoadSettings copies its eleven values into the check boxes and text boxes.
 * On a save click the handler copies the same eleven values back and passes the object to
 * CustomerPortalSettingsHandler.UpdateCustomerPortalSettings, while the labels and button caption
 * are filled on every request.
 */
namespace Telrino.CustomerPortalAdmin {
    #region Namespace Dependencies
    using System;
    using System.Data;
    using ComponentArt.Web.UI;
    using Telrino.Common.Utilities;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Telrino.OnTime.DataLayer;
    #endregion

    public class GeneralSettingsControl : BaseControl {
        protected System.Web.UI.WebControls.CheckBox allowSelfRegistrationCheckBox;
        protected System.Web.UI.WebControls.Literal allowSelfRegistrationLiteral;
        protected System.Web.UI.WebControls.CheckBox requireApprovalCheckBox;
        protected System.Web.UI.WebControls.Literal requireApprovalLiteral;
        protected System.Web.UI.WebControls.Literal registrationApprovalEmailLiteral;
        protected System.Web.UI.WebControls.TextBox registrationApprovalEmailTextBox;
        protected System.Web.UI.WebControls.CheckBox sendApprovalEmailCheckBox;
        protected System.Web.UI.WebControls.Literal sendApprovalEmailLiteral;
        protected System.Web.UI.WebControls.Literal registrationLiteral;
        protected System.Web.UI.WebControls.Literal registrationApprovalEmailSubjectLiteral;
        protected System.Web.UI.WebControls.TextBox registrationApprovalEmailSubjectTextBox;
        protected System.Web.UI.WebControls.Literal fromAddressLiteral;
        protected System.Web.UI.WebControls.TextBox fromAddressTextBox;
        protected System.Web.UI.WebControls.Literal forgottenPasswordLiteral;
        protected System.Web.UI.WebControls.Literal forgotPasswordSubjectLiteral;
        protected System.Web.UI.WebControls.TextBox forgotPasswordSubjectTextBox;
        protected System.Web.UI.WebControls.Literal forgotPasswordEmailLiteral;
        protected System.Web.UI.WebControls.TextBox forgotPasswordEmailTextBox;
        protected System.Web.UI.WebControls.Literal baseUrlLiteral;
        protected System.Web.UI.WebControls.TextBox baseUrlTextBox;
        protected System.Web.UI.WebControls.Literal notificationHeaderLiteral;
        protected System.Web.UI.WebControls.Literal notificationEmailSubjectLiteral;
        protected System.Web.UI.WebControls.TextBox notificationEmailSubjectTextBox;
        protected System.Web.UI.WebControls.Literal notificationEmailMessageLiteral;
        protected System.Web.UI.WebControls.TextBox notificationEmailMessageTextBox;
        protected System.Web.UI.WebControls.Button saveButton;

        /// <summary>
        /// Assigned only through Settings and null until then. LoadSettings and saveButton_Click
        /// both dereference it without a check, so the host must assign it before Load on the first
        /// request and before the click handler runs on a postback.
        /// </summary>
        CustomerPortalSettings _settings = null;
        #region Event Handlers
        #region Page_Load
        private void Page_Load( object sender, System.EventArgs e ) {
            Localize();

            // Inputs are filled from the settings only on the first request. On a postback the
            // Click event fires after Load, so reloading here would overwrite the user's edits
            // with the stored values before saveButton_Click reads them.
            if( !IsPostBack ) {
                LoadSettings();
            }
        }
        #endregion

        #region Localize
        /// <summary>
        /// Each Literal and the save button caption are set from rm.GetString, using a key equal to
        /// the control's own field name. This runs on postbacks as well as on the first request.
        /// </summary>
        private void Localize() {
            notificationHeaderLiteral.Text = rm.GetString( "notificationHeaderLiteral" );
            notificationEmailSubjectLiteral.Text = rm.GetString( "notificationEmailSubjectLiteral" );
            notificationEmailMessageLiteral.Text = rm.GetString( "notificationEmailMessageLiteral" );
            registrationLiteral.Text = rm.GetString( "registrationLiteral" );
            allowSelfRegistrationLiteral.Text = rm.GetString( "allowSelfRegistrationLiteral" );
            requireApprovalLiteral.Text = rm.GetString( "requireApprovalLiteral" );
            fromAddressLiteral.Text = rm.GetString( "fromAddressLiteral" );
            baseUrlLiteral.Text = rm.GetString( "baseUrlLiteral" );
            sendApprovalEmailLiteral.Text = rm.GetString( "sendApprovalEmailLiteral" );
            registrationApprovalEmailSubjectLiteral.Text = rm.GetString( "registrationApprovalEmailSubjectLiteral" );
            registrationApprovalEmailLiteral.Text = rm.GetString( "registrationApprovalEmailLiteral" );
            forgottenPasswordLiteral.Text = rm.GetString( "forgottenPasswordLiteral" );
            forgotPasswordSubjectLiteral.Text = rm.GetString( "forgotPasswordSubjectLiteral" );
            forgotPasswordEmailLiteral.Text = rm.GetString( "forgotPasswordEmailLiteral" );
            saveButton.Text = rm.GetString( "saveButton" );
        }
        #endregion

        #region OnInit
        /// <summary>
        /// InitializeComponent attaches the Click and Load handlers during Init, which is early
        /// enough for both events to reach this control.
        /// </summary>
        override protected void OnInit( System.EventArgs e ) {
            InitializeComponent();
            base.OnInit( e );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.saveButton.Click += new System.EventHandler( this.saveButton_Click );
            this.Load += new System.EventHandler( this.Page_Load );
        }
        #endregion
        #endregion

        #region Public Properties
        /// <summary>
        /// Write-only, and it keeps the reference itself, so the values saveButton_Click writes are
        /// also seen by any caller holding the same object.
        /// </summary>
        public CustomerPortalSettings Settings {
            set {
                _settings = value;
            }
        }
        #endregion

        #region Load Settings
        /// <summary>
        /// Maps each settings property to one input. saveButton_Click writes the same eleven
        /// properties back in the same order, so a new setting has to be added in both methods.
        /// </summary>
        private void LoadSettings() {
            notificationEmailSubjectTextBox.Text = _settings.NotificationEmailSubject;
            notificationEmailMessageTextBox.Text = _settings.NotificationEmailMessage;
            allowSelfRegistrationCheckBox.Checked = _settings.AllowSelfRegistration;
            requireApprovalCheckBox.Checked = _settings.RequireRegistrationApproval;
            fromAddressTextBox.Text = _settings.FromEmailAddress;
            baseUrlTextBox.Text = _settings.CustomerPortalBaseUrl;
            sendApprovalEmailCheckBox.Checked = _settings.SendApprovalEmail;
            registrationApprovalEmailSubjectTextBox.Text = _settings.RegistrationApprovalEmailSubject;
            registrationApprovalEmailTextBox.Text = _settings.RegistrationApprovalEmailMessage;
            forgotPasswordSubjectTextBox.Text = _settings.ForgotPasswordEmailSubject;
            forgotPasswordEmailTextBox.Text = _settings.ForgotPasswordEmailMessage;
        }
        #endregion

        #region saveButton_Click
        /// <summary>
        /// Input values are copied without validation or trimming, so an empty text box stores an
        /// empty string. The whole object is then saved in a single UpdateCustomerPortalSettings
        /// call.
        /// </summary>
        private void saveButton_Click( object sender, System.EventArgs e ) {
            _settings.NotificationEmailSubject = notificationEmailSubjectTextBox.Text;
            _settings.NotificationEmailMessage = notificationEmailMessageTextBox.Text;
            _settings.AllowSelfRegistration = allowSelfRegistrationCheckBox.Checked;
            _settings.RequireRegistrationApproval = requireApprovalCheckBox.Checked;
            _settings.FromEmailAddress = fromAddressTextBox.Text;
            _settings.CustomerPortalBaseUrl = baseUrlTextBox.Text;
            _settings.SendApprovalEmail = sendApprovalEmailCheckBox.Checked;
            _settings.RegistrationApprovalEmailSubject = registrationApprovalEmailSubjectTextBox.Text;
            _settings.RegistrationApprovalEmailMessage = registrationApprovalEmailTextBox.Text;
            _settings.ForgotPasswordEmailSubject = forgotPasswordSubjectTextBox.Text;
            _settings.ForgotPasswordEmailMessage = forgotPasswordEmailTextBox.Text;

            // A new handler is created for each save. Nothing is reloaded afterwards, so the
            // inputs keep showing the values just submitted.
            Telrino.OnTime.DataLayer.CustomerPortalSettingsHandler csh = new Telrino.OnTime.DataLayer.CustomerPortalSettingsHandler();
            csh.UpdateCustomerPortalSettings( _settings );
        }
        #endregion

    }
}
