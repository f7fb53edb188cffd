/*
 * A modal dialog for adding or editing a mail account. The id set through MailAccountId before the
 * form loads decides the mode: a nonzero id has its stored account loaded into the fields, while 0
 * keeps the designer defaults. On OK the fields are copied into a new MailAccount and passed to
 * MailAccounts.Save. Cancel closes the dialog without saving, through the DialogResult the
 * designer gives its button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using Telrino.Common.Utilities;
using Telrino.OnTime.Settings;
using Telrino.OnTime.DataLayer;

namespace Telrino.OnTime.EmailServiceController {
	/// <summary>
	/// Adds a mail account, or edits the one MailAccountId names, and saves it through
	/// MailAccounts. ShowDialog returns OK after a save.
	/// </summary>
	public class AddEditAccountForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.TextBox serverTextBox;
		private System.Windows.Forms.Label portLabel;
		private System.Windows.Forms.NumericUpDown portNumericUpDown;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label timerIntervalLabel;
		private System.Windows.Forms.NumericUpDown timerIntervalNumericUpDown;
		private System.Windows.Forms.CheckBox isActiveCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private Telrino.OnTime.Settings.AppSettings _settings;
		public Telrino.OnTime.Settings.AppSettings Settings{
			set{_settings=value;}
		}
		/// <summary>
		/// Read only in AddEditAccountForm_Load and okButton_Click, so it must be set before
		/// ShowDialog.
		/// </summary>
		private int _mailAccountId=0;
		/// <summary>
		/// The account to edit; left at 0, the form adds a new account.
		/// </summary>
		public int MailAccountId{
			set{_mailAccountId=value;}
		}
		private System.Resources.ResourceManager _rm;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AddEditAccountForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// InitializeComponent runs first so the controls and their res_ placeholder texts
			// exist before the form goes to LocalizeControls.
			_rm=new System.Resources.ResourceManager("Telrino.OnTime.EmailServiceController.EmailServiceControllerStrings",Assembly.GetExecutingAssembly());

			Utils.LocalizeControls(this,_rm,"res_");
			CenterToParent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.serverLabel = new System.Windows.Forms.Label();
			this.serverTextBox = new System.Windows.Forms.TextBox();
			this.portLabel = new System.Windows.Forms.Label();
			this.portNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.timerIntervalLabel = new System.Windows.Forms.Label();
			this.timerIntervalNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.isActiveCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.portNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.timerIntervalNumericUpDown)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.serverLabel);
			this.groupBox1.Controls.Add(this.serverTextBox);
			this.groupBox1.Controls.Add(this.portLabel);
			this.groupBox1.Controls.Add(this.portNumericUpDown);
			this.groupBox1.Controls.Add(this.userNameLabel);
			this.groupBox1.Controls.Add(this.userNameTextBox);
			this.groupBox1.Controls.Add(this.passwordLabel);
			this.groupBox1.Controls.Add(this.passwordTextBox);
			this.groupBox1.Controls.Add(this.timerIntervalLabel);
			this.groupBox1.Controls.Add(this.timerIntervalNumericUpDown);
			this.groupBox1.Controls.Add(this.isActiveCheckBox);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(336, 188);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "res_addEditAccount_GroupBox";
			// 
			// serverLabel
			// 
			this.serverLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.serverLabel.Location = new System.Drawing.Point(12, 27);
			this.serverLabel.Name = "serverLabel";
			this.serverLabel.Size = new System.Drawing.Size(132, 16);
			this.serverLabel.TabIndex = 0;
			this.serverLabel.Text = "res_server_Label";
			// 
			// serverTextBox
			// 
			this.serverTextBox.Location = new System.Drawing.Point(148, 24);
			this.serverTextBox.Name = "serverTextBox";
			this.serverTextBox.Size = new System.Drawing.Size(176, 20);
			this.serverTextBox.TabIndex = 1;
			this.serverTextBox.Text = "";
			// 
			// portLabel
			// 
			this.portLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.portLabel.Location = new System.Drawing.Point(12, 55);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new System.Drawing.Size(132, 16);
			this.portLabel.TabIndex = 2;
			this.portLabel.Text = "res_port_Label";
			// 
			// portNumericUpDown
			// 
			this.portNumericUpDown.Location = new System.Drawing.Point(148, 52);
			this.portNumericUpDown.Maximum = new System.Decimal(new int[] {65535, 0, 0, 0});
			this.portNumericUpDown.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.portNumericUpDown.Name = "portNumericUpDown";
			this.portNumericUpDown.Size = new System.Drawing.Size(72, 20);
			this.portNumericUpDown.TabIndex = 3;
			this.portNumericUpDown.Value = new System.Decimal(new int[] {110, 0, 0, 0});
			// 
			// userNameLabel
			// 
			this.userNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.userNameLabel.Location = new System.Drawing.Point(12, 83);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(132, 16);
			this.userNameLabel.TabIndex = 4;
			this.userNameLabel.Text = "res_userName_Label";
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.Location = new System.Drawing.Point(148, 80);
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.Size = new System.Drawing.Size(176, 20);
			this.userNameTextBox.TabIndex = 5;
			this.userNameTextBox.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.passwordLabel.Location = new System.Drawing.Point(12, 111);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(132, 16);
			this.passwordLabel.TabIndex = 6;
			this.passwordLabel.Text = "res_password_Label";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(148, 108);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(176, 20);
			this.passwordTextBox.TabIndex = 7;
			this.passwordTextBox.Text = "";
			// 
			// timerIntervalLabel
			// 
			this.timerIntervalLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.timerIntervalLabel.Location = new System.Drawing.Point(12, 139);
			this.timerIntervalLabel.Name = "timerIntervalLabel";
			this.timerIntervalLabel.Size = new System.Drawing.Size(132, 16);
			this.timerIntervalLabel.TabIndex = 8;
			this.timerIntervalLabel.Text = "res_timerInterval_Label";
			// 
			// timerIntervalNumericUpDown
			// 
			this.timerIntervalNumericUpDown.Location = new System.Drawing.Point(148, 136);
			this.timerIntervalNumericUpDown.Maximum = new System.Decimal(new int[] {1440, 0, 0, 0});
			this.timerIntervalNumericUpDown.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.timerIntervalNumericUpDown.Name = "timerIntervalNumericUpDown";
			this.timerIntervalNumericUpDown.Size = new System.Drawing.Size(72, 20);
			this.timerIntervalNumericUpDown.TabIndex = 9;
			this.timerIntervalNumericUpDown.Value = new System.Decimal(new int[] {5, 0, 0, 0});
			// 
			// isActiveCheckBox
			// 
			this.isActiveCheckBox.Checked = true;
			this.isActiveCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.isActiveCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.isActiveCheckBox.Location = new System.Drawing.Point(148, 164);
			this.isActiveCheckBox.Name = "isActiveCheckBox";
			this.isActiveCheckBox.Size = new System.Drawing.Size(176, 20);
			this.isActiveCheckBox.TabIndex = 10;
			this.isActiveCheckBox.Text = "res_isActive_CheckBox";
			// 
			// okButton
			// 
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(180, 200);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "res_ok_Button";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(264, 200);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "res_cancel_Button";
			// 
			// AddEditAccountForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(352, 232);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddEditAccountForm";
			this.ShowInTaskbar = false;
			this.Text = "res_addEditAccount_Title";
			this.Load += new System.EventHandler(this.AddEditAccountForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.portNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.timerIntervalNumericUpDown)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Form Functionality
		private void AddEditAccountForm_Load(object sender, System.EventArgs e)
		{
			// A new account keeps the designer defaults: port 110, interval 5, active.
			if(_mailAccountId==0)
				return;
			MailAccount account=new MailAccounts().GetByAccountId(_mailAccountId);
			serverTextBox.Text=account.Server;
			// Setting Value outside Minimum..Maximum throws ArgumentOutOfRangeException, so a
			// stored port must lie in 1..65535.
			portNumericUpDown.Value=account.Port;
			userNameTextBox.Text=account.UserName;
			passwordTextBox.Text=account.Password;
			// Likewise, a stored interval must lie in 1..1440.
			timerIntervalNumericUpDown.Value=account.TimerInterval;
			isActiveCheckBox.Checked=account.IsActive;
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			MailAccount account=new MailAccount();
			// The form's id goes to Save with the account, 0 when adding.
			account.AccountId=_mailAccountId;
			account.Server=serverTextBox.Text.Trim();
			// The decimal casts cannot overflow, since both controls are bounded well inside int.
			account.Port=(int)portNumericUpDown.Value;
			account.UserName=userNameTextBox.Text.Trim();
			// Unlike server and user name, the password is saved untrimmed.
			account.Password=passwordTextBox.Text;
			account.TimerInterval=(int)timerIntervalNumericUpDown.Value;
			account.IsActive=isActiveCheckBox.Checked;
			new MailAccounts().Save(account);
			// Setting DialogResult closes the dialog; the list reloads on OK.
			DialogResult=DialogResult.OK;
		}
		#endregion
	}
}
