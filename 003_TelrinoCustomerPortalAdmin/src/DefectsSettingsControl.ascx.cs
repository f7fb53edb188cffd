/*
 * A user control that edits the customer portal's defect settings: whether customers may view, add
 * and edit defects, whether they must sign in first, attachment and edit permission bit flags, a
 * default defect filter, a parent project for new defects, and which defect fields each mode
 * exposes. Page_Load runs on every request. It sets the localized text, fetches the defect field
 * metadata once per control instance and rebuilds the add-field selection child control. Only on
 * the first request does it bind the lists and then copy the settings object into them.
 * saveButton_Click copies the controls back into the same settings object, checks that each
 * enabled mode has at least one field, and persists the settings only when every check passes.
 */
namespace Telrino.CustomerPortalAdmin
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Telrino.Common.Utilities;
    using Telrino.OnTime.DataLayer;

    public class DefectsSettingsControl : BaseControl	{
        protected System.Web.UI.WebControls.CheckBox    allowViewDefectsCheckBox;
        protected System.Web.UI.WebControls.Literal     allowViewDefectsLiteral;
        protected System.Web.UI.WebControls.CheckBox    allowAddDefectsCheckBox;
        protected System.Web.UI.WebControls.Literal     allowAddDefectsLiteral;
        protected System.Web.UI.WebControls.CheckBox    requireViewDefectsAuthenticationCheckBox;
        protected System.Web.UI.WebControls.Literal     requireViewDefectsAuthenticationLiteral;
        protected System.Web.UI.WebControls.CheckBox    requireAddDefectsAuthenticationCheckBox;
        protected System.Web.UI.WebControls.Literal     requireAddDefectsAuthenticationLiteral;
        protected System.Web.UI.WebControls.CheckBoxList    viewDefectFieldsCheckBoxList;
        protected System.Web.UI.WebControls.CheckBoxList    addDefectFieldsCheckBoxList;
        protected System.Web.UI.WebControls.Literal         selectViewDefectFieldsLiteral;
        protected System.Web.UI.WebControls.Literal         selectAddDefectFieldsLiteral;
        protected System.Web.UI.WebControls.Literal         selectViewDefectsFilterLiteral;
        protected System.Web.UI.WebControls.DropDownList    defectFiltersDropDownList;
        protected System.Web.UI.WebControls.Literal         viewDefectsLiteral;
        protected System.Web.UI.WebControls.Literal         addDefectsLiteral;
        protected System.Web.UI.WebControls.Literal         selectAddDefectsProjectLiteral;
        protected Telrino.WebControls.HierarchyDropDown defectsParentProjectDropDown;
        protected System.Web.UI.WebControls.Button saveButton;
        protected System.Web.UI.WebControls.CustomValidator viewDefectFieldsValidator;
        protected System.Web.UI.WebControls.CustomValidator addDefectFieldsValidator;
        protected System.Web.UI.WebControls.Literal    allowViewDefectAttachmentsLiteral;
        protected System.Web.UI.WebControls.CheckBox   allowViewDefectAttachmentsCheckBox;
        protected System.Web.UI.WebControls.CheckBox   allowAddOwnDefectAttachmentsCheckBox;
        protected System.Web.UI.WebControls.Literal    allowAddOwnDefectAttachmentsLiteral;
        protected System.Web.UI.WebControls.CheckBox   allowAddPublicDefectAttachmentsCheckBox;
        protected System.Web.UI.WebControls.Literal    allowAddPublicDefectAttachmentsLiteral;
        protected System.Web.UI.WebControls.Literal editDefectsLiteral;
        protected System.Web.UI.WebControls.CheckBox allowEditPublicDefectsCheckbox;
        protected System.Web.UI.WebControls.Literal allowEditPublicDefectsCheckboxLiteral;
        protected System.Web.UI.WebControls.CheckBox requireAuthForEditDefectsCheckbox;
        protected System.Web.UI.WebControls.Literal requireAuthForEditDefectsLiteral;
        protected System.Web.UI.WebControls.CheckBox allowEditOwnDefectsCheckbox;
        protected System.Web.UI.WebControls.Literal allowEditOwnDefectsLiteral;
        protected System.Web.UI.WebControls.Literal selectEditDefectFieldsLiteral;
        protected System.Web.UI.WebControls.CheckBoxList editDefectFieldsCheckBoxList;
        protected CustomValidator editDefectFieldsValidator;
        protected HtmlGenericControl fieldSelectionDiv;
    
        /// <summary>
        /// Page_Load needs _settings to be assigned through Settings beforehand, because
        /// LoadFieldSelectionControl and LoadSettings dereference it.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            Localize();
            // Must run before LoadFieldSelectionControl, which reads _cachedFields. If the cache
            // were still null there, the child control would get no FieldsView.
            GetFields();
            // Runs on postbacks too. A control added with LoadControl exists only for the current
            // request, so it has to be recreated and added again before saveButton_Click reads its
            // SelectedFields.
            LoadFieldSelectionControl();

            if (!IsPostBack) {
                LoadDefectFilters();
                LoadProjects();
                LoadViewDefectFields();
                LoadEditDefectFields();
            
                // Must come after the lists are bound, because LoadSettings selects items with
                // FindByValue and finds nothing in an empty list.
                LoadSettings();
            }
        }

        private void LoadFieldSelectionControl() {
            // The path is built from the application root, so the control resolves the same way
            // whatever page hosts this one.
            _addFieldsControl = (FieldSelectionControl)LoadControl(Utils.GetAppPath() + "/Controls/FieldSelectionControl.ascx");
			if( _cachedFields != null ) {
				DataView dataView = _cachedFields.Tables[0].DefaultView;
				// The filter is set on the table's shared DefaultView: editable fields only,
				// without the ReportedByCustomerContactId column. The same expression builds the
				// edit list in LoadEditDefectFields, so add and edit offer the same fields.
				dataView.RowFilter = "IsEditable = 1 And TableFieldName <> 'ReportedByCustomerContactId'";
				dataView.Sort = "DisplayOrder";
                _addFieldsControl.FieldsView = dataView;
            }
            // The add-mode fields come from the stored settings on every request. They are not
            // selected in LoadSettings like the view and edit lists.
            _addFieldsControl.SelectedFields = _settings.AccessibleFields.AddDefectFields;
            _addFieldsControl.SelectingDefectFields = true;
            this.fieldSelectionDiv.Controls.Add(_addFieldsControl);
        }
        #region Implementation

        /// <summary>
        /// It is created anew on each request by LoadFieldSelectionControl. saveButton_Click reads
        /// the fields chosen for adding defects from it.
        /// </summary>
        private FieldSelectionControl _addFieldsControl = null;
        /// <summary>
        /// The defect field metadata. It is filled lazily by GetFields and reused by the loaders,
        /// so the data layer is queried at most once per control instance.
        /// </summary>
        private DataSet _cachedFields = null;
        /// <summary>
        /// It is supplied by the host through Settings, read into the controls on first load, and
        /// changed and persisted by saveButton_Click.
        /// </summary>
        private CustomerPortalSettings _settings = null;

        /// <summary>
        /// Each resource key equals the name of the control it fills. The three field validators
        /// share the error_MustPickField message.
        /// </summary>
        private void Localize() {
            viewDefectsLiteral.Text = rm.GetString("viewDefectsLiteral");
            allowViewDefectsLiteral.Text = rm.GetString("allowViewDefectsLiteral");
            requireViewDefectsAuthenticationLiteral.Text = rm.GetString("requireViewDefectsAuthenticationLiteral");
            selectViewDefectFieldsLiteral.Text = rm.GetString("selectViewDefectFieldsLiteral");
            selectViewDefectsFilterLiteral.Text = rm.GetString("selectViewDefectsFilterLiteral");

            addDefectsLiteral.Text = rm.GetString("addDefectsLiteral");
            allowAddDefectsLiteral.Text = rm.GetString("allowAddDefectsLiteral");
            requireAddDefectsAuthenticationLiteral.Text = rm.GetString("requireAddDefectsAuthenticationLiteral");
            selectAddDefectFieldsLiteral.Text = rm.GetString("selectAddDefectFieldsLiteral");
            selectAddDefectsProjectLiteral.Text = rm.GetString("selectAddDefectsProjectLiteral");

            editDefectsLiteral.Text = rm.GetString("editDefectsLiteral");
            allowEditPublicDefectsCheckboxLiteral.Text = rm.GetString("allowEditPublicDefectsCheckboxLiteral");
            requireAuthForEditDefectsLiteral.Text = rm.GetString("requireAuthForEditDefectsLiteral");
            allowEditOwnDefectsLiteral.Text = rm.GetString("allowEditOwnDefectsLiteral");
            selectEditDefectFieldsLiteral.Text = rm.GetString("selectEditDefectFieldsLiteral");

            viewDefectFieldsValidator.ErrorMessage = rm.GetString("error_MustPickField");
            addDefectFieldsValidator.ErrorMessage = rm.GetString("error_MustPickField");
            editDefectFieldsValidator.ErrorMessage = rm.GetString("error_MustPickField");

            allowAddOwnDefectAttachmentsLiteral.Text = rm.GetString("allowAddOwnDefectAttachmentsLiteral");
            allowAddPublicDefectAttachmentsLiteral.Text = rm.GetString("allowAddPublicDefectAttachmentsLiteral");
            allowViewDefectAttachmentsLiteral.Text = rm.GetString("allowViewDefectAttachmentsLiteral");
            
            saveButton.Text = rm.GetString("saveButton");
        }

        override protected void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The handlers are attached before base.OnInit, so Page_Load is already subscribed
            // when the Load event fires.
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            saveButton.Click += new System.EventHandler(this.saveButton_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// The property is write-only and is held only in a field, so the host must set it on every
        /// request, postbacks included, before this control's Load event.
        /// </summary>
        public CustomerPortalSettings Settings {
            set { _settings = value; }
        }
        
        private void LoadSettings() {
            if (!IsPostBack) {
                allowViewDefectsCheckBox.Checked = _settings.AllowViewDefects;
                requireViewDefectsAuthenticationCheckBox.Checked = _settings.RequireViewDefectsAuthentication;
                allowAddDefectsCheckBox.Checked = _settings.AllowAddDefects;
                // DefectAttachmentSettings is a bit mask: 1 means view, 2 means add own, 4 means
                // add public. For example, 5 checks the view and add-public boxes and leaves
                // add-own unchecked. The same bits are written back in saveButton_Click.
                allowAddOwnDefectAttachmentsCheckBox.Checked = (_settings.DefectAttachmentSettings & 2) != 0;
                allowAddPublicDefectAttachmentsCheckBox.Checked = (_settings.DefectAttachmentSettings & 4) != 0;
                allowViewDefectAttachmentsCheckBox.Checked = (_settings.DefectAttachmentSettings & 1) != 0;

                // DefectEditSettings uses 1 for edit own, 2 for edit public and 4 for require
                // authentication. For example, 3 checks both edit boxes but not the authentication
                // box.
                allowEditOwnDefectsCheckbox.Checked = (_settings.DefectEditSettings & 1) != 0;
                allowEditPublicDefectsCheckbox.Checked = (_settings.DefectEditSettings & 2) != 0;
                requireAuthForEditDefectsCheckbox.Checked = (_settings.DefectEditSettings & 4) != 0;

                requireAddDefectsAuthenticationCheckBox.Checked = _settings.RequireAddDefectsAuthentication;

                // If the stored id is not in the list, FindByValue returns null and the list keeps
                // its default selection.
                ListItem listItem = defectFiltersDropDownList.Items.FindByValue(_settings.ViewDefectsFilterId.ToString());
                if (listItem != null) listItem.Selected = true;
                listItem = defectsParentProjectDropDown.Items.FindByValue(_settings.AddDefectsParentProjectId.ToString());
                if (listItem != null) listItem.Selected = true;
                // Only stored fields whose FieldId appears in the list get checked. Ids with no
                // matching item are skipped.
                foreach(FieldTemplate fieldTemplate in _settings.AccessibleFields.ViewDefectFields) {
                    listItem = viewDefectFieldsCheckBoxList.Items.FindByValue(fieldTemplate.FieldId.ToString());
                    if (listItem != null) listItem.Selected = true;
                }
                foreach(FieldTemplate fieldTemplate in _settings.AccessibleFields.EditDefectFields) {
                    listItem = editDefectFieldsCheckBoxList.Items.FindByValue(fieldTemplate.FieldId.ToString());
                    if (listItem != null) listItem.Selected = true;
                }
            }
        }
        
        /// <summary>
        /// The defect filters are bound to the dropdown, with an extra blank entry placed first.
        /// </summary>
        private void LoadDefectFilters() {
            OnTime.DataLayer.Filters _filters = new OnTime.DataLayer.Filters();
            DataSet dataSet = _filters.GetByFilterType(OnTime.DataLayer.FilterTypes.defect);
            // The row is inserted at index 0, so the dropdown opens with a blank choice whose
            // value 0 is stored as ViewDefectsFilterId. Private is set so that the added row has a
            // value in that column as well.
            DataRow row = dataSet.Tables[0].NewRow();
            row["FilterId"] = 0;
            row["Name"] = string.Empty;
            row["Private"] = false;
            dataSet.Tables[0].Rows.InsertAt(row, 0);

            defectFiltersDropDownList.DataSource = dataSet;
            defectFiltersDropDownList.DataTextField = "Name";
            defectFiltersDropDownList.DataValueField = "FilterId";
            defectFiltersDropDownList.DataBind();
        }

        /// <summary>
        /// The projects are bound as a tree: each row links to its parent through ParentId. A root
        /// item, labeled with the allProjects resource, is shown above the top-level projects.
        /// </summary>
        private void LoadProjects() {
            OnTime.DataLayer.Projects _projects = new OnTime.DataLayer.Projects();
            DataSet dataSet = _projects.GetAllDataSet();
            defectsParentProjectDropDown.DataTableSource = dataSet.Tables[0];
            defectsParentProjectDropDown.DataTextField = "Name"; 
            defectsParentProjectDropDown.DataIdField = "ProjectId"; 
            defectsParentProjectDropDown.DataParentField = "ParentId";
            defectsParentProjectDropDown.RootItemText = rm.GetString("allProjects");
            defectsParentProjectDropDown.ShowRootItem = true;
            defectsParentProjectDropDown.DataBind();
        }
        
        /// <summary>
        /// The view list offers every defect field, ordered by DisplayOrder, with FieldId as the
        /// item value that LoadSettings and saveButton_Click match on.
        /// </summary>
        private void LoadViewDefectFields() {
            // This does nothing when Page_Load has already filled the cache, but it keeps the
            // method correct if it is called on its own.
            GetFields();
            viewDefectFieldsCheckBoxList.DataSource = DataTools.CopySubTable(_cachedFields.Tables[0], string.Empty, "DisplayOrder");
            viewDefectFieldsCheckBoxList.DataTextField = "FieldLabel";
            viewDefectFieldsCheckBoxList.DataValueField = "FieldId";
            viewDefectFieldsCheckBoxList.DataBind();
        }
        
        /// <summary>
        /// Unlike the view list, the edit list offers only editable fields and leaves out
        /// ReportedByCustomerContactId.
        /// </summary>
        private void LoadEditDefectFields() {
            GetFields();
            editDefectFieldsCheckBoxList.DataSource = DataTools.CopySubTable(_cachedFields.Tables[0], "IsEditable = 1 And TableFieldName <> 'ReportedByCustomerContactId'", "DisplayOrder");
            editDefectFieldsCheckBoxList.DataTextField = "FieldLabel";
            editDefectFieldsCheckBoxList.DataValueField = "FieldId";
            editDefectFieldsCheckBoxList.DataBind();
        }
        
        /// <summary>
        /// The fields are fetched only while the cache is null, so repeated calls in one request
        /// reuse the first result.
        /// </summary>
        private void GetFields() {
            if (_cachedFields == null) {
                OnTime.DataLayer.Fields fields = new OnTime.DataLayer.Fields();
                _cachedFields = fields.GetByRecordType(OnTime.DataLayer.FieldRecordTypes.defect);
                // Both the sort in LoadFieldSelectionControl and the CopySubTable calls order by
                // DisplayOrder. The column is added when the data layer does not return it, so
                // those sorts have a column to use. Values in an added column start empty.
                if (!_cachedFields.Tables[0].Columns.Contains("DisplayOrder")) {
                    _cachedFields.Tables[0].Columns.Add("DisplayOrder", typeof(Int32));
                }
            }
        }

        /// <summary>
        /// Fields assigned before a failed check stay changed on _settings, but only a run that
        /// passes all three checks reaches UpdateCustomerPortalSettings.
        /// </summary>
        private void saveButton_Click(object sender, System.EventArgs e) {
            _settings.AllowViewDefects = allowViewDefectsCheckBox.Checked;
            _settings.RequireViewDefectsAuthentication = requireViewDefectsAuthenticationCheckBox.Checked;
            _settings.AllowAddDefects = allowAddDefectsCheckBox.Checked;
            _settings.RequireAddDefectsAuthentication = requireAddDefectsAuthenticationCheckBox.Checked;
            _settings.ViewDefectsFilterId = int.Parse(defectFiltersDropDownList.SelectedValue);
            _settings.AddDefectsParentProjectId = int.Parse(defectsParentProjectDropDown.SelectedValue);

            // Each mask is reset to zero and rebuilt from the boxes, so clearing a box clears its
            // bit. For example, view plus add-public gives 1 | 4 = 5.
            _settings.DefectAttachmentSettings = 0;
            if (allowViewDefectAttachmentsCheckBox.Checked) {
                _settings.DefectAttachmentSettings |= 1;
            }
            if (allowAddOwnDefectAttachmentsCheckBox.Checked) {
                _settings.DefectAttachmentSettings |= 2;
            }
            if (allowAddPublicDefectAttachmentsCheckBox.Checked) {
                _settings.DefectAttachmentSettings |= 4;
            }

            _settings.DefectEditSettings = 0;
            if (allowEditOwnDefectsCheckbox.Checked) {
                _settings.DefectEditSettings |= 1;
            }
            if (allowEditPublicDefectsCheckbox.Checked) {
                _settings.DefectEditSettings |= 2;
            }
            if (requireAuthForEditDefectsCheckbox.Checked) {
                _settings.DefectEditSettings |= 4;
            }

            // The stored list is rebuilt from the checked items only, in list order, numbered from
            // 1. For example, if the second and fifth items are checked, they get DisplayOrder 1
            // and 2.
            _settings.AccessibleFields.ViewDefectFields.Clear();
            int displayOrder = 1;
            foreach(ListItem listItem in viewDefectFieldsCheckBoxList.Items) {
                if (listItem.Selected) {
                    FieldTemplate fieldTemplate = new FieldTemplate();
                    fieldTemplate.FieldId = int.Parse(listItem.Value);
                    fieldTemplate.Selected = true;
                    fieldTemplate.DisplayOrder = displayOrder;
                    _settings.AccessibleFields.ViewDefectFields.Add(fieldTemplate);
                    displayOrder++;
                }
            }
            // An empty field list is rejected only while viewing is allowed. Setting IsValid to
            // false shows the validator's message, and returning skips the save.
            if (_settings.AllowViewDefects && _settings.AccessibleFields.ViewDefectFields.Count == 0) {
                viewDefectFieldsValidator.IsValid = false;
                return;
            }

            // The child control's list may hold templates whose Selected is false. Adding
            // therefore needs at least one template marked Selected, rather than a non-empty list.
            _settings.AccessibleFields.AddDefectFields = _addFieldsControl.SelectedFields;
            if (_settings.AllowAddDefects) {
                bool hasMinumumFieldSelect = false;
                foreach(FieldTemplate fieldTemplate in _settings.AccessibleFields.AddDefectFields) {
                    if (fieldTemplate.Selected == true) {
                        hasMinumumFieldSelect = true;
                        break;
                    }   
                }
                if (!hasMinumumFieldSelect) {
                    addDefectFieldsValidator.IsValid = false;
                    return;
                }
            }

            // The edit list is rebuilt the same way as the view list, with its own numbering
            // restarting at 1.
            _settings.AccessibleFields.EditDefectFields.Clear();
            displayOrder = 1;
            foreach(ListItem listItem in editDefectFieldsCheckBoxList.Items) {
                if (listItem.Selected) {
                    FieldTemplate fieldTemplate = new FieldTemplate();
                    fieldTemplate.FieldId = int.Parse(listItem.Value);
                    fieldTemplate.Selected = true;
                    fieldTemplate.DisplayOrder = displayOrder;
                    _settings.AccessibleFields.EditDefectFields.Add(fieldTemplate);
                    displayOrder++;
                }
            }
            // Edit fields are required only when bit 1 (edit own) or bit 2 (edit public) is set.
            // Setting bit 4, require authentication, alone does not require any.
            if ((_settings.DefectEditSettings & 1) != 0 || 
            (_settings.DefectEditSettings & 2) != 0) {
                if (_settings.AccessibleFields.EditDefectFields.Count == 0) {
                    editDefectFieldsValidator.IsValid = false;
                    return;
                }
            }

            // This point is reached only after the view, add and edit checks have all passed.
            CustomerPortalSettingsHandler customerPortalSettingsHandler = new CustomerPortalSettingsHandler();
            customerPortalSettingsHandler.UpdateCustomerPortalSettings(_settings);
        }
        #endregion
    }
}
