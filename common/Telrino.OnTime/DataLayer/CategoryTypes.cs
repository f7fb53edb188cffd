using System;
using System.Data;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A task category of one user (table categorytypes).
	/// </summary>
	public class CategoryType {

		public CategoryType() {
			this.Name = "";
		}

		public int CategoryTypeId { get; set; }
		public string Name { get; set; }
		public int OwnerId { get; set; }
		public int DisplayOrder { get; set; }
	}

	/// <summary>
	/// Reads and writes task categories.
	/// </summary>
	public class CategoryTypes : DataAccess {

		public CategoryTypes() {
		}

		public CategoryTypes( string conString ) : base( conString ) {
		}

		/// <summary>
		/// The user's categories (CategoryTypeId, Name, OwnerId, DisplayOrder), in display order.
		/// </summary>
		public DataSet GetByOwnerId( int userId ) {
			return GetDataSet( "SELECT categorytypeid AS \"CategoryTypeId\", name AS \"Name\", ownerid AS \"OwnerId\", displayorder AS \"DisplayOrder\" " +
				"FROM categorytypes WHERE ownerid = @owner ORDER BY displayorder, name", Param( "owner", userId ) );
		}

		/// <summary>
		/// Stores a new category after the owner's others; returns and sets its id.
		/// </summary>
		public int AddCategoryType( CategoryType category ) {
			category.CategoryTypeId = Convert.ToInt32( ExecuteScalar( "INSERT INTO categorytypes (name, ownerid, displayorder) " +
				"SELECT @name, @owner, COALESCE(MAX(displayorder), 0) + 1 FROM categorytypes WHERE ownerid = @owner RETURNING categorytypeid",
				Param( "name", category.Name ?? "" ), Param( "owner", category.OwnerId ) ) );
			return category.CategoryTypeId;
		}
	}
}
