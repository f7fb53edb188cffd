// Stand-in for ComponentArt.Web.UI (a third-party menu library that can't be had): the ItemSelected event data.
using System;

namespace ComponentArt.Web.UI
{
	public class MenuItemEventArgs : EventArgs
	{
		private MenuItem _item;

		public MenuItemEventArgs(MenuItem item)
		{
			_item = item;
		}

		/// <summary>
		/// The item the user selected.
		/// </summary>
		public MenuItem Item
		{
			get { return _item; }
		}
	}
}
