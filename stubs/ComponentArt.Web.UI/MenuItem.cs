// Stand-in for ComponentArt.Web.UI (a third-party menu library that can't be had): a menu item.
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
	/// <summary>
	/// One entry of a Menu: a link when NavigateUrl is set, otherwise a postback of its ID (when the
	/// item or its menu posts back on select), with optional sub-items shown as a drop-down group.
	/// </summary>
	public class MenuItem
	{
		private string _id = null;
		private string _text = "";
		private bool _textWrap = true;
		private string _navigateUrl = "";
		private bool _enabled = true;
		private object _autoPostBackOnSelect = null;
		private Unit _width = Unit.Empty;
		private MenuItemCollection _items = new MenuItemCollection();
		private ItemLook _look = new ItemLook();
		private ItemLook _selectedLook = new ItemLook();
		private ItemLook _disabledLook = new ItemLook();

		public string ID
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Rendered as HTML, so it may hold markup such as &amp;nbsp; or &lt;hr/&gt;.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public bool TextWrap
		{
			get { return _textWrap; }
			set { _textWrap = value; }
		}

		public string NavigateUrl
		{
			get { return _navigateUrl; }
			set { _navigateUrl = value; }
		}

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// <summary>
		/// Overrides the menu's AutoPostBackOnSelect for this item once set.
		/// </summary>
		public bool AutoPostBackOnSelect
		{
			get { return _autoPostBackOnSelect != null && (bool)_autoPostBackOnSelect; }
			set { _autoPostBackOnSelect = value; }
		}

		internal bool PostsBack(bool menuDefault)
		{
			return _autoPostBackOnSelect == null ? menuDefault : (bool)_autoPostBackOnSelect;
		}

		public Unit Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public MenuItemCollection Items
		{
			get { return _items; }
		}

		public ItemLook Look
		{
			get { return _look; }
		}

		public ItemLook SelectedLook
		{
			get { return _selectedLook; }
		}

		public ItemLook DisabledLook
		{
			get { return _disabledLook; }
		}
	}

	/// <summary>
	/// The items of a menu or of an item's sub-group. The same item may be added more than once.
	/// </summary>
	public class MenuItemCollection : List<MenuItem>
	{
	}
}
