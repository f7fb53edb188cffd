using System;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// The Visual Studio tool window's settings of one user (part of UserSettings).
	/// </summary>
	[Serializable]
	public class AddInSettings {

		public AddInSettings() {
			this.SearchString = "";
			this.SearchField = "";
			this.SortString = "";
			this.ManageProjectsWidth = 200;
			this.ShowQuickAdd = true;
			this.ProjectTreeViewState = "";
			this.ItemGridSettings = "";
		}

		/// <summary>
		/// 0 = all projects.
		/// </summary>
		public int SelectedProjectId { get; set; }

		/// <summary>
		/// 0 = all items, -1 = none, above 0 = the FilterId.
		/// </summary>
		public int SelectedDefectsFilterId { get; set; }
		public int SelectedFeaturesFilterId { get; set; }
		public int SelectedTasksFilterId { get; set; }

		public bool ShowCompletedTasks { get; set; }
		public bool ShowManageProjects { get; set; }
		public bool ShowQuickAdd { get; set; }

		/// <summary>
		/// The last search text; never null.
		/// </summary>
		public string SearchString { get; set; }

		/// <summary>
		/// The column token searched; "" means all.
		/// </summary>
		public string SearchField { get; set; }

		/// <summary>
		/// "[DataSortName]" or "[DataSortName] DESC".
		/// </summary>
		public string SortString { get; set; }

		/// <summary>
		/// Width of the projects tree panel in pixels.
		/// </summary>
		public int ManageProjectsWidth { get; set; }

		/// <summary>
		/// The expanded nodes of the projects tree, as the tree writes them.
		/// </summary>
		public string ProjectTreeViewState { get; set; }

		/// <summary>
		/// The item grid's columns, as AddInItemGridSettings writes them.
		/// </summary>
		public string ItemGridSettings { get; set; }
	}
}
