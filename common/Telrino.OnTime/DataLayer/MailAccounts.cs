using System;
using System.Data;
using Npgsql;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Reads and writes the POP3 accounts that the e-mail service checks (table mailaccounts).
	/// </summary>
	public class MailAccounts : DataAccess {

		private const string SelectAccounts = "SELECT accountid AS \"AccountId\", server AS \"Server\", port AS \"Port\", username AS \"UserName\", password AS \"Password\", timerinterval AS \"TimerInterval\", lastchecked AS \"LastCheckedDateTime\", isactive AS \"IsActive\" FROM mailaccounts ";

		#region Constructor

		/// <summary>
		/// Uses the database of the shared settings (AppDomain slot "AppSettings").
		/// </summary>
		public MailAccounts() {
		}

		#endregion

		#region Methods

		/// <summary>
		/// All accounts, a fresh table on every call: AccountId, Server, Port, UserName, Password,
		/// TimerInterval (minutes), LastCheckedDateTime and IsActive, none of them null.
		/// </summary>
		public DataSet GetAllDataSet() {
			return GetDataSet( SelectAccounts + "ORDER BY server, username, accountid" );
		}

		/// <summary>
		/// The account, or null.
		/// </summary>
		public MailAccount GetByAccountId( int accountId ) {
			DataTable table = GetDataSet( SelectAccounts + "WHERE accountid = @id", Param( "id", accountId ) ).Tables[0];
			return table.Rows.Count == 0 ? null : new MailAccount( table.Rows[0] );
		}

		/// <summary>
		/// Adds an account with AccountId 0 (and sets its new id), else updates the account; the
		/// time of the last check is kept.
		/// </summary>
		public void Save( MailAccount account ) {
			NpgsqlParameter[] parameters = { Param( "server", account.Server ), Param( "port", account.Port ), Param( "user", account.UserName ), Param( "password", account.Password ), Param( "interval", account.TimerInterval ), Param( "active", account.IsActive ), Param( "id", account.AccountId ) };
			if( account.AccountId == 0 ) {
				account.AccountId = (int)ExecuteScalar( "INSERT INTO mailaccounts (server, port, username, password, timerinterval, isactive) VALUES (@server, @port, @user, @password, @interval, @active) RETURNING accountid", parameters );
			}
			else {
				ExecuteNonQuery( "UPDATE mailaccounts SET server = @server, port = @port, username = @user, password = @password, timerinterval = @interval, isactive = @active WHERE accountid = @id", parameters );
			}
		}

		public void Delete( int accountId ) {
			ExecuteNonQuery( "DELETE FROM mailaccounts WHERE accountid = @id", Param( "id", accountId ) );
		}

		/// <summary>
		/// Records when the account was last checked.
		/// </summary>
		public void UpdateLastChecked( int accountId, DateTime checkedAt ) {
			ExecuteNonQuery( "UPDATE mailaccounts SET lastchecked = @checked WHERE accountid = @id", Param( "checked", checkedAt ), Param( "id", accountId ) );
		}

		#endregion
	}
}
