using System;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// One POP3 account that the e-mail service checks every TimerInterval minutes.
	/// </summary>
	public class MailAccount {

		#region Constructor

		public MailAccount() {
		}

		/// <summary>
		/// Reads a row of MailAccounts.GetAllDataSet.
		/// </summary>
		internal MailAccount( DataRow dr ) {
			this.AccountId = (int)dr["AccountId"];
			this.Server = (string)dr["Server"];
			this.Port = (int)dr["Port"];
			this.UserName = (string)dr["UserName"];
			this.Password = (string)dr["Password"];
			this.TimerInterval = (int)dr["TimerInterval"];
			this.IsActive = (bool)dr["IsActive"];
			this.LastCheckedDateTime = (DateTime)dr["LastCheckedDateTime"];
		}

		#endregion

		#region Properties

		/// <summary>
		/// 0 until the account is saved.
		/// </summary>
		public int AccountId { get; set; }
		public string Server { get; set; } = "";
		public int Port { get; set; } = 110;
		public string UserName { get; set; } = "";
		public string Password { get; set; } = "";
		/// <summary>
		/// Minutes between two checks.
		/// </summary>
		public int TimerInterval { get; set; } = 5;
		public bool IsActive { get; set; } = true;
		/// <summary>
		/// OnTimeConstants.MinValidDate until the first check.
		/// </summary>
		public DateTime LastCheckedDateTime { get; set; }

		#endregion
	}
}
