/*
 * Edits the customer portal's feature settings. On first load it fills the filter, project and
 * field lists and then marks the choices stored in a CustomerPortalSettings object. On save it
 * writes the form back into that object and persists it through CustomerPortalSettingsHandler. The
 * host must assign Settings before Load runs, because loading and saving both read _settings.
 * Feature field metadata is fetched once per request into _cachedFields and shared by the view
 * list, the edit list and an embedded FieldSelectionControl, which holds the add-feature field
 * choices and their default values.
 */
namespace Telrino.CustomerPortalAdmin
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using Telrino.OnTime.DataLayer;

	public class FeaturesSettingsControl : BaseControl
	{
		protected System.Web.UI.WebControls.CheckBox allowViewFeaturesCheckBox;
		protected System.Web.UI.WebControls.Literal allowViewFeaturesLiteral;
		protected System.Web.UI.WebControls.CheckBox allowAddFeaturesCheckBox;
		protected System.Web.UI.WebControls.Literal allowAddFeaturesLiteral;
		protected System.Web.UI.WebControls.CheckBox requireViewFeaturesAuthenticationCheckBox;
		protected System.Web.UI.WebControls.Literal requireViewFeaturesAuthenticationLiteral;
		protected System.Web.UI.WebControls.CheckBox requireAddFeaturesAuthenticationCheckBox;
		protected System.Web.UI.WebControls.Literal requireAddFeaturesAuthenticationLiteral;
		protected System.Web.UI.WebControls.CheckBoxList viewFeatureFieldsCheckBoxList;
		protected System.Web.UI.WebControls.CheckBoxList addFeatureFieldsCheckBoxList;
		protected System.Web.UI.WebControls.Literal selectViewFeatureFieldsLiteral;
		protected System.Web.UI.WebControls.Literal selectAddFeatureFieldsLiteral;
		protected System.Web.UI.WebControls.Literal selectViewFeaturesFilterLiteral;
		protected System.Web.UI.WebControls.DropDownList featureFiltersDropDownList;
		protected System.Web.UI.WebControls.Literal viewFeaturesLiteral;
		protected System.Web.UI.WebControls.Literal addFeaturesLiteral;
		protected System.Web.UI.WebControls.Literal selectAddFeaturesProjectLiteral;
		protected Telrino.WebControls.HierarchyDropDown featuresParentProjectDropDown;
		protected System.Web.UI.WebControls.Button saveButton;
		protected System.Web.UI.WebControls.CustomValidator viewFeatureFieldsValidator;
		protected System.Web.UI.WebControls.CustomValidator addFeatureFieldsValidator;
		protected System.Web.UI.WebControls.CheckBox allowViewFeatureAttachmentsCheckBox;
		protected System.Web.UI.WebControls.Literal allowViewFeatureAttachmentsLiteral;
		protected System.Web.UI.WebControls.CheckBox allowAddOwnFeatureAttachmentsCheckBox;
		protected System.Web.UI.WebControls.Literal allowAddOwnFeatureAttachmentsLiteral;
		protected System.Web.UI.WebControls.CheckBox allowAddPublicFeatureAttachmentsCheckBox;
		protected System.Web.UI.WebControls.Literal allowAddPublicFeatureAttachmentsLiteral;
        protected System.Web.UI.WebControls.Literal editFeaturesLiteral;
        protected System.Web.UI.WebControls.CheckBox allowEditOwnFeaturesCheckbox;
        protected System.Web.UI.WebControls.Literal allowEditOwnFeaturesLiteral;
        protected System.Web.UI.WebControls.CheckBox allowEditPublicFeaturesCheckbox;
        protected System.Web.UI.WebControls.Literal allowEditPublicFeaturesCheckboxLiteral;
        protected System.Web.UI.WebControls.CheckBox requireAuthForEditFeaturesCheckbox;
        protected System.Web.UI.WebControls.Literal requireAuthForEditFeaturesLiteral;
        protected System.Web.UI.WebControls.Literal selectEditFeatureFieldsLiteral;
        protected System.Web.UI.WebControls.CheckBoxList editFeatureFieldsCheckBoxList;
		protected System.Web.UI.WebControls.CustomValidator editFeatureFieldsValidator;
		protected System.Web.UI.HtmlControls.HtmlGenericControl fieldSelectionDiv;

		/// <summary>
		/// Re-created on every request, postbacks included, so that on a save it can supply the
		/// posted add-field choices that saveButton_Click copies into the settings.
		/// </summary>
		private FieldSelectionControl			_addFieldsControl	= null;
		/// <summary>
		/// Feature field metadata, loaded lazily by GetFields and reused by every list on this
		/// control for the rest of the request.
		/// </summary>
		private DataSet							_cachedFields		= null;
		/// <summary>
		/// Supplied by the host through Settings; while it is null, Page_Load and the save handler
		/// throw.
		/// </summary>
		private CustomerPortalSettings			_settings			= null;

		/// <summary>
		/// The field selection control is loaded on every request, not only the first, because a
		/// dynamically added control must exist again on postback for its posted values to be read.
		/// The lists are bound before LoadSettings so that it has items to select.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			Localize();
			GetFields();
			LoadFieldSelectionControl();

			if ( !IsPostBack )
			{
				LoadFeatureFilters();
				LoadProjects();
				LoadViewFeatureFields();
				LoadEditFeatureFields();
				LoadSettings();
			}
		}

		private void LoadFieldSelectionControl()
		{
			_addFieldsControl = (FieldSelectionControl)LoadControl(Common.Utilities.Utils.GetAppPath() + "/Controls/FieldSelectionControl.ascx");

			if ( _cachedFields != null )
			{
				DataView dv			= _cachedFields.Tables[0].DefaultView;
				// Only editable fields are offered for new-feature defaults, and
				// RequestedByCustomerContactId is excluded; LoadEditFeatureFields applies the same
				// filter to the edit list.
				dv.RowFilter		= "IsEditable = 1 And TableFieldName <> 'RequestedByCustomerContactId'";
				dv.Sort				= "DisplayOrder";
				_addFieldsControl.FieldsView	= dv;
			}

			// The child draws its ticks and defaults from these stored templates. On a postback
			// its own load replaces this list with what was posted, before the save handler reads
			// it.
			_addFieldsControl.SelectedFields		= _settings.AccessibleFields.AddFeatureFields;
			// Makes the child offer feature workflow steps rather than defect steps for a
			// WorkflowStepId default.
			_addFieldsControl.SelectingDefectFields	= false;
			fieldSelectionDiv.Controls.Add(_addFieldsControl);
		}

		/// <summary>
		/// Sets every label, validator message and the save button text from the resource manager
		/// rm on every request, postbacks included.
		/// </summary>
		private void Localize()
		{
			viewFeaturesLiteral.Text						= rm.GetString("viewFeaturesLiteral");
			allowViewFeaturesLiteral.Text					= rm.GetString("allowViewFeaturesLiteral");
			requireViewFeaturesAuthenticationLiteral.Text	= rm.GetString("requireViewFeaturesAuthenticationLiteral");
			selectViewFeatureFieldsLiteral.Text				= rm.GetString("selectViewFeatureFieldsLiteral");
			selectViewFeaturesFilterLiteral.Text			= rm.GetString("selectViewFeaturesFilterLiteral");
			addFeaturesLiteral.Text							= rm.GetString("addFeaturesLiteral");
			allowAddFeaturesLiteral.Text					= rm.GetString("allowAddFeaturesLiteral");
			requireAddFeaturesAuthenticationLiteral.Text	= rm.GetString("requireAddFeaturesAuthenticationLiteral");
			selectAddFeatureFieldsLiteral.Text				= rm.GetString("selectAddFeatureFieldsLiteral");
			selectAddFeaturesProjectLiteral.Text			= rm.GetString("selectAddFeaturesProjectLiteral");
            editFeaturesLiteral.Text = rm.GetString("editFeaturesLiteral");
            allowEditPublicFeaturesCheckboxLiteral.Text = rm.GetString("allowEditPublicFeaturesCheckboxLiteral");
            requireAuthForEditFeaturesLiteral.Text = rm.GetString("requireAuthForEditFeaturesLiteral");
            allowEditOwnFeaturesLiteral.Text = rm.GetString("allowEditOwnFeaturesLiteral");
            selectEditFeatureFieldsLiteral.Text = rm.GetString("selectEditFeatureFieldsLiteral");
			viewFeatureFieldsValidator.ErrorMessage			= rm.GetString("error_MustPickField");
			addFeatureFieldsValidator.ErrorMessage			= rm.GetString("error_MustPickField");
            editFeatureFieldsValidator.ErrorMessage = rm.GetString("error_MustPickField");
			allowAddOwnFeatureAttachmentsLiteral.Text		= rm.GetString("allowAddOwnFeatureAttachmentsLiteral");
			allowAddPublicFeatureAttachmentsLiteral.Text	= rm.GetString("allowAddPublicFeatureAttachmentsLiteral");
			allowViewFeatureAttachmentsLiteral.Text			= rm.GetString("allowViewFeatureAttachmentsLiteral");
			saveButton.Text									= rm.GetString("saveButton");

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
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Write-only. The host must set it before this control's Load, because Page_Load hands
		/// _settings.AccessibleFields to the field selection control immediately.
		/// </summary>
		public CustomerPortalSettings Settings
		{
			set
			{
				_settings = value;
			}
		}

		/// <summary>
		/// Both bit fields are decoded by mask. In FeatureAttachmentSettings, bit 0 is view, bit 1
		/// is add own and bit 2 is add public, so a stored 5 ticks view and add public. In
		/// FeatureEditSettings, bit 0 is edit own, bit 1 is edit public and bit 2 is require
		/// authentication. saveButton_Click encodes the same layout.
		/// </summary>
		private void LoadSettings()
		{
			if ( !IsPostBack )
			{
				allowViewFeaturesCheckBox.Checked				= _settings.AllowViewFeatures;
				requireViewFeaturesAuthenticationCheckBox.Checked	= _settings.RequireViewFeaturesAuthentication;
				allowAddFeaturesCheckBox.Checked					= _settings.AllowAddFeatures;
				requireAddFeaturesAuthenticationCheckBox.Checked	= _settings.RequireAddFeaturesAuthentication;
				allowAddOwnFeatureAttachmentsCheckBox.Checked		= ((_settings.FeatureAttachmentSettings & (1 << 1)) != 0);
				allowAddPublicFeatureAttachmentsCheckBox.Checked	= ((_settings.FeatureAttachmentSettings & (1 << 2)) != 0);
				allowViewFeatureAttachmentsCheckBox.Checked			= ((_settings.FeatureAttachmentSettings & (1 << 0)) != 0);
                allowEditOwnFeaturesCheckbox.Checked = ((_settings.FeatureEditSettings & (1 << 0)) != 0);
                allowEditPublicFeaturesCheckbox.Checked = ((_settings.FeatureEditSettings & (1 << 1)) != 0);
                requireAuthForEditFeaturesCheckbox.Checked = ((_settings.FeatureEditSettings & (1 << 2)) != 0);
				
				// If the stored id has no matching item, the list's current selection is left
				// unchanged.
				ListItem li						= featureFiltersDropDownList.Items.FindByValue(_settings.ViewFeaturesFilterId.ToString());

				if ( li != null )
				{
					li.Selected = true;
				}

				li = featuresParentProjectDropDown.Items.FindByValue(_settings.AddFeaturesParentProjectId.ToString());

				if ( li != null )
				{
					li.Selected = true;
				}

				// Template ids that are missing from the bound list are skipped. The checkboxes
				// keep the list's order, not the templates' DisplayOrder.
				foreach ( FieldTemplate ft in _settings.AccessibleFields.ViewFeatureFields )
				{
					li = viewFeatureFieldsCheckBoxList.Items.FindByValue(ft.FieldId.ToString());
					
					if ( li != null )
					{
						li.Selected = true;
					}
				}

                foreach (FieldTemplate ft in _settings.AccessibleFields.EditFeatureFields)
                {
                    li = editFeatureFieldsCheckBoxList.Items.FindByValue(ft.FieldId.ToString());

                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
			}
		}

		/// <summary>
		/// Row 0 is a blank entry with FilterId 0, so the list always has a numeric value to save
		/// when no filter is picked.
		/// </summary>
		private void LoadFeatureFilters()
		{
			Filters		filters = new Filters();
			DataSet		ds		= filters.GetByFilterType(FilterTypes.CustomerPortalFeatures);

			DataRow		dr		= ds.Tables[0].NewRow();
			dr["FilterId"]		= 0;
			dr["Name"]			= "";
			dr["Private"]		= false;

			ds.Tables[0].Rows.InsertAt(dr, 0);
			featureFiltersDropDownList.DataSource		= ds;
			featureFiltersDropDownList.DataTextField	= "Name";
			featureFiltersDropDownList.DataValueField	= "FilterId";
			featureFiltersDropDownList.DataBind();
		}

		/// <summary>
		/// Projects are shown as a tree built from ParentId, topped by a root item labelled with
		/// the allProjects resource.
		/// </summary>
		private void LoadProjects()
		{
			Projects	projects	= new Projects();
			DataSet		ds			= projects.GetAllDataSet();

			featuresParentProjectDropDown.DataTableSource	= ds.Tables[0];
			featuresParentProjectDropDown.DataTextField		= "Name";
			featuresParentProjectDropDown.DataIdField		= "ProjectId";
			featuresParentProjectDropDown.DataParentField	= "ParentId";
			featuresParentProjectDropDown.RootItemText		= rm.GetString("allProjects");
			featuresParentProjectDropDown.ShowRootItem		= true;
			featuresParentProjectDropDown.DataBind();
		}

		/// <summary>
		/// Gets an empty filter where LoadEditFeatureFields passes the editable-only one. Both sort
		/// on DisplayOrder and use FieldId as the item value that LoadSettings and saveButton_Click
		/// match on.
		/// </summary>
		private void LoadViewFeatureFields()
		{
			GetFields();
            viewFeatureFieldsCheckBoxList.DataSource = DataTools.CopySubTable(_cachedFields.Tables[0], "", "DisplayOrder");
			viewFeatureFieldsCheckBoxList.DataTextField = "FieldLabel";
			viewFeatureFieldsCheckBoxList.DataValueField = "FieldId";
			viewFeatureFieldsCheckBoxList.DataBind();
		}

        private void LoadEditFeatureFields()
        {
			GetFields();
            editFeatureFieldsCheckBoxList.DataSource = DataTools.CopySubTable(_cachedFields.Tables[0], "IsEditable = 1 And TableFieldName <> 'RequestedByCustomerContactId'", "DisplayOrder");
            editFeatureFieldsCheckBoxList.DataTextField = "FieldLabel";
            editFeatureFieldsCheckBoxList.DataValueField = "FieldId";
            editFeatureFieldsCheckBoxList.DataBind();
		}

		/// <summary>
		/// Loads the Feature field metadata once per control instance. DisplayOrder is added as an
		/// empty int column when the data layer omits it, because every list here sorts on that
		/// column and a sort on a missing column throws.
		/// </summary>
		private void GetFields()
		{
			if ( _cachedFields == null )
			{
				Fields fields = new Fields();
				_cachedFields = fields.GetByRecordType(FieldRecordTypes.Feature);
				if (!_cachedFields.Tables[0].Columns.Contains("DisplayOrder"))
				{
					_cachedFields.Tables[0].Columns.Add("DisplayOrder", typeof(int));
				}
			}
		}
		
		/// <summary>
		/// Writes the form into _settings and persists it only when all three field checks pass: a
		/// view field when viewing is allowed, a selected add field when adding is allowed, and an
		/// edit field when editing own or public features is allowed. A failed check marks its
		/// validator and returns before the update. Values already assigned on _settings stay
		/// changed on the object but are not saved.
		/// </summary>
		private void saveButton_Click(object sender, System.EventArgs e)
		{
			_settings.AllowViewFeatures						= allowViewFeaturesCheckBox.Checked;
			_settings.RequireViewFeaturesAuthentication		= requireViewFeaturesAuthenticationCheckBox.Checked;
 			_settings.AllowAddFeatures						= allowAddFeaturesCheckBox.Checked;
			_settings.RequireAddFeaturesAuthentication		= requireAddFeaturesAuthenticationCheckBox.Checked;
			// int.Parse needs a numeric selected value; the filter list's blank first row supplies
			// 0.
			_settings.ViewFeaturesFilterId					= int.Parse(featureFiltersDropDownList.SelectedValue);
			_settings.AddFeaturesParentProjectId			= int.Parse(featuresParentProjectDropDown.SelectedValue);
			// Reset before OR-ing so that unticked boxes drop their bits; with view and add own
			// ticked, the result is 1 | 2 = 3.
			_settings.FeatureAttachmentSettings				= 0;

			if ( allowViewFeatureAttachmentsCheckBox.Checked )
			{
				_settings.FeatureAttachmentSettings			|= (1 << 0); //bitwise OR
			}

			if ( allowAddOwnFeatureAttachmentsCheckBox.Checked )
			{
				_settings.FeatureAttachmentSettings			|= (1 << 1); //bitwise OR
			}

			if ( allowAddPublicFeatureAttachmentsCheckBox.Checked )
			{
				_settings.FeatureAttachmentSettings			|= (1 << 2); //bitwise OR
			}

            // Same reset-then-OR pattern; edit own plus require authentication gives 1 | 4 = 5.
            _settings.FeatureEditSettings = 0;

            if (allowEditOwnFeaturesCheckbox.Checked)
            {
                _settings.FeatureEditSettings |= (1 << 0); //bitwise OR
            }

            if (allowEditPublicFeaturesCheckbox.Checked)
            {
                _settings.FeatureEditSettings |= (1 << 1); //bitwise OR
            }

            if (requireAuthForEditFeaturesCheckbox.Checked)
            {
                _settings.FeatureEditSettings |= (1 << 2); //bitwise OR
            }
			
			//view fields
			_settings.AccessibleFields.ViewFeatureFields.Clear();

			// Only ticked items are numbered, 1, 2, 3 in list order. With fields A, B and C and
			// only A and C ticked, A gets 1 and C gets 2.
			int fieldDisplayOrder = 1;
			FieldTemplate ft;
			foreach ( ListItem li in viewFeatureFieldsCheckBoxList.Items )
			{
				if ( li.Selected )
				{
					ft					= new FieldTemplate();
					ft.FieldId			= int.Parse(li.Value);
					ft.Selected			= true;
					ft.DisplayOrder		= fieldDisplayOrder;

					_settings.AccessibleFields.ViewFeatureFields.Add(ft);
					fieldDisplayOrder++;
				}
			}

			// Tested against the new AllowViewFeatures value, so an empty list is accepted when
			// viewing is off.
			if ( _settings.AllowViewFeatures && _settings.AccessibleFields.ViewFeatureFields.Count == 0 )
			{
				this.viewFeatureFieldsValidator.IsValid = false;
				return;
			}

			//add fields
			_settings.AccessibleFields.AddFeatureFields		= _addFieldsControl.SelectedFields;

			// The child returns a template for every offered field, ticked or not, so this looks
			// for any template with Selected set instead of counting the list.
			if ( _settings.AllowAddFeatures )
			{
				bool addFieldsFound			= false;
				foreach ( FieldTemplate addFt in _settings.AccessibleFields.AddFeatureFields )
				{
					if ( addFt.Selected )
					{
						addFieldsFound		= true;
						break;
					}
				}

				if ( !addFieldsFound )
				{
					this.addFeatureFieldsValidator.IsValid = false;
					return;
				}
			}


            //edit fields
            _settings.AccessibleFields.EditFeatureFields.Clear();

            // Numbering restarts at 1 and the edit list is built the same way as the view list.
            fieldDisplayOrder = 1;
            FieldTemplate ef;
            foreach (ListItem li in editFeatureFieldsCheckBoxList.Items)
            {
                if (li.Selected)
                {
                    ef = new FieldTemplate();
                    ef.FieldId = int.Parse(li.Value);
                    ef.Selected = true;
                    ef.DisplayOrder = fieldDisplayOrder;

                    _settings.AccessibleFields.EditFeatureFields.Add(ef);
                    fieldDisplayOrder++;
                }
            }

            // Only bits 0 and 1, edit own or edit public, require edit fields. A value of 4, where
            // only require authentication is set, skips the check.
            if ((_settings.FeatureEditSettings & (1 << 0)) != 0 || (_settings.FeatureEditSettings & (1 << 1)) != 0)
            {
                if (_settings.AccessibleFields.EditFeatureFields.Count == 0)
                {
                    this.editFeatureFieldsValidator.IsValid = false;
                    return;
                }
            }

			// Reached only when every check passed; the whole settings object is passed for
			// update.
			CustomerPortalSettingsHandler cpsh = new CustomerPortalSettingsHandler();
			cpsh.UpdateCustomerPortalSettings(_settings);

		}
	}
}
