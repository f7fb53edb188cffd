/*
 * Drives the email service controller's Windows Forms, the account list and the add/edit dialog,
 * in-process against the test database. Controls are set and buttons clicked through the shared
 * Field and Click helpers, and the results are read back through MailAccounts. Accounts are
 * created with SaveAccount and found again by id, which the list keeps in each item's Tag. The
 * delete test runs under a ModalDriver from Dialogs, whose Seen list holds the confirmation text
 * that was shown.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.EmailServiceController;
using Telrino.Tests.Common;
using Xunit;
using static Telrino.Tests.Common.Private;
using static Telrino.Tests.EmailServiceControl.Fixture;

namespace Telrino.Tests.EmailServiceControl {
	/// <summary>
	/// The accounts list, adding, editing, deleting and checking accounts (test database).
	/// </summary>
	public class AccountTests {
		public AccountTests() {
			UseTestDatabase();
		}

		/// <summary>
		/// Selects the matching item as it returns it, so that a later button click acts on that
		/// account. Null means the account is not listed.
		/// </summary>
		private static ListViewItem Item( Form form, int accountId ) {
			foreach( ListViewItem item in Field<ListView>( form, "accountsListView" ).Items ) {
				if( (int)item.Tag == accountId ) {
					item.Selected = true;
					return item;
				}
			}
			return null;
		}

		[Fact]
		public void AccountsList_ShowsServerUserIntervalLastCheckAndState() {
			int one = SaveAccount( "list-a.test", 1, true );
			int five = SaveAccount( "list-b.test", 5, false );
			using( EmailAccountListForm form = new EmailAccountListForm() ) {
				form.Show();
				string[] columns = new string[5];
				for( int i = 0; i < 5; i++ ) {
					columns[i] = Field<ListView>( form, "accountsListView" ).Columns[i].Text;
				}
				Assert.Equal( new[] { "Server", "User Name", "Check Every", "Last Checked", "Active" }, columns );
				ListViewItem a = Item( form, one );
				Assert.Equal( "list-a.test", a.Text );
				Assert.Equal( "bob", a.SubItems[1].Text );
				// An interval of 1 is expected as the singular "1 minute", and 5 as "5 minutes".
				Assert.Equal( "1 minute", a.SubItems[2].Text );
				// An account that has never been checked is expected to show MinValidDate in the
				// "G" format.
				Assert.Equal( OnTimeConstants.MinValidDate.ToString( "G" ), a.SubItems[3].Text );
				Assert.Equal( "Yes", a.SubItems[4].Text );
				ListViewItem b = Item( form, five );
				Assert.Equal( "5 minutes", b.SubItems[2].Text );
				Assert.Equal( "No", b.SubItems[4].Text );
			}
		}

		[Fact]
		public void GetAllDataSet_GivesTheColumnsTheListCastsTo_NeverNull() {
			SaveAccount( "types.test", 3, true );
			DataTable table = new MailAccounts().GetAllDataSet().Tables[0];
			Assert.Equal( typeof(int), table.Columns["AccountId"].DataType );
			Assert.Equal( typeof(int), table.Columns["TimerInterval"].DataType );
			Assert.Equal( typeof(DateTime), table.Columns["LastCheckedDateTime"].DataType );
			Assert.Equal( typeof(bool), table.Columns["IsActive"].DataType );
			Assert.Equal( typeof(string), table.Columns["Server"].DataType );
			Assert.Equal( typeof(string), table.Columns["UserName"].DataType );
			// The list casts these values directly, so no row of any column may be null.
			foreach( DataRow row in table.Rows ) {
				foreach( DataColumn column in table.Columns ) {
					Assert.False( row.IsNull( column ), column.ColumnName );
				}
			}
		}

		[Fact]
		public void AddAccount_SavesTheFieldsAndAnswersOK() {
			// The Guid makes the server name unique, so exactly one row matches below.
			string server = "add-" + Guid.NewGuid().ToString( "N" ) + ".test";
			using( AddEditAccountForm form = new AddEditAccountForm() ) {
				form.Show();
				Field<TextBox>( form, "serverTextBox" ).Text = server;
				Field<NumericUpDown>( form, "portNumericUpDown" ).Value = 995;
				Field<TextBox>( form, "userNameTextBox" ).Text = "carol";
				Field<TextBox>( form, "passwordTextBox" ).Text = "pw";
				Field<NumericUpDown>( form, "timerIntervalNumericUpDown" ).Value = 10;
				Field<CheckBox>( form, "isActiveCheckBox" ).Checked = false;
				Click( form, "okButton" );
				Assert.Equal( DialogResult.OK, form.DialogResult );
			}
			DataRow[] rows = new MailAccounts().GetAllDataSet().Tables[0].Select( "Server = '" + server + "'" );
			MailAccount saved = new MailAccounts().GetByAccountId( (int)Assert.Single( rows )["AccountId"] );
			// A new account is expected to start with LastCheckedDateTime at MinValidDate, and the
			// password is expected to read back as it was entered.
			Assert.Equal( new object[] { 995, "carol", "pw", 10, false, OnTimeConstants.MinValidDate },
				new object[] { saved.Port, saved.UserName, saved.Password, saved.TimerInterval, saved.IsActive, saved.LastCheckedDateTime } );
		}

		[Fact]
		public void EditAccount_ShowsTheAccountAndSavesTheChanges() {
			int id = SaveAccount( "edit.test", 7, true );
			using( AddEditAccountForm form = new AddEditAccountForm() ) {
				// The id is set before Show so that the form loads that account into its controls.
				form.MailAccountId = id;
				form.Show();
				Assert.Equal( "edit.test", Field<TextBox>( form, "serverTextBox" ).Text );
				Assert.Equal( 7m, Field<NumericUpDown>( form, "timerIntervalNumericUpDown" ).Value );
				Field<TextBox>( form, "serverTextBox" ).Text = "edited.test";
				Click( form, "okButton" );
				Assert.Equal( DialogResult.OK, form.DialogResult );
			}
			MailAccount saved = new MailAccounts().GetByAccountId( id );
			Assert.Equal( "edited.test", saved.Server );
			// The user name was not edited, so it is expected to survive the save.
			Assert.Equal( "bob", saved.UserName );
		}

		[Fact]
		public void DeleteAccount_AfterYes_LeavesTheListAndTheDatabase() {
			int id = SaveAccount( "delete.test", 5, true );
			using( EmailAccountListForm form = new EmailAccountListForm() )
			using( ModalDriver driver = Dialogs( null ) ) {
				form.Show();
				Item( form, id );
				Click( form, "deleteAccountButon" );
				// Exactly one confirmation box is expected, and it names the account id.
				Assert.Contains( "Delete the mail account with the id " + id + "?", Assert.Single( driver.Seen ) );
				Assert.Null( Item( form, id ) );
			}
			Assert.Null( new MailAccounts().GetByAccountId( id ) );
		}

		[Fact]
		public void CheckSelectedAccounts_LogsTheLicenceRefusalAsAFailure_AndRecordsTheCheckTime() {
			int id = SaveAccount( "check.test", 5, true );
			// Taken a second early so that the final comparison does not fail on sub-second
			// differences in the stored time.
			DateTime before = DateTime.Now.AddSeconds( -1 );
			using( EmailAccountListForm form = new EmailAccountListForm() ) {
				form.Show();
				Item( form, id );
				Click( form, "checkAccountsButton" );
				string[] log = Field<TextBox>( form, "checkLogTextBox" ).Text.Split( new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries );
				// The log is expected to hold exactly two lines, one announcing the check and one
				// recording that it failed.
				Assert.Equal( 2, log.Length );
				Assert.Equal( "Checking account " + id + ": bob on check.test", log[0] );
				Assert.StartsWith( "Check of account " + id + " failed: ", log[1] );
			}
			// The check time is expected to be recorded even though the check failed.
			Assert.True( new MailAccounts().GetByAccountId( id ).LastCheckedDateTime >= before );
		}
	}
}
