// Stand-in for ComponentArt.Web.UI (a third-party menu library that can't be had): the menu control.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
	/// <summary>
	/// A horizontal menu drawn as a one-row table. Items with a NavigateUrl render as links; items
	/// with an ID that post back on select render as postback links that raise ItemSelected after
	/// Load, once the page has rebuilt the items. Disabled items and items without an ID are inert.
	/// </summary>
	public class Menu : WebControl, IPostBackEventHandler
	{
		public delegate void ItemSelectedEventHandler(object sender, MenuItemEventArgs e);

		/// <summary>
		/// Raised when a postback item is selected.
		/// </summary>
		public event ItemSelectedEventHandler ItemSelected;

		private MenuItemCollection _items = new MenuItemCollection();
		private MenuItem _selectedItem = null;
		private string _imagesBaseUrl = "";
		private bool _autoPostBackOnSelect = false;
		private string _defaultItemLookCssClass = "";
		private string _hoverItemLookCssClass = "";
		private string _selectedItemLookCssClass = "";
		private string _disabledItemLookCssClass = "";
		private string _subGroupCssClass = "";

		public Menu() : base(HtmlTextWriterTag.Table)
		{
		}

		#region Properties
		public MenuItemCollection Items
		{
			get { return _items; }
		}

		/// <summary>
		/// The highlighted item; it may be set before the item is added.
		/// </summary>
		public MenuItem SelectedItem
		{
			get { return _selectedItem; }
			set { _selectedItem = value; }
		}

		/// <summary>
		/// Prefix of every item's icon file name.
		/// </summary>
		public string ImagesBaseUrl
		{
			get { return _imagesBaseUrl; }
			set { _imagesBaseUrl = value; }
		}

		public bool AutoPostBackOnSelect
		{
			get { return _autoPostBackOnSelect; }
			set { _autoPostBackOnSelect = value; }
		}

		public string DefaultItemLookCssClass
		{
			get { return _defaultItemLookCssClass; }
			set { _defaultItemLookCssClass = value; }
		}

		public string HoverItemLookCssClass
		{
			get { return _hoverItemLookCssClass; }
			set { _hoverItemLookCssClass = value; }
		}

		public string SelectedItemLookCssClass
		{
			get { return _selectedItemLookCssClass; }
			set { _selectedItemLookCssClass = value; }
		}

		public string DisabledItemLookCssClass
		{
			get { return _disabledItemLookCssClass; }
			set { _disabledItemLookCssClass = value; }
		}

		public string SubGroupCssClass
		{
			get { return _subGroupCssClass; }
			set { _subGroupCssClass = value; }
		}
		#endregion

		#region Postback
		/// <summary>
		/// The argument is the selected item's ID, looked up among the current items and sub-items.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			MenuItem item = FindItem(_items, eventArgument);
			if (item != null && item.Enabled && ItemSelected != null)
			{
				ItemSelected(this, new MenuItemEventArgs(item));
			}
		}

		private static MenuItem FindItem(MenuItemCollection items, string id)
		{
			if (id == null || id == "")
				return null;
			foreach (MenuItem item in items)
			{
				if (item.ID == id)
					return item;
				MenuItem child = FindItem(item.Items, id);
				if (child != null)
					return child;
			}
			return null;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
				Page.ClientScript.GetPostBackEventReference(this, "");
		}
		#endregion

		#region Rendering
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			foreach (MenuItem item in _items)
			{
				string cssClass, hoverCssClass;
				GetClasses(item, out cssClass, out hoverCssClass);
				if (cssClass != "")
					writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
				if (hoverCssClass != "" && hoverCssClass != cssClass)
				{
					writer.AddAttribute("onmouseover", "this.className='" + hoverCssClass + "'");
					writer.AddAttribute("onmouseout", "this.className='" + cssClass + "'");
				}
				if (!item.Width.IsEmpty)
					writer.AddStyleAttribute(HtmlTextWriterStyle.Width, item.Width.ToString());
				if (!item.TextWrap)
					writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				RenderItem(writer, item);
				// Only one level of sub-items is written, as a div inside the item's cell, and
				// those sub-items get no hover classes. Their own Items are never rendered,
				// although FindItem still searches every depth, unlike ComponentArt's Menu, which
				// shows nested groups as script-driven drop-downs.
				if (item.Enabled && item.Items.Count > 0)
				{
					if (_subGroupCssClass != "")
						writer.AddAttribute(HtmlTextWriterAttribute.Class, _subGroupCssClass);
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					foreach (MenuItem child in item.Items)
					{
						GetClasses(child, out cssClass, out hoverCssClass);
						if (cssClass != "")
							writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
						writer.RenderBeginTag(HtmlTextWriterTag.Div);
						RenderItem(writer, child);
						writer.RenderEndTag();
					}
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}

		private void GetClasses(MenuItem item, out string cssClass, out string hoverCssClass)
		{
			ItemLook look = GetLook(item);
			cssClass = look.CssClass;
			hoverCssClass = look.HoverCssClass;
			if (cssClass == null || cssClass == "")
			{
				if (!item.Enabled)
					cssClass = _disabledItemLookCssClass;
				else if (item == _selectedItem)
					cssClass = _selectedItemLookCssClass;
				else
					cssClass = _defaultItemLookCssClass;
			}
			if (hoverCssClass == null || hoverCssClass == "")
				hoverCssClass = item.Enabled && item != _selectedItem ? _hoverItemLookCssClass : "";
			if (cssClass == null)
				cssClass = "";
		}

		private ItemLook GetLook(MenuItem item)
		{
			if (!item.Enabled)
				return item.DisabledLook;
			if (item == _selectedItem)
				return item.SelectedLook;
			return item.Look;
		}

		private void RenderItem(HtmlTextWriter writer, MenuItem item)
		{
			ItemLook look = GetLook(item);
			string iconUrl = look.LeftIconUrl;
			Unit iconWidth = look.LeftIconWidth;
			if ((iconUrl == null || iconUrl == "") && item.Enabled)
			{
				iconUrl = item.Look.LeftIconUrl;
				iconWidth = item.Look.LeftIconWidth;
			}

			if (!item.Enabled)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
			}
			else if (item.NavigateUrl != null && item.NavigateUrl != "")
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, item.NavigateUrl);
				writer.RenderBeginTag(HtmlTextWriterTag.A);
			}
			else if (item.ID != null && item.ID != "" && item.PostsBack(_autoPostBackOnSelect))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, item.ID, true));
				writer.RenderBeginTag(HtmlTextWriterTag.A);
			}
			else
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
			}

			if (iconUrl != null && iconUrl != "")
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Src, _imagesBaseUrl + iconUrl);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "MenuIcon");
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
				if (!iconWidth.IsEmpty)
					writer.AddAttribute(HtmlTextWriterAttribute.Width, ((int)iconWidth.Value).ToString());
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			writer.Write(item.Text);
			writer.RenderEndTag();
		}
		#endregion
	}
}
