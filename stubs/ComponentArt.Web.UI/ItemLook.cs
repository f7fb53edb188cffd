// Stand-in for ComponentArt.Web.UI (a third-party menu library that can't be had): the look of a menu item.
using System;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
	/// <summary>
	/// CSS classes and the left icon of a menu item in one of its states (normal, selected, disabled).
	/// Empty values fall back to the menu's own classes.
	/// </summary>
	public class ItemLook
	{
		private string _cssClass = "";
		private string _hoverCssClass = "";
		private string _leftIconUrl = "";
		private Unit _leftIconWidth = Unit.Empty;

		public string CssClass
		{
			get { return _cssClass; }
			set { _cssClass = value; }
		}

		public string HoverCssClass
		{
			get { return _hoverCssClass; }
			set { _hoverCssClass = value; }
		}

		/// <summary>
		/// The icon file name, relative to Menu.ImagesBaseUrl.
		/// </summary>
		public string LeftIconUrl
		{
			get { return _leftIconUrl; }
			set { _leftIconUrl = value; }
		}

		public Unit LeftIconWidth
		{
			get { return _leftIconWidth; }
			set { _leftIconWidth = value; }
		}
	}
}
