using System;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A person who signs in (table users). Users reads and writes them.
	/// </summary>
	public class User {

		public User() {
			this.LoginId = "";
			this.WindowsId = "";
			this.FirstName = "";
			this.LastName = "";
			this.Email = "";
			this.Password = "";
			this.IsActive = true;
			this.Settings = new UserSettings();
		}

		/// <summary>
		/// 0 for a user not yet stored.
		/// </summary>
		public int UserId { get; set; }

		/// <summary>
		/// Lower case; the form sign-in looks users up by it.
		/// </summary>
		public string LoginId { get; set; }

		/// <summary>
		/// The Windows login (e.g. DOMAIN\name) of users who sign in with Windows.
		/// </summary>
		public string WindowsId { get; set; }

		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }

		/// <summary>
		/// Security.ComputeHash of the password.
		/// </summary>
		public string Password { get; set; }

		public bool UseWindowsAuth { get; set; }
		public bool IsActive { get; set; }
		public bool IsAdmin { get; set; }

		/// <summary>
		/// The user's rights, read from the database when first asked.
		/// </summary>
		public Permissions Permissions {
			get {
				if( this._permissions == null ) {
					this._permissions = new Permissions( this.UserId, this.IsAdmin, this.ConString );
				}
				return this._permissions;
			}
		}
		private Permissions _permissions;

		/// <summary>
		/// The database the user was read from; null means the shared settings' one.
		/// </summary>
		internal string ConString;

		public UserSettings Settings { get; set; }
	}
}
