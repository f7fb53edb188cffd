using System;
using System.Collections;
using System.Data;
using aspNetPOP3;
using Telrino.OnTime.DataLayer;

namespace Telrino.OnTime.MailChecker {
	/// <summary>
	/// Checks mail accounts with the POP3 component: connects, counts the waiting messages and
	/// disconnects, and reports each step and each failure through POP3Progress.
	/// </summary>
	public class POP3Checker {

		public delegate void POP3Delegate( object sender, POP3EventArgs e );

		/// <summary>
		/// Raised synchronously, on the thread that calls CheckAccount.
		/// </summary>
		public event POP3Delegate POP3Progress;

		#region Private Members

		private MailAccounts _mailAccounts = new MailAccounts();
		private Hashtable _accounts = new Hashtable();

		#endregion

		#region Methods

		/// <summary>
		/// Loads the accounts from the database; CheckAccount checks the accounts loaded here.
		/// </summary>
		public void RefreshMailAccounts() {
			this._accounts.Clear();
			foreach( DataRow dr in this._mailAccounts.GetAllDataSet().Tables[0].Rows ) {
				MailAccount account = new MailAccount( dr );
				this._accounts[account.AccountId] = account;
			}
		}

		/// <summary>
		/// Checks one loaded account and records the time of the check, whether it failed or not.
		/// </summary>
		public void CheckAccount( int accountId ) {
			MailAccount account = (MailAccount)this._accounts[accountId];
			if( account == null ) {
				OnPOP3Progress( string.Format( "Account {0} is not loaded.", accountId ) );
				return;
			}
			OnPOP3Progress( string.Format( "Checking account {0}: {1} on {2}", accountId, account.UserName, account.Server ) );
			try {
				// The component checks its licence when it is created.
				POP3 pop3 = new POP3( account.Server, account.UserName, account.Password, account.Port );
				try {
					CheckMailbox( account, pop3.Connect, pop3.MessageCount, pop3.Disconnect );
				}
				finally {
					pop3.Dispose();
				}
			}
			catch( Exception e ) {
				OnPOP3Progress( string.Format( "Check of account {0} failed: {1}", accountId, e.Message ) );
			}
			this._mailAccounts.UpdateLastChecked( accountId, DateTime.Now );
		}

		/// <summary>
		/// The steps of a check, done through the component's Connect, MessageCount and
		/// Disconnect. A failing step throws; once connected, the connection is closed first.
		/// </summary>
		internal void CheckMailbox( MailAccount account, Action connect, Func<int> messageCount, Action disconnect ) {
			OnPOP3Progress( string.Format( "Connecting to {0}:{1}", account.Server, account.Port ) );
			connect();
			OnPOP3Progress( "Connected as " + account.UserName );
			try {
				OnPOP3Progress( string.Format( "{0} message(s) waiting", messageCount() ) );
			}
			finally {
				disconnect();
				OnPOP3Progress( "Disconnected" );
			}
		}

		private void OnPOP3Progress( string message ) {
			if( this.POP3Progress != null ) {
				this.POP3Progress( this, new POP3EventArgs( message ) );
			}
		}

		#endregion
	}
}
