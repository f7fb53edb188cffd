using System;
using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// Rows in the test database (ONTIME_TEST_CONSTRING) for the tool window's tests.
	/// </summary>
	public static class VsDb
	{
		private static int _counter;

		public static string Unique(string prefix)
		{
			return prefix + DateTime.Now.Ticks + "_" + (++_counter);
		}

		/// <summary>An active user with password "pw" and the settings of a new user.</summary>
		public static User AddUser(bool isAdmin = false)
		{
			User user = new User();
			user.IsAdmin = isAdmin;
			user.LoginId = Unique("vs");
			user.FirstName = "Vera";
			user.LastName = "Sand";
			user.Password = Security.ComputeHash("pw");
			new Users(PaneHost.TestConString).AddUser(user);
			return new Users(PaneHost.TestConString).GetByUserId(user.UserId);
		}

		/// <summary>The user's right on the feature for the project (0 = every project).</summary>
		public static void Grant(User user, int project, SecuredProjectFeatures feature)
		{
			new DataAccess(PaneHost.TestConString).ExecuteNonQuery("INSERT INTO userprojectpermissions (userid, projectid, feature) VALUES (@u, @p, @f)",
				DataAccess.Param("u", user.UserId), DataAccess.Param("p", project), DataAccess.Param("f", (int)feature));
		}

		public static int AddProject(string name, int parentId)
		{
			return Convert.ToInt32(new DataAccess(PaneHost.TestConString).ExecuteScalar(
				"INSERT INTO projects (name, parentid) VALUES (@n, @p) RETURNING projectid", DataAccess.Param("n", name), DataAccess.Param("p", parentId)));
		}
	}
}
