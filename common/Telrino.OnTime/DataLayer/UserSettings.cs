using System;
using System.IO;
using System.Xml.Serialization;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// A user's own settings for each product, kept as XML in users.settings and saved by
	/// Users.UpdateUserSettings.
	/// </summary>
	[Serializable]
	public class UserSettings {

		/// <summary>
		/// Holds the settings classes of the single products.
		/// </summary>
		public class ProductSettings {

			/// <summary>
			/// The customer-portal admin site's settings.
			/// </summary>
			[Serializable]
			public class CustomerPortalAdminSettings {

				/// <summary>
				/// The site's tabs; the values are those of the site's own Tabs.
				/// </summary>
				public enum SelectedTabs {
					Customers = 0,
					Defects = 1,
					Features = 2,
					General = 3
				}

				/// <summary>
				/// The tab last shown, a SelectedTabs value.
				/// </summary>
				public int SelectedTab { get; set; }

				/// <summary>
				/// The customer status the list is filtered by, when CustomersFilterUseStatus is set.
				/// </summary>
				public int CustomersFilterStatus { get; set; }

				public bool CustomersFilterUseStatus { get; set; }
			}
		}

		#region Constructor

		public UserSettings() {
			this.CustomerPortalAdminSettings = new ProductSettings.CustomerPortalAdminSettings();
			this.AddInSettings = new AddInSettings();
		}

		#endregion

		#region Properties

		public ProductSettings.CustomerPortalAdminSettings CustomerPortalAdminSettings { get; set; }

		/// <summary>
		/// The Visual Studio tool window's settings.
		/// </summary>
		public AddInSettings AddInSettings { get; set; }

		/// <summary>
		/// Whether project lists include inactive projects.
		/// </summary>
		public bool ShowInactiveProjects { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// The XML kept in users.settings.
		/// </summary>
		internal string Serialize() {
			StringWriter writer = new StringWriter();
			new XmlSerializer( typeof(UserSettings) ).Serialize( writer, this );
			return writer.ToString();
		}

		/// <summary>
		/// The settings the XML holds; defaults for none or unreadable XML.
		/// </summary>
		internal static UserSettings Deserialize( string xml ) {
			if( !string.IsNullOrEmpty( xml ) ) {
				try {
					return (UserSettings)new XmlSerializer( typeof(UserSettings) ).Deserialize( new StringReader( xml ) );
				}
				catch( InvalidOperationException ) {
				}
			}
			return new UserSettings();
		}

		#endregion
	}
}
