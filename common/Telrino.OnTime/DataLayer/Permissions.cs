using System;
using System.Collections;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The rights of one user: administrators have every right; others have the features in
	/// userpermissions and the project features in userprojectpermissions, where project 0
	/// stands for every project. The rows are read once and kept until ResetCache.
	/// </summary>
	public class Permissions : DataAccess {

		#region Private Members

		private int _userId;
		private bool _isAdmin;
		private ArrayList _features = null;
		private DataTable _projectFeatures = null;

		#endregion

		#region Constructor

		public Permissions( int userId, bool isAdmin, string conString ) : base( conString ) {
			this._userId = userId;
			this._isAdmin = isAdmin;
		}

		#endregion

		#region Methods

		public bool IsAdmin() {
			return this._isAdmin;
		}

		public bool HasFeatureAccess( SecuredFeatures feature ) {
			if( this._isAdmin ) {
				return true;
			}
			return IsFeatureGranted( feature );
		}

		/// <summary>
		/// Whether a row grants the feature, whatever IsAdmin says (what the user manager shows and sets).
		/// </summary>
		public bool IsFeatureGranted( SecuredFeatures feature ) {
			if( this._features == null ) {
				ArrayList features = new ArrayList();
				foreach( DataRow row in GetDataSet( "SELECT feature FROM userpermissions WHERE userid = @user", Param( "user", this._userId ) ).Tables[0].Rows ) {
					features.Add( Convert.ToInt32( row[0] ) );
				}
				this._features = features;
			}
			return this._features.Contains( (int)feature );
		}

		/// <summary>
		/// Whether a row grants the feature on exactly this project (0 = every project), whatever IsAdmin says.
		/// </summary>
		public bool IsProjectFeatureGranted( int projectId, SecuredProjectFeatures feature ) {
			return GetProjectFeatures().Select( "feature = " + (int)feature + " AND projectid = " + projectId ).Length > 0;
		}

		/// <summary>
		/// Stores (granted) or removes the user's right on the feature.
		/// </summary>
		public void SetFeatureAccess( SecuredFeatures feature, bool granted ) {
			ExecuteNonQuery( granted ? "INSERT INTO userpermissions (userid, feature) VALUES (@user, @feature) ON CONFLICT DO NOTHING"
				: "DELETE FROM userpermissions WHERE userid = @user AND feature = @feature", Param( "user", this._userId ), Param( "feature", (int)feature ) );
			ResetCache();
		}

		/// <summary>
		/// Stores (granted) or removes the user's right on the feature for the project (0 = every project).
		/// </summary>
		public void SetProjectFeatureAccess( int projectId, SecuredProjectFeatures feature, bool granted ) {
			ExecuteNonQuery( granted ? "INSERT INTO userprojectpermissions (userid, projectid, feature) VALUES (@user, @project, @feature) ON CONFLICT DO NOTHING"
				: "DELETE FROM userprojectpermissions WHERE userid = @user AND projectid = @project AND feature = @feature",
				Param( "user", this._userId ), Param( "project", projectId ), Param( "feature", (int)feature ) );
			ResetCache();
		}

		/// <summary>
		/// For a project id above 0: the right on that project (or on every project). For 0 (all
		/// projects) or -1 (no project chosen): the right on at least one project.
		/// </summary>
		public bool HasProjectFeatureAccess( int projectId, SecuredProjectFeatures feature ) {
			if( this._isAdmin ) {
				return true;
			}
			string filter = "feature = " + (int)feature;
			if( projectId > 0 ) {
				filter += " AND (projectid = 0 OR projectid = " + projectId + ")";
			}
			return GetProjectFeatures().Select( filter ).Length > 0;
		}

		/// <summary>
		/// The ids of the projects the user has the right on; { 0 } means every project, an empty
		/// array none.
		/// </summary>
		public int[] GetAccessibleProjectsByPrivilege( SecuredProjectFeatures feature ) {
			if( this._isAdmin ) {
				return new int[] { 0 };
			}
			ArrayList ids = new ArrayList();
			foreach( DataRow row in GetProjectFeatures().Select( "feature = " + (int)feature ) ) {
				int id = Convert.ToInt32( row["projectid"] );
				if( id == 0 ) {
					return new int[] { 0 };
				}
				ids.Add( id );
			}
			return (int[])ids.ToArray( typeof(int) );
		}

		/// <summary>
		/// Forgets the rights read so far, so the next question reads them again.
		/// </summary>
		public void ResetCache() {
			this._features = null;
			this._projectFeatures = null;
		}

		private DataTable GetProjectFeatures() {
			if( this._projectFeatures == null ) {
				this._projectFeatures = GetDataSet( "SELECT projectid, feature FROM userprojectpermissions WHERE userid = @user", Param( "user", this._userId ) ).Tables[0];
			}
			return this._projectFeatures;
		}

		#endregion
	}
}
