using System;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Reads and writes users (table users).
	/// </summary>
	public class Users : DataAccess {

		private const string SelectUser = "SELECT userid, loginid, windowsid, firstname, lastname, email, password, usewindowsauth, isactive, isadmin, settings FROM users ";

		#region Constructor

		/// <summary>
		/// Uses the database of the shared settings (AppDomain slot "AppSettings").
		/// </summary>
		public Users() {
		}

		public Users( string conString ) : base( conString ) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// The user, or null.
		/// </summary>
		public User GetByUserId( int userId ) {
			return GetUser( SelectUser + "WHERE userid = @id", Param( "id", userId ) );
		}

		/// <summary>
		/// The user with this (lower-case) login id, or null.
		/// </summary>
		public User GetByLoginId( string loginId ) {
			return GetUser( SelectUser + "WHERE loginid = @login", Param( "login", loginId ) );
		}

		/// <summary>
		/// The user with this Windows login, or null; null also for an empty login.
		/// </summary>
		public User GetByWindowsId( string windowsId ) {
			if( string.IsNullOrEmpty( windowsId ) ) {
				return null;
			}
			return GetUser( SelectUser + "WHERE lower(windowsid) = lower(@windows)", Param( "windows", windowsId ) );
		}

		/// <summary>
		/// All users, a fresh table on every call: UserId, FirstName, LastName, LoginId, Email, IsActive.
		/// </summary>
		public DataSet GetAllDataSet() {
			return GetDataSet( "SELECT userid AS \"UserId\", firstname AS \"FirstName\", lastname AS \"LastName\", loginid AS \"LoginId\", email AS \"Email\", isactive AS \"IsActive\" FROM users ORDER BY lastname, firstname" );
		}

		/// <summary>
		/// Stores the user's settings.
		/// </summary>
		public void UpdateUserSettings( User user ) {
			ExecuteNonQuery( "UPDATE users SET settings = @settings WHERE userid = @id",
				Param( "settings", user.Settings.Serialize() ), Param( "id", user.UserId ) );
		}

		/// <summary>
		/// Stores a new user and sets its UserId.
		/// </summary>
		public void AddUser( User user ) {
			user.UserId = Convert.ToInt32( ExecuteScalar(
				"INSERT INTO users (loginid, windowsid, firstname, lastname, email, password, usewindowsauth, isactive, isadmin, settings) " +
				"VALUES (@login, @windows, @first, @last, @email, @password, @windowsAuth, @active, @admin, @settings) RETURNING userid",
				Param( "login", user.LoginId.ToLower() ), Param( "windows", user.WindowsId ), Param( "first", user.FirstName ),
				Param( "last", user.LastName ), Param( "email", user.Email ), Param( "password", user.Password ),
				Param( "windowsAuth", user.UseWindowsAuth ), Param( "active", user.IsActive ), Param( "admin", user.IsAdmin ),
				Param( "settings", user.Settings.Serialize() ) ) );
		}

		/// <summary>
		/// Stores the user's login id, names, e-mail, password hash, sign-in kind and whether active
		/// or an administrator.
		/// </summary>
		public void UpdateUser( User user ) {
			ExecuteNonQuery( "UPDATE users SET loginid = @login, windowsid = @windows, firstname = @first, lastname = @last, email = @email, password = @password, " +
				"usewindowsauth = @windowsAuth, isactive = @active, isadmin = @admin WHERE userid = @id",
				Param( "login", user.LoginId.ToLower() ), Param( "windows", user.WindowsId ), Param( "first", user.FirstName ),
				Param( "last", user.LastName ), Param( "email", user.Email ), Param( "password", user.Password ),
				Param( "windowsAuth", user.UseWindowsAuth ), Param( "active", user.IsActive ), Param( "admin", user.IsAdmin ), Param( "id", user.UserId ) );
		}

		private User GetUser( string sql, params Npgsql.NpgsqlParameter[] parameters ) {
			DataTable table = GetDataSet( sql, parameters ).Tables[0];
			if( table.Rows.Count == 0 ) {
				return null;
			}
			DataRow row = table.Rows[0];
			User user = new User();
			user.ConString = this.ConnectionString;
			user.UserId = (int)row["userid"];
			user.LoginId = row["loginid"] as string ?? "";
			user.WindowsId = row["windowsid"] as string ?? "";
			user.FirstName = row["firstname"] as string ?? "";
			user.LastName = row["lastname"] as string ?? "";
			user.Email = row["email"] as string ?? "";
			user.Password = row["password"] as string ?? "";
			user.UseWindowsAuth = (bool)row["usewindowsauth"];
			user.IsActive = (bool)row["isactive"];
			user.IsAdmin = (bool)row["isadmin"];
			user.Settings = UserSettings.Deserialize( row["settings"] as string );
			return user;
		}

		#endregion
	}
}
