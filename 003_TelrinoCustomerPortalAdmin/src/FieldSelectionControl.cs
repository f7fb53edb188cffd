/*
 * Renders one repeater row per field in FieldsView, each with an include checkbox and a single
 * default-value editor chosen by the field's TableFieldName. On postback it rebuilds
 * SelectedFields from the raw form values. The host sets FieldsView, SelectedFields and
 * SelectingDefectFields before this control loads, and rows are ticked and prefilled from
 * SelectedFields. Lookup tables for the drop-downs are reread on every load. Editor IDs combine a
 * prefix with TableFieldName, and GetPostedFields finds their values by matching those endings in
 * Request.Form.
 */
namespace Telrino.CustomerPortalAdmin
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Telrino.WebControls;
	using Telrino.OnTime.DataLayer;

	public class FieldSelectionControl : BaseControl
	{
		protected System.Web.UI.WebControls.Repeater fieldSelectionRepeater;

		private DataSet     _projects		= null;
		private DataSet     _users			= null;
		private DataSet     _statusTypes	= null;
		private DataSet     _priorityTypes	= null;
		private DataSet     _severityTypes	= null;
		private DataSet     _defectSteps	= null;
		private DataSet     _featureSteps	= null;
		private DataSet     _unitTypes		= null;

		private DataView    _fields						= null;
		private ArrayList   _selectedFields				= null;
		/// <summary>
		/// Picks defect rather than feature workflow steps for a WorkflowStepId default; it stays
		/// true unless the host sets it.
		/// </summary>
		private bool        _selectingDefectFields		= true;
		
		/// <summary>
		/// The repeater is rebound on every load, so its rows are drawn from the SelectedFields the
		/// host passed in. Only afterwards does a postback replace that list with the posted
		/// choices.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			LoadDataSets();
			RefreshRepeater();
			if ( IsPostBack )
			{
				GetPostedFields();
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

			this.fieldSelectionRepeater.ItemDataBound += new System.Web.UI.WebControls.RepeaterItemEventHandler(this.fieldSelectionRepeater_ItemDataBound);
		}
		#endregion

		public DataView FieldsView
		{
			set
			{
				_fields = value;
			}
		}

		public ArrayList SelectedFields
		{
			get
			{
				return _selectedFields;
			}
			set
			{
				_selectedFields = value;
			}
		}

		public bool SelectingDefectFields
		{
			set
			{
				_selectingDefectFields = value;
			}
		}

		private void LoadDataSets()
		{
			Projects			projects		= new Projects();
			_projects							= projects.GetAllDataSet();

			Users				users			= new Users();
			_users								= users.GetAllDataSet();
			foreach ( DataRow dr in _users.Tables[0].Rows )
			{
				// Overwrites FirstName in this in-memory copy with the full name, so "A" and "B"
				// become "A B" and the user drop-downs can show it through one column.
				dr["FirstName"]					= dr["FirstName"] + " " + dr["LastName"];
			}

			StatusTypes			statusTypes		= new StatusTypes();
			_statusTypes						= statusTypes.GetAllDataSet();

			PriorityTypes		priorityTypes	= new PriorityTypes();
			_priorityTypes						= priorityTypes.GetAllDataSet();

			SeverityTypes		severityTypes	= new SeverityTypes();
			_severityTypes						= severityTypes.GetAllDataSet();

			WorkflowSteps		steps			= new WorkflowSteps();
			_defectSteps						= steps.GetByWorkflowStepType(WorkflowStepTypes.Defect);
			_featureSteps						= steps.GetByWorkflowStepType(WorkflowStepTypes.Feature);

			TimeUnitTypes		unitTypes		= new TimeUnitTypes();
			_unitTypes							= unitTypes.GetAllDataSet();
		}

		private void RefreshRepeater()
		{
			fieldSelectionRepeater.DataSource	= _fields;
			fieldSelectionRepeater.DataBind();
		}

		/// <summary>
		/// Fills the list by hand rather than by data binding. A blank item with value "0" comes
		/// first, then one item per row, with text and value taken as strings.
		/// </summary>
		private void BindDropDownList(HierarchyDropDown list, DataTable dt, string displayField, string valueField)
		{
			ListItem li	= new ListItem("", "0");
			list.Items.Add(li);

			foreach ( DataRow dr in dt.Rows )
			{
				li		= new ListItem(dr[displayField].ToString(), dr[valueField].ToString());
				list.Items.Add(li);
			}
		}

		private void fieldSelectionRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{

			switch (e.Item.ItemType)
			{
				case ListItemType.Header:

					Literal literal		= (Literal)e.Item.FindControl("fieldLiteral");
					literal.Text		= rm.GetString("fieldLiteral");

					literal				= (Literal)e.Item.FindControl("defaultValueLiteral");
					literal.Text		= rm.GetString("defaultValueLiteral");
					break;

				case ListItemType.Item:
				case ListItemType.AlternatingItem:

					DataRowView dataItem = (DataRowView)e.Item.DataItem;
					FieldTemplate ft = null;

					// Matches the row to a stored template by FieldId. When there is no match, ft
					// stays null and no tick or default is restored.
					if ( _selectedFields != null )
					{
						foreach ( FieldTemplate selectedField in _selectedFields )
						{
							if ( selectedField.FieldId == (int)dataItem["FieldId"] )
							{
								ft = selectedField;
								break;
							}
						}
					}

					literal			= (Literal)e.Item.FindControl("viewableFieldLiteral");
					literal.Text	= dataItem["FieldLabel"].ToString();

					CheckBox viewableFieldCheckBox		= (CheckBox)e.Item.FindControl("viewableFieldCheckBox");

					if ( viewableFieldCheckBox != null )
					{
						// The checkbox_ prefix is what GetPostedFields looks for to read the
						// include flag.
						viewableFieldCheckBox.ID		= "checkbox_" + dataItem["TableFieldName"].ToString();
						if ( ft != null )
						{
							viewableFieldCheckBox.Checked	= ft.Selected;
						}
					}

					TextBox defaultTextBox				= (TextBox)e.Item.FindControl("defaultTextBox");
					HierarchyDropDown defaultHierarchyDropDown			= (HierarchyDropDown)e.Item.FindControl("defaultHierarchyDropDown");
					CheckBox defaultCheckBox			= (CheckBox)e.Item.FindControl("defaultCheckBox");

					// All three editors start hidden, and each branch of the switch below shows
					// exactly one.
					defaultTextBox.Visible				= false;
					defaultHierarchyDropDown.Visible					= false;
					defaultCheckBox.Visible				= false;

					switch ( (string)dataItem["TableFieldName"] )
					{
						// Lookup fields bind their options and then jump to case "" to share the
						// code that shows the drop-down, names it and preselects the stored
						// default. ProjectId alone is bound as a ParentId tree.
						case "ProjectId":
							defaultHierarchyDropDown.RootItemText				= "";
							defaultHierarchyDropDown.ShowRootItem				= true;
							defaultHierarchyDropDown.DataIdField				= "ProjectId";
							defaultHierarchyDropDown.DataParentField			= "ParentId";
							defaultHierarchyDropDown.DataTextField				= "Name";
							defaultHierarchyDropDown.DataTableSource			= _projects.Tables[0];
							defaultHierarchyDropDown.DataBind();
							goto case "";

						case "AssignedToId":
						case "RequestedById":
						case "ReportedById":
							BindDropDownList(defaultHierarchyDropDown, this._users.Tables[0], "FirstName", "UserId");
							goto case "";
							
						case "StatusTypeId":
							BindDropDownList(defaultHierarchyDropDown, _statusTypes.Tables[0], "Name", "StatusTypeId");
							goto case "";

						case "PriorityTypeId":
							BindDropDownList(defaultHierarchyDropDown, _priorityTypes.Tables[0], "Name", "PriorityTypeId");
							goto case "";

						case "SeverityTypeId":
							BindDropDownList(defaultHierarchyDropDown, _severityTypes.Tables[0], "Name", "SeverityTypeId");
							goto case "";

						// The step list depends on SelectingDefectFields, which
						// FeaturesSettingsControl sets to false.
						case "WorkflowStepId":
							if ( _selectingDefectFields )
							{
								BindDropDownList(defaultHierarchyDropDown, _defectSteps.Tables[0], "Name", "WorkflowStepId");
							}
							else
							{
								BindDropDownList(defaultHierarchyDropDown, _featureSteps.Tables[0], "Name", "WorkflowStepId");
							}
							goto case "";

						case "DurationUnitTypeId":
						case "ActualUnitTypeId":
							BindDropDownList(defaultHierarchyDropDown, _unitTypes.Tables[0], "Name", "TimeUnitTypeId");
							goto case "";

						case "PubliclyViewable":
							defaultCheckBox.Visible			= true;
							defaultCheckBox.ID				= "check_" + dataItem["TableFieldName"].ToString();
							if ( ft != null )
							{
								// An empty default leaves the checkbox as drawn. Any other value
								// must parse as a bool, which is the form GetPostedFields stores
								// it in.
								if ( ft.DefaultValue != "" )
								{
									defaultCheckBox.Checked	= bool.Parse(ft.DefaultValue);
								}
							}
							break;

						case "":
							defaultHierarchyDropDown.Visible				= true;
							defaultHierarchyDropDown.ID					= "dropdown_" + dataItem["TableFieldName"].ToString();
							if ( ft != null )
							{
								// The default is matched against item values, such as "0" for the
								// blank first item.
								ListItem li		= defaultHierarchyDropDown.Items.FindByValue(ft.DefaultValue);
								if ( li != null )
								{
									li.Selected = true;
								}
							}
							break;

						default:
							defaultTextBox.Visible				= true;
							if ( ft != null )
							{
								defaultTextBox.Text				= ft.DefaultValue;
							}
							defaultTextBox.ID					= "text_" + dataItem["TableFieldName"].ToString();
							break;
					}

					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Builds one FieldTemplate for every field in the view, ticked or not. Browsers post a
		/// checkbox only when it is ticked, so an unticked field keeps Selected false and gets no
		/// DisplayOrder, while ticked fields are numbered 1, 2 and so on in view order. Keys are
		/// matched with EndsWith because posted names carry naming-container prefixes before the
		/// control IDs.
		/// </summary>
		private void GetPostedFields()
		{
			// With no view there is nothing to read, and the host's SelectedFields is kept.
			if ( _fields == null )
			{
				return;
			}
			bool textFound			= false;
			bool checkBoxFound		= false;
			ArrayList selectedFields= new ArrayList();
			FieldTemplate ft;
			int fieldDisplayOrder = 1;
			foreach ( DataRowView viewItem in _fields )
			{
				textFound			= false;
				checkBoxFound		= false;
				ft					= new FieldTemplate();
				ft.FieldId			= (int)viewItem["FieldId"];
				ft.Selected			= false;
				foreach ( string key in Request.Form.Keys )
				{
					if ( key.EndsWith("text_" + viewItem["TableFieldName"].ToString()) || key.EndsWith("dropdown_" + viewItem["TableFieldName"].ToString()) )
					{
						ft.DefaultValue			= Request.Form[key];
						textFound				= true;
					}
					else if ( key.EndsWith("check_" + viewItem["TableFieldName"].ToString()) )
					{
						// textFound briefly holds the parsed checkbox state, so "on" stores
						// DefaultValue "True". It is then set to true to mark the default as
						// found.
						textFound		= (Request.Form[key].ToLower() == "on" || Request.Form[key].ToLower() == "true");
						ft.DefaultValue	= textFound.ToString();
						textFound				= true;
					}
					else if ( key.EndsWith("checkbox_" + viewItem["TableFieldName"].ToString()) )
					{
						ft.Selected		= (Request.Form[key].ToLower() == "on" || Request.Form[key].ToLower() == "true");
						ft.DisplayOrder	= fieldDisplayOrder;
						checkBoxFound	= true;
						fieldDisplayOrder++;
					}

					// Stops scanning once both the default and the include flag are found. An
					// unticked field never sets checkBoxFound, so every form key is scanned for
					// it.
					if ( textFound )
					{
						if ( checkBoxFound )
						{
							break;
						}
					}
				}

				selectedFields.Add(ft);
			}

			// Replaces the host's list, so SelectedFields read after this load reflects the post.
			_selectedFields = selectedFields;
		}
	}
}
