/*
 * Shows the mail accounts from the data layer in a list view, and lets the user add, edit, delete
 * or check the selected accounts. InitContent rebuilds the list from MailAccounts on load and
 * after each successful change. The selection handler decides which buttons are enabled. A check
 * runs POP3Checker on each selected account and appends its progress messages to a read-only log
 * box. The constructor creates the resource manager before Localize, which swaps the "res_"
 * placeholder texts for localized strings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using Telrino.Common.Utilities;
using Telrino.OnTime.MailChecker;
using Telrino.OnTime.Settings;
using Telrino.OnTime.DataLayer;

namespace Telrino.OnTime.EmailServiceController {
	/// <summary>
	/// Summary description for EmailAccountListForm.
	/// </summary>
	public class EmailAccountListForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button editAccountButton;
		private System.Windows.Forms.Button newAccountButton;
		/// <summary>
		/// Only written through the Settings setter, then handed to each AddEditAccountForm that is
		/// opened.
		/// </summary>
		private Telrino.OnTime.Settings.AppSettings _settings;
		public Telrino.OnTime.Settings.AppSettings Settings{
			set{_settings=value;}
		}
		private System.Windows.Forms.ListView accountsListView;
		private System.Windows.Forms.ColumnHeader serverColumn;
		private System.Windows.Forms.ColumnHeader userColumn;
		private System.Windows.Forms.ColumnHeader timerColumn;
		private System.Windows.Forms.Button checkAccountsButton;
		private System.Windows.Forms.ColumnHeader lastCheckedColumn;
		private System.Windows.Forms.Button deleteAccountButon;
		private System.Windows.Forms.TextBox checkLogTextBox;
		private System.Windows.Forms.ColumnHeader activeColumn;
		private System.Windows.Forms.Label label1;
		private System.Resources.ResourceManager _rm;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public EmailAccountListForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must exist before Localize and the delete prompt, which both read strings from it.
			_rm=new System.Resources.ResourceManager("Telrino.OnTime.EmailServiceController.EmailServiceControllerStrings",Assembly.GetExecutingAssembly());

			Localize();
			CenterToParent();
			// Called with nulls so the buttons start disabled while nothing is selected.
			accountsListView_SelectedIndexChanged(null,null);
		}
		private void Localize(){
			Utils.LocalizeControls(this,_rm,"res_");

			foreach(ColumnHeader ch in accountsListView.Columns){
				// Strips the prefix to get the resource key, e.g. "res_server_columnHeader" looks
				// up "server_columnHeader".
				ch.Text=_rm.GetString(ch.Text.Replace("res_",""));
			}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EmailAccountListForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.checkLogTextBox = new System.Windows.Forms.TextBox();
			this.deleteAccountButon = new System.Windows.Forms.Button();
			this.checkAccountsButton = new System.Windows.Forms.Button();
			this.editAccountButton = new System.Windows.Forms.Button();
			this.newAccountButton = new System.Windows.Forms.Button();
			this.accountsListView = new System.Windows.Forms.ListView();
			this.serverColumn = new System.Windows.Forms.ColumnHeader();
			this.userColumn = new System.Windows.Forms.ColumnHeader();
			this.timerColumn = new System.Windows.Forms.ColumnHeader();
			this.lastCheckedColumn = new System.Windows.Forms.ColumnHeader();
			this.activeColumn = new System.Windows.Forms.ColumnHeader();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.checkLogTextBox);
			this.groupBox1.Controls.Add(this.deleteAccountButon);
			this.groupBox1.Controls.Add(this.checkAccountsButton);
			this.groupBox1.Controls.Add(this.editAccountButton);
			this.groupBox1.Controls.Add(this.newAccountButton);
			this.groupBox1.Controls.Add(this.accountsListView);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(576, 425);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "res_accountSettings_GroupBox";
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(12, 216);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(212, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "res_checkAccount_Results";
			// 
			// checkLogTextBox
			// 
			this.checkLogTextBox.BackColor = System.Drawing.Color.White;
			this.checkLogTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.checkLogTextBox.ForeColor = System.Drawing.Color.Black;
			this.checkLogTextBox.Location = new System.Drawing.Point(12, 236);
			this.checkLogTextBox.Multiline = true;
			this.checkLogTextBox.Name = "checkLogTextBox";
			this.checkLogTextBox.ReadOnly = true;
			this.checkLogTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.checkLogTextBox.Size = new System.Drawing.Size(556, 172);
			this.checkLogTextBox.TabIndex = 5;
			this.checkLogTextBox.Text = "";
			// 
			// deleteAccountButon
			// 
			this.deleteAccountButon.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.deleteAccountButon.Location = new System.Drawing.Point(296, 180);
			this.deleteAccountButon.Name = "deleteAccountButon";
			this.deleteAccountButon.Size = new System.Drawing.Size(96, 23);
			this.deleteAccountButon.TabIndex = 4;
			this.deleteAccountButon.Text = "res_deleteAccountButton";
			this.deleteAccountButon.Click += new System.EventHandler(this.deleteAccountButon_Click);
			// 
			// checkAccountsButton
			// 
			this.checkAccountsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkAccountsButton.Location = new System.Drawing.Point(456, 176);
			this.checkAccountsButton.Name = "checkAccountsButton";
			this.checkAccountsButton.Size = new System.Drawing.Size(108, 48);
			this.checkAccountsButton.TabIndex = 3;
			this.checkAccountsButton.Text = "res_checkAccounts";
			this.checkAccountsButton.Click += new System.EventHandler(this.checkAccountsButton_Click);
			// 
			// editAccountButton
			// 
			this.editAccountButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.editAccountButton.Location = new System.Drawing.Point(152, 180);
			this.editAccountButton.Name = "editAccountButton";
			this.editAccountButton.Size = new System.Drawing.Size(88, 23);
			this.editAccountButton.TabIndex = 2;
			this.editAccountButton.Text = "res_EditAccount";
			this.editAccountButton.Click += new System.EventHandler(this.editAccountButton_Click);
			// 
			// newAccountButton
			// 
			this.newAccountButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.newAccountButton.Location = new System.Drawing.Point(12, 180);
			this.newAccountButton.Name = "newAccountButton";
			this.newAccountButton.Size = new System.Drawing.Size(88, 23);
			this.newAccountButton.TabIndex = 1;
			this.newAccountButton.Text = "res_AddNewAccount";
			this.newAccountButton.Click += new System.EventHandler(this.newAccountButton_Click);
			// 
			// accountsListView
			// 
			this.accountsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							   this.serverColumn,
																							   this.userColumn,
																							   this.timerColumn,
																							   this.lastCheckedColumn,
																							   this.activeColumn});
			this.accountsListView.FullRowSelect = true;
			this.accountsListView.GridLines = true;
			this.accountsListView.Location = new System.Drawing.Point(8, 24);
			this.accountsListView.Name = "accountsListView";
			this.accountsListView.Size = new System.Drawing.Size(556, 144);
			this.accountsListView.TabIndex = 0;
			this.accountsListView.View = System.Windows.Forms.View.Details;
			this.accountsListView.SelectedIndexChanged += new System.EventHandler(this.accountsListView_SelectedIndexChanged);
			// 
			// serverColumn
			// 
			this.serverColumn.Text = "res_server_columnHeader";
			this.serverColumn.Width = 123;
			// 
			// userColumn
			// 
			this.userColumn.Text = "res_userName_columnHeader";
			this.userColumn.Width = 112;
			// 
			// timerColumn
			// 
			this.timerColumn.Text = "res_timer_columnHeader";
			this.timerColumn.Width = 93;
			// 
			// lastCheckedColumn
			// 
			this.lastCheckedColumn.Text = "res_lastChecked_columnHeader";
			this.lastCheckedColumn.Width = 131;
			// 
			// activeColumn
			// 
			this.activeColumn.Text = "res_active_columnHeader";
			this.activeColumn.Width = 78;
			// 
			// EmailAccountListForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 425);
			this.Controls.Add(this.groupBox1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "EmailAccountListForm";
			this.Text = "res_AccountSettingsForm_Title";
			this.Load += new System.EventHandler(this.EmailAccountSettingsForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Form Functionality
		/// <summary>
		/// Each data row becomes one item whose text and subitems follow the column order: server,
		/// user, interval, last checked, active.
		/// </summary>
		private void InitContent(){
			MailAccounts ma=new MailAccounts();
			checkLogTextBox.Clear();
			DataSet ds=ma.GetAllDataSet();
			accountsListView.Items.Clear();
			foreach(DataRow dr in ds.Tables[0].Rows){
				ListViewItem lvi=new ListViewItem();
				lvi.Text=dr["Server"].ToString();
				lvi.SubItems.Add(dr["UserName"].ToString());
				int i=(int)dr["TimerInterval"];
				// For example, 1 gives "1 minute" and 5 gives "5 minutes".
				lvi.SubItems.Add(i.ToString()+" "+((i==1)?"minute":"minutes"));
				// "G" is the general date and long time pattern of the current culture.
				lvi.SubItems.Add(((DateTime)dr["LastCheckedDateTime"]).ToString("G"));
				lvi.SubItems.Add(((bool)dr["IsActive"])?"Yes":"No");
				// AccountId is kept in Tag and cast back to int by the edit, delete and check
				// handlers.
				lvi.Tag=dr["AccountId"];
				accountsListView.Items.Add(lvi);
			}
			// The list was cleared, so nothing is selected and the buttons are reset.
			accountsListView_SelectedIndexChanged(null,null);
		}

		private void newAccountButton_Click(object sender, System.EventArgs e)
		{
			AddEditAccountForm aeaf=new AddEditAccountForm();
			aeaf.Settings=_settings;
			DialogResult res=aeaf.ShowDialog();
			// The list is reloaded only when the dialog returns OK, so a cancelled dialog leaves
			// it as it was.
			if(res==DialogResult.OK){
				InitContent();
			}
		}

		private void editAccountButton_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedListViewItemCollection items=accountsListView.SelectedItems;
			// Editing needs exactly one selected item and does nothing otherwise.
			if(items.Count==1){
				int accountId=(int)items[0].Tag;
				AddEditAccountForm aeaf=new AddEditAccountForm();
				aeaf.Settings=_settings;
				aeaf.MailAccountId=accountId;
				DialogResult res=aeaf.ShowDialog();
				if(res==DialogResult.OK){
					InitContent();
				}
			}
		}

		private void EmailAccountSettingsForm_Load(object sender, System.EventArgs e)
		{
			InitContent();
		}

		private void checkAccountsButton_Click(object sender, System.EventArgs e)
		{
			checkLogTextBox.Text="";
			POP3Checker pop3=new POP3Checker();
			pop3.RefreshMailAccounts();

			// Subscribed before any CheckAccount call, so every message from the loop reaches the
			// log.
			pop3.POP3Progress+=new POP3Checker.POP3Delegate(pop3_POP3Progress);

			foreach(ListViewItem lvi in accountsListView.SelectedItems){
				int accountId=(int)lvi.Tag;
				pop3.CheckAccount(accountId);
			}
			accountsListView_SelectedIndexChanged(null,null);
		}

		private void accountsListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Edit and delete act on exactly one account, while checking accepts any non-empty
			// selection.
			bool enable=accountsListView.SelectedItems.Count==1;

			editAccountButton.Enabled=enable;
			deleteAccountButon.Enabled=enable;
			checkAccountsButton.Enabled=accountsListView.SelectedItems.Count>0;
		}

		private void deleteAccountButon_Click(object sender, System.EventArgs e)
		{
			// Reads the first selected item, which relies on this button being enabled only when
			// exactly one item is selected.
			int accountId=(int)accountsListView.SelectedItems[0].Tag;
			if(System.Windows.Forms.MessageBox.Show(string.Format(_rm.GetString("deleteAccount_Message"),accountId),_rm.GetString("deleteAccount_Message_Header"),System.Windows.Forms.MessageBoxButtons.YesNo)==DialogResult.Yes){
				MailAccounts ma=new MailAccounts();
				ma.Delete(accountId);
				InitContent();
			}

		}

		#endregion

		private void pop3_POP3Progress(object sender, POP3EventArgs e)
		{
			checkLogTextBox.Text+=e.Message;
			checkLogTextBox.Text+="\r\n";
			// Moves the caret to the end and scrolls, so the newest message stays visible.
			checkLogTextBox.Select(checkLogTextBox.Text.Length,0);
			checkLogTextBox.ScrollToCaret();
			// Repaints at once, so each message can appear before the click handler returns.
			Refresh();
		}
	}
}
