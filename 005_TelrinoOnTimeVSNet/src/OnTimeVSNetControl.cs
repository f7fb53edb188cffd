using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using TD.SandBar;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.Common.Utilities;
using Telrino.OnTimeWinControls;
using Telrino.WinControls;
using Telrino.Common.WinControls;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

namespace Telrino.OnTimeVSNet
{
  [Guid("15a6e8c5-d9aa-4d68-9f06-6777ce30cd4d")]
  public partial class OnTimeVSNetControl : System.Windows.Forms.UserControl, IVsWindowPane
  {

    #region fields

    private System.Windows.Forms.ImageList imageList;
    private TD.SandBar.ToolBar toolBar;
    private TD.SandBar.ButtonItem addDefectButtonItem;
    private TD.SandBar.ButtonItem addFeatureButtonItem;
    private TD.SandBar.ButtonItem editButtonItem;
    private TD.SandBar.ButtonItem deleteButtonItem;
    private TD.SandBar.DropDownMenuItem workflowDropDownMenuItem;
    private TD.SandBar.DropDownMenuItem filtersDropDownMenuItem;
    private TD.SandBar.ButtonItem refreshButtonItem;
    private TD.SandBar.ButtonItem manageDbButtonItem;
    private TD.SandBar.MenuButtonItem defectsFiltersMenuButtonItem;
    private TD.SandBar.MenuButtonItem featuresFiltersMenuButtonItem;
    private TD.SandBar.LabelItem projectLabelItem;
    private TD.SandBar.ComboBoxItem projectsComboBoxItem;
    private TD.SandBar.LabelItem searchLabelItem;
    private TD.SandBar.ComboBoxItem searchComboBoxItem;
    private TD.SandBar.LabelItem searchInLabelItem;
    private TD.SandBar.ComboBoxItem searchFieldComboBoxItem;
    private TD.SandBar.ButtonItem searchButtonItem;
    private TD.SandBar.ButtonItem clearSearchButtonItem;
    private TD.SandBar.ButtonItem manageProjectsButtonItem;
    private System.Windows.Forms.GroupBox projectsGroupBox;
    private System.Windows.Forms.Splitter addinSplitter;
    private System.Windows.Forms.GroupBox itemsGroupBox;
    private Telrino.WinControls.ColumnOrderListView itemsListView;
    private TD.SandBar.ToolBar projectsToolBar;
    private TD.SandBar.ButtonItem addProjectButtonItem;
    private TD.SandBar.ButtonItem editProjectButtonItem;
    private TD.SandBar.ButtonItem deleteProjectButtonItem;
    private Telrino.WinControls.DataTreeView projectsTreeView;
    private TD.SandBar.ButtonItem columnsButtonItem;
    private TD.SandBar.ButtonItem usersButtonItem;
    private TD.SandBar.ButtonItem addTaskButtonItem;
    private TD.SandBar.MenuButtonItem tasksFiltersMenuButtonItem;
    private System.Windows.Forms.GroupBox quickAddGroupBox;
    private TD.SandBar.ButtonItem toggleQuickAddButtonItem;
    private TD.SandBar.ButtonItem toggleCompletedTuttonItem;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.DateTimePicker dueDateDateTimePicker;
    private System.Windows.Forms.TextBox taskNameTextBox;
    private Telrino.WinControls.DataComboBox categoryComboBox;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private ImageList stateImageList;
    private TD.SandBar.SandBarManager sandBarManager;
    private TD.SandBar.ToolBarContainer leftSandBarDock;
    private TD.SandBar.ToolBarContainer rightSandBarDock;
    private TD.SandBar.ToolBarContainer bottomSandBarDock;
    private TD.SandBar.ToolBarContainer topSandBarDock;
    private System.Windows.Forms.ToolTip toolTip;
    private TD.SandBar.DropDownMenuItem helpDropDownMenuItem;
    private TD.SandBar.MenuButtonItem adminGuideMenuButtonItem;
    private TD.SandBar.MenuButtonItem aboutMenuButtonItem;
    private TD.SandBar.MenuButtonItem userGuideMenuButtonItem;
    private System.ComponentModel.IContainer components;
    private IVsWindowFrame windowFrame;
    private Microsoft.VisualStudio.OLE.Interop.IServiceProvider vsServiceProvider;

    private User _currentUser = null;
    private AppSettings _settings = null;
    private ResourceManager _rm = null;
    private ResourceManager _rmOnTime = null;
    private AddInItemGridSettings _gridSettings = null;
    private string _settingsPath = "";
    private string[][] _searchStrings = null;
    private bool _sortAscending = true;
    private int _sortColumn = 0;
    private DataRow _selectedItem = null;
    private int _selectedItemId = 0;
    private Items.ItemTypes _selectedItemType = Items.ItemTypes.Defect;
    private bool _projectsRefreshing = false;
    private bool _doingInitialTreeExpansion = false;
    private bool _addingProject = false;
    private Thread _loadThread = null;
    private Thread _fillThread = null;
    private Thread _itemThread = null;
    private static object _fillItemsSyncLock = new object();

    private DataSet _projects = null;
    private DataSet _filters = null;
    private DataSet _workflow = null;
    private DataSet _defects = null;
    private DataSet _features = null;
    private DataSet _tasks = null;
    private DataSet _items = null;

    private ArrayList _defectProjectIdsLoaded = new ArrayList();
    private ArrayList _featureProjectIdsLoaded = new ArrayList();
    private ArrayList _taskProjectIdsLoaded = new ArrayList();

    private class ComboItem
    {
      public string ItemText;
      public int ItemValue;

      public override string ToString()
      {
        return ItemText;
      }
    }

    #endregion

    #region constructor / dispose / initialization

    public OnTimeVSNetControl()
    {
      InitializeComponent();

      Frame = null;

      //tell our assembly where it lives in case it has code that needs to do things
      //  like get file paths.
      try
      {
        // A trailing backslash is added so callers can append file names directly. Failures are
        // ignored, leaving the default path.
        string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if(!path.EndsWith(@"\"))
        {
          path += @"\";
        }
        Utils.ApplicationAssemblyPath = path;
      }
      catch{}

      _rm = new ResourceManager("Telrino.OnTimeVSNet.OnTimeVSNet", Assembly.GetExecutingAssembly());
      _rmOnTime = DataTools.GetResourceManager();
      _gridSettings = new AddInItemGridSettings();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
		
    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OnTimeVSNetControl));
      this.imageList = new System.Windows.Forms.ImageList(this.components);
      this.toolBar = new TD.SandBar.ToolBar();
      this.addTaskButtonItem = new TD.SandBar.ButtonItem();
      this.addDefectButtonItem = new TD.SandBar.ButtonItem();
      this.addFeatureButtonItem = new TD.SandBar.ButtonItem();
      this.editButtonItem = new TD.SandBar.ButtonItem();
      this.deleteButtonItem = new TD.SandBar.ButtonItem();
      this.workflowDropDownMenuItem = new TD.SandBar.DropDownMenuItem();
      this.filtersDropDownMenuItem = new TD.SandBar.DropDownMenuItem();
      this.defectsFiltersMenuButtonItem = new TD.SandBar.MenuButtonItem();
      this.featuresFiltersMenuButtonItem = new TD.SandBar.MenuButtonItem();
      this.tasksFiltersMenuButtonItem = new TD.SandBar.MenuButtonItem();
      this.refreshButtonItem = new TD.SandBar.ButtonItem();
      this.manageDbButtonItem = new TD.SandBar.ButtonItem();
      this.usersButtonItem = new TD.SandBar.ButtonItem();
      this.columnsButtonItem = new TD.SandBar.ButtonItem();
      this.toggleQuickAddButtonItem = new TD.SandBar.ButtonItem();
      this.toggleCompletedTuttonItem = new TD.SandBar.ButtonItem();
      this.manageProjectsButtonItem = new TD.SandBar.ButtonItem();
      this.projectLabelItem = new TD.SandBar.LabelItem();
      this.projectsComboBoxItem = new TD.SandBar.ComboBoxItem();
      this.searchLabelItem = new TD.SandBar.LabelItem();
      this.searchComboBoxItem = new TD.SandBar.ComboBoxItem();
      this.searchInLabelItem = new TD.SandBar.LabelItem();
      this.searchFieldComboBoxItem = new TD.SandBar.ComboBoxItem();
      this.searchButtonItem = new TD.SandBar.ButtonItem();
      this.clearSearchButtonItem = new TD.SandBar.ButtonItem();
      this.helpDropDownMenuItem = new TD.SandBar.DropDownMenuItem();
      this.adminGuideMenuButtonItem = new TD.SandBar.MenuButtonItem();
      this.aboutMenuButtonItem = new TD.SandBar.MenuButtonItem();
      this.projectsGroupBox = new System.Windows.Forms.GroupBox();
      this.projectsToolBar = new TD.SandBar.ToolBar();
      this.addProjectButtonItem = new TD.SandBar.ButtonItem();
      this.editProjectButtonItem = new TD.SandBar.ButtonItem();
      this.deleteProjectButtonItem = new TD.SandBar.ButtonItem();
      this.projectsTreeView = new Telrino.WinControls.DataTreeView();
      this.addinSplitter = new System.Windows.Forms.Splitter();
      this.itemsGroupBox = new System.Windows.Forms.GroupBox();
      this.itemsListView = new Telrino.WinControls.ColumnOrderListView();
      this.stateImageList = new System.Windows.Forms.ImageList(this.components);
      this.quickAddGroupBox = new System.Windows.Forms.GroupBox();
      this.dueDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
      this.taskNameTextBox = new System.Windows.Forms.TextBox();
      this.categoryComboBox = new Telrino.WinControls.DataComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.sandBarManager = new TD.SandBar.SandBarManager();
      this.leftSandBarDock = new TD.SandBar.ToolBarContainer();
      this.rightSandBarDock = new TD.SandBar.ToolBarContainer();
      this.bottomSandBarDock = new TD.SandBar.ToolBarContainer();
      this.topSandBarDock = new TD.SandBar.ToolBarContainer();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.userGuideMenuButtonItem = new TD.SandBar.MenuButtonItem();
      this.projectsGroupBox.SuspendLayout();
      this.itemsGroupBox.SuspendLayout();
      this.quickAddGroupBox.SuspendLayout();
      this.topSandBarDock.SuspendLayout();
      this.SuspendLayout();
      // 
      // imageList
      // 
      this.imageList.ImageSize = new System.Drawing.Size(16, 16);
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // toolBar
      // 
      this.toolBar.Closable = false;
      this.toolBar.Guid = new System.Guid("bb356296-a029-488b-b981-7817534a0270");
      this.toolBar.ImageList = this.imageList;
      this.toolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
                                                                     this.addTaskButtonItem,
                                                                     this.addDefectButtonItem,
                                                                     this.addFeatureButtonItem,
                                                                     this.editButtonItem,
                                                                     this.deleteButtonItem,
                                                                     this.workflowDropDownMenuItem,
                                                                     this.filtersDropDownMenuItem,
                                                                     this.refreshButtonItem,
                                                                     this.manageDbButtonItem,
                                                                     this.usersButtonItem,
                                                                     this.columnsButtonItem,
                                                                     this.toggleQuickAddButtonItem,
                                                                     this.toggleCompletedTuttonItem,
                                                                     this.manageProjectsButtonItem,
                                                                     this.projectLabelItem,
                                                                     this.projectsComboBoxItem,
                                                                     this.searchLabelItem,
                                                                     this.searchComboBoxItem,
                                                                     this.searchInLabelItem,
                                                                     this.searchFieldComboBoxItem,
                                                                     this.searchButtonItem,
                                                                     this.clearSearchButtonItem,
                                                                     this.helpDropDownMenuItem});
      this.toolBar.Location = new System.Drawing.Point(2, 0);
      this.toolBar.Movable = false;
      this.toolBar.Name = "toolBar";
      this.toolBar.ShowShortcutsInToolTips = true;
      this.toolBar.Size = new System.Drawing.Size(1165, 26);
      this.toolBar.TabIndex = 7;
      this.toolBar.Tearable = false;
      this.toolBar.Text = "";
      this.toolBar.ButtonClick += new TD.SandBar.ToolBar.ButtonClickEventHandler(this.toolBar_ButtonClick);
      this.toolBar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.toolBar_MouseMove);
      // 
      // addTaskButtonItem
      // 
      this.addTaskButtonItem.ImageIndex = 26;
      // 
      // addDefectButtonItem
      // 
      this.addDefectButtonItem.ImageIndex = 2;
      // 
      // addFeatureButtonItem
      // 
      this.addFeatureButtonItem.ImageIndex = 5;
      // 
      // editButtonItem
      // 
      this.editButtonItem.BeginGroup = true;
      this.editButtonItem.ImageIndex = 12;
      // 
      // deleteButtonItem
      // 
      this.deleteButtonItem.ImageIndex = 13;
      // 
      // workflowDropDownMenuItem
      // 
      this.workflowDropDownMenuItem.BeginGroup = true;
      this.workflowDropDownMenuItem.ImageIndex = 8;
      this.workflowDropDownMenuItem.MenuImageList = this.imageList;
      // 
      // filtersDropDownMenuItem
      // 
      this.filtersDropDownMenuItem.BeginGroup = true;
      this.filtersDropDownMenuItem.ImageIndex = 11;
      this.filtersDropDownMenuItem.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
                                                                                     this.defectsFiltersMenuButtonItem,
                                                                                     this.featuresFiltersMenuButtonItem,
                                                                                     this.tasksFiltersMenuButtonItem});
      this.filtersDropDownMenuItem.MenuImageList = this.imageList;
      // 
      // defectsFiltersMenuButtonItem
      // 
      this.defectsFiltersMenuButtonItem.Text = "menuButtonItem1";
      // 
      // featuresFiltersMenuButtonItem
      // 
      this.featuresFiltersMenuButtonItem.Text = "menuButtonItem2";
      // 
      // tasksFiltersMenuButtonItem
      // 
      this.tasksFiltersMenuButtonItem.Text = "menuButtonItem1";
      // 
      // refreshButtonItem
      // 
      this.refreshButtonItem.BeginGroup = true;
      this.refreshButtonItem.ImageIndex = 10;
      // 
      // manageDbButtonItem
      // 
      this.manageDbButtonItem.ImageIndex = 9;
      // 
      // usersButtonItem
      // 
      this.usersButtonItem.ImageIndex = 23;
      // 
      // columnsButtonItem
      // 
      this.columnsButtonItem.ImageIndex = 14;
      // 
      // toggleQuickAddButtonItem
      // 
      this.toggleQuickAddButtonItem.BeginGroup = true;
      this.toggleQuickAddButtonItem.ImageIndex = 27;
      // 
      // toggleCompletedTuttonItem
      // 
      this.toggleCompletedTuttonItem.ImageIndex = 28;
      // 
      // manageProjectsButtonItem
      // 
      this.manageProjectsButtonItem.BeginGroup = true;
      this.manageProjectsButtonItem.ImageIndex = 17;
      // 
      // projectLabelItem
      // 
      this.projectLabelItem.Text = "res_projectLabel";
      // 
      // projectsComboBoxItem
      // 
      this.projectsComboBoxItem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.projectsComboBoxItem.MinimumControlWidth = 121;
      this.projectsComboBoxItem.Padding.Bottom = 0;
      this.projectsComboBoxItem.Padding.Left = 1;
      this.projectsComboBoxItem.Padding.Right = 1;
      this.projectsComboBoxItem.Padding.Top = 0;
      // 
      // searchLabelItem
      // 
      this.searchLabelItem.BeginGroup = true;
      this.searchLabelItem.Text = "res_searchLabel";
      // 
      // searchComboBoxItem
      // 
      this.searchComboBoxItem.MinimumControlWidth = 121;
      this.searchComboBoxItem.Padding.Bottom = 0;
      this.searchComboBoxItem.Padding.Left = 1;
      this.searchComboBoxItem.Padding.Right = 1;
      this.searchComboBoxItem.Padding.Top = 0;
      // 
      // searchInLabelItem
      // 
      this.searchInLabelItem.Text = "res_searchInLabel";
      // 
      // searchFieldComboBoxItem
      // 
      this.searchFieldComboBoxItem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.searchFieldComboBoxItem.MinimumControlWidth = 121;
      this.searchFieldComboBoxItem.Padding.Bottom = 0;
      this.searchFieldComboBoxItem.Padding.Left = 1;
      this.searchFieldComboBoxItem.Padding.Right = 1;
      this.searchFieldComboBoxItem.Padding.Top = 0;
      // 
      // searchButtonItem
      // 
      this.searchButtonItem.ImageIndex = 15;
      // 
      // clearSearchButtonItem
      // 
      this.clearSearchButtonItem.ImageIndex = 16;
      // 
      // helpDropDownMenuItem
      // 
      this.helpDropDownMenuItem.BeginGroup = true;
      this.helpDropDownMenuItem.ImageIndex = 30;
      this.helpDropDownMenuItem.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
                                                                                  this.userGuideMenuButtonItem,
                                                                                  this.adminGuideMenuButtonItem,
                                                                                  this.aboutMenuButtonItem});
      this.helpDropDownMenuItem.MenuImageList = this.imageList;
      // 
      // adminGuideMenuButtonItem
      // 
      this.adminGuideMenuButtonItem.Text = "res_adminGuideMenuItem";
      this.adminGuideMenuButtonItem.Activate += new System.EventHandler(this.adminGuideMenuButtonItem_Activate);
      // 
      // aboutMenuButtonItem
      // 
      this.aboutMenuButtonItem.BeginGroup = true;
      this.aboutMenuButtonItem.ImageIndex = 24;
      this.aboutMenuButtonItem.Text = "res_aboutMenuItem";
      this.aboutMenuButtonItem.Activate += new System.EventHandler(this.aboutMenuButtonItem_Activate);
      // 
      // projectsGroupBox
      // 
      this.projectsGroupBox.Controls.Add(this.projectsToolBar);
      this.projectsGroupBox.Controls.Add(this.projectsTreeView);
      this.projectsGroupBox.Dock = System.Windows.Forms.DockStyle.Left;
      this.projectsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.projectsGroupBox.Location = new System.Drawing.Point(0, 26);
      this.projectsGroupBox.Name = "projectsGroupBox";
      this.projectsGroupBox.Size = new System.Drawing.Size(200, 230);
      this.projectsGroupBox.TabIndex = 9;
      this.projectsGroupBox.TabStop = false;
      // 
      // projectsToolBar
      // 
      this.projectsToolBar.Closable = false;
      this.projectsToolBar.Guid = new System.Guid("58d500d6-c045-491a-8c49-81c123069800");
      this.projectsToolBar.ImageList = this.imageList;
      this.projectsToolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
                                                                             this.addProjectButtonItem,
                                                                             this.editProjectButtonItem,
                                                                             this.deleteProjectButtonItem});
      this.projectsToolBar.Location = new System.Drawing.Point(3, 16);
      this.projectsToolBar.Movable = false;
      this.projectsToolBar.Name = "projectsToolBar";
      this.projectsToolBar.Renderer = new TD.SandBar.Office2002Renderer();
      this.projectsToolBar.Size = new System.Drawing.Size(194, 24);
      this.projectsToolBar.TabIndex = 1;
      this.projectsToolBar.Tearable = false;
      this.projectsToolBar.Text = "";
      this.projectsToolBar.ButtonClick += new TD.SandBar.ToolBar.ButtonClickEventHandler(this.projectsToolBar_ButtonClick);
      this.projectsToolBar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.projectsToolBar_MouseMove);
      // 
      // addProjectButtonItem
      // 
      this.addProjectButtonItem.ImageIndex = 18;
      // 
      // editProjectButtonItem
      // 
      this.editProjectButtonItem.ImageIndex = 19;
      // 
      // deleteProjectButtonItem
      // 
      this.deleteProjectButtonItem.ImageIndex = 20;
      // 
      // projectsTreeView
      // 
      this.projectsTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right));
      this.projectsTreeView.FullRowSelect = true;
      this.projectsTreeView.HideSelection = false;
      this.projectsTreeView.ImageIndex = 22;
      this.projectsTreeView.ImageList = this.imageList;
      this.projectsTreeView.LabelEdit = true;
      this.projectsTreeView.Location = new System.Drawing.Point(3, 44);
      this.projectsTreeView.Name = "projectsTreeView";
      this.projectsTreeView.SelectedImageIndex = 21;
      this.projectsTreeView.Size = new System.Drawing.Size(194, 181);
      this.projectsTreeView.TabIndex = 0;
      this.projectsTreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.projectsTreeView_BeforeLabelEdit);
      this.projectsTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.projectsTreeView_AfterExpand);
      this.projectsTreeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.projectsTreeView_AfterCollapse);
      this.projectsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.projectsTreeView_AfterSelect);
      this.projectsTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.projectsTreeView_AfterLabelEdit);
      // 
      // addinSplitter
      // 
      this.addinSplitter.Location = new System.Drawing.Point(200, 26);
      this.addinSplitter.Name = "addinSplitter";
      this.addinSplitter.Size = new System.Drawing.Size(3, 230);
      this.addinSplitter.TabIndex = 10;
      this.addinSplitter.TabStop = false;
      this.addinSplitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.addinSplitter_SplitterMoved);
      // 
      // itemsGroupBox
      // 
      this.itemsGroupBox.Controls.Add(this.itemsListView);
      this.itemsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.itemsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.itemsGroupBox.Location = new System.Drawing.Point(203, 64);
      this.itemsGroupBox.Name = "itemsGroupBox";
      this.itemsGroupBox.Size = new System.Drawing.Size(1021, 192);
      this.itemsGroupBox.TabIndex = 11;
      this.itemsGroupBox.TabStop = false;
      // 
      // itemsListView
      // 
      this.itemsListView.AllowColumnReorder = true;
      this.itemsListView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.itemsListView.FullRowSelect = true;
      this.itemsListView.GridLines = true;
      this.itemsListView.HideSelection = false;
      this.itemsListView.Location = new System.Drawing.Point(3, 16);
      this.itemsListView.MultiSelect = false;
      this.itemsListView.Name = "itemsListView";
      this.itemsListView.Size = new System.Drawing.Size(1015, 173);
      this.itemsListView.SmallImageList = this.imageList;
      this.itemsListView.StateImageList = this.stateImageList;
      this.itemsListView.TabIndex = 0;
      this.itemsListView.View = System.Windows.Forms.View.Details;
      this.itemsListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.itemsListView_MouseDown);
      this.itemsListView.DoubleClick += new System.EventHandler(this.itemsListView_DoubleClick);
      this.itemsListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.itemsListView_ColumnClick);
      this.itemsListView.SelectedIndexChanged += new System.EventHandler(this.itemsListView_SelectedIndexChanged);
      // 
      // stateImageList
      // 
      this.stateImageList.ImageSize = new System.Drawing.Size(16, 16);
      this.stateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImageList.ImageStream")));
      this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // quickAddGroupBox
      // 
      this.quickAddGroupBox.Controls.Add(this.dueDateDateTimePicker);
      this.quickAddGroupBox.Controls.Add(this.taskNameTextBox);
      this.quickAddGroupBox.Controls.Add(this.categoryComboBox);
      this.quickAddGroupBox.Controls.Add(this.label1);
      this.quickAddGroupBox.Controls.Add(this.label2);
      this.quickAddGroupBox.Controls.Add(this.label3);
      this.quickAddGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
      this.quickAddGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.quickAddGroupBox.Location = new System.Drawing.Point(203, 26);
      this.quickAddGroupBox.Name = "quickAddGroupBox";
      this.quickAddGroupBox.Size = new System.Drawing.Size(1021, 38);
      this.quickAddGroupBox.TabIndex = 12;
      this.quickAddGroupBox.TabStop = false;
      // 
      // dueDateDateTimePicker
      // 
      this.dueDateDateTimePicker.Checked = false;
      this.dueDateDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
      this.dueDateDateTimePicker.Location = new System.Drawing.Point(508, 12);
      this.dueDateDateTimePicker.Name = "dueDateDateTimePicker";
      this.dueDateDateTimePicker.ShowCheckBox = true;
      this.dueDateDateTimePicker.Size = new System.Drawing.Size(104, 20);
      this.dueDateDateTimePicker.TabIndex = 6;
      this.dueDateDateTimePicker.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dueDateDateTimePicker_KeyDown);
      // 
      // taskNameTextBox
      // 
      this.taskNameTextBox.HideSelection = false;
      this.taskNameTextBox.Location = new System.Drawing.Point(52, 12);
      this.taskNameTextBox.MaxLength = 300;
      this.taskNameTextBox.Name = "taskNameTextBox";
      this.taskNameTextBox.Size = new System.Drawing.Size(188, 20);
      this.taskNameTextBox.TabIndex = 4;
      this.taskNameTextBox.Text = "";
      this.taskNameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.taskNameTextBox_KeyDown);
      this.taskNameTextBox.Leave += new System.EventHandler(this.taskNameTextBox_Leave);
      this.taskNameTextBox.Enter += new System.EventHandler(this.taskNameTextBox_Enter);
      // 
      // categoryComboBox
      // 
      this.categoryComboBox.Location = new System.Drawing.Point(312, 12);
      this.categoryComboBox.Name = "categoryComboBox";
      this.categoryComboBox.Size = new System.Drawing.Size(124, 21);
      this.categoryComboBox.TabIndex = 5;
      this.categoryComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.categoryComboBox_KeyDown);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(4, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(48, 16);
      this.label1.TabIndex = 0;
      this.label1.Text = "res_quickAdd_NameLabel";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(252, 12);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(60, 16);
      this.label2.TabIndex = 0;
      this.label2.Text = "res_quickAdd_CategoryLabel";
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(448, 12);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(60, 16);
      this.label3.TabIndex = 0;
      this.label3.Text = "res_quickAdd_DueDateLabel";
      this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // sandBarManager
      // 
      this.sandBarManager.OwnerForm = null;
      this.sandBarManager.Renderer = new TD.SandBar.Office2002Renderer();
      // 
      // leftSandBarDock
      // 
      this.leftSandBarDock.Dock = System.Windows.Forms.DockStyle.Left;
      this.leftSandBarDock.Guid = new System.Guid("7aced988-f15c-41bb-8316-14b5158bcfe7");
      this.leftSandBarDock.Location = new System.Drawing.Point(0, 26);
      this.leftSandBarDock.Manager = this.sandBarManager;
      this.leftSandBarDock.Name = "leftSandBarDock";
      this.leftSandBarDock.Size = new System.Drawing.Size(0, 230);
      this.leftSandBarDock.TabIndex = 13;
      // 
      // rightSandBarDock
      // 
      this.rightSandBarDock.Dock = System.Windows.Forms.DockStyle.Right;
      this.rightSandBarDock.Guid = new System.Guid("1fef010d-72b6-4c68-9fe3-f00beee290d3");
      this.rightSandBarDock.Location = new System.Drawing.Point(1224, 26);
      this.rightSandBarDock.Manager = this.sandBarManager;
      this.rightSandBarDock.Name = "rightSandBarDock";
      this.rightSandBarDock.Size = new System.Drawing.Size(0, 230);
      this.rightSandBarDock.TabIndex = 14;
      // 
      // bottomSandBarDock
      // 
      this.bottomSandBarDock.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.bottomSandBarDock.Guid = new System.Guid("16de122a-dbc2-46aa-9f6a-5ab244a8acf4");
      this.bottomSandBarDock.Location = new System.Drawing.Point(0, 256);
      this.bottomSandBarDock.Manager = this.sandBarManager;
      this.bottomSandBarDock.Name = "bottomSandBarDock";
      this.bottomSandBarDock.Size = new System.Drawing.Size(1224, 0);
      this.bottomSandBarDock.TabIndex = 15;
      // 
      // topSandBarDock
      // 
      this.topSandBarDock.Controls.Add(this.toolBar);
      this.topSandBarDock.Dock = System.Windows.Forms.DockStyle.Top;
      this.topSandBarDock.Guid = new System.Guid("56597556-14e4-40c6-b3b9-a81cb499d8cc");
      this.topSandBarDock.Location = new System.Drawing.Point(0, 0);
      this.topSandBarDock.Manager = this.sandBarManager;
      this.topSandBarDock.Name = "topSandBarDock";
      this.topSandBarDock.Size = new System.Drawing.Size(1224, 26);
      this.topSandBarDock.TabIndex = 16;
      // 
      // userGuideMenuButtonItem
      // 
      this.userGuideMenuButtonItem.Text = "res_userGuideMenuItem";
      this.userGuideMenuButtonItem.Activate += new System.EventHandler(this.userGuideMenuButtonItem_Activate);
      // 
      // OnTimeVSNetControl
      // 
      this.Controls.Add(this.itemsGroupBox);
      this.Controls.Add(this.quickAddGroupBox);
      this.Controls.Add(this.addinSplitter);
      this.Controls.Add(this.projectsGroupBox);
      this.Controls.Add(this.leftSandBarDock);
      this.Controls.Add(this.rightSandBarDock);
      this.Controls.Add(this.bottomSandBarDock);
      this.Controls.Add(this.topSandBarDock);
      this.Name = "OnTimeVSNetControl";
      this.Size = new System.Drawing.Size(1224, 256);
      this.Load += new System.EventHandler(this.OnTimeVSNetControl_Load);
      this.projectsGroupBox.ResumeLayout(false);
      this.itemsGroupBox.ResumeLayout(false);
      this.quickAddGroupBox.ResumeLayout(false);
      this.topSandBarDock.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		#endregion

    #endregion

    #region form handlers

    /// <summary>
    /// Settings are looked for in the config path first, then in "OnTime.config" in the application
    /// folder, then in "PowerTrack.config" there. If none is found, defaults are used. Whatever was
    /// loaded from a fallback, or created, is then saved to the config path, so the next start
    /// finds it first.
    /// </summary>
    private void OnTimeVSNetControl_Load(object sender, System.EventArgs e)
    {
      adminGuideMenuButtonItem.Visible = File.Exists(Utils.GetWinAppPath() + OnTimeConstants.HelpFileAdministratorGuide);
      userGuideMenuButtonItem.Visible = File.Exists(Utils.GetWinAppPath() + OnTimeConstants.HelpFileVsNetUserGuide);
      LocalizeControl();
      
      toolBar.Renderer = new Office2002Renderer();
      projectsToolBar.Renderer = new Office2002Renderer();

      projectsComboBoxItem.ComboBox.SelectedIndexChanged += new EventHandler(projectsComboBox_SelectedIndexChanged);
      searchComboBoxItem.ComboBox.SelectedIndexChanged += new EventHandler(searchComboBox_SelectedIndexChanged);
      searchComboBoxItem.ComboBox.KeyDown += new KeyEventHandler(searchComboBox_KeyDown);
      searchFieldComboBoxItem.ComboBox.SelectedIndexChanged += new EventHandler(searchFieldComboBox_SelectedIndexChanged);

      // The toolbar combo widths are scaled from their designer values. For example, the minimum
      // of 121 gives 90 for the field combo, 96 for the search combo and 151 for the projects
      // combo.
      searchFieldComboBoxItem.ComboBox.Width = (int) (0.75 * searchFieldComboBoxItem.ComboBox.Width);
      searchComboBoxItem.ComboBox.Width = (int) (0.8 * searchComboBoxItem.ComboBox.Width);
      projectsComboBoxItem.ComboBox.Width = (int) (1.25 * projectsComboBoxItem.ComboBox.Width);

      //Load settings file
      _settingsPath = Utils.GetConfigPath();
      if(File.Exists(_settingsPath))
      {
        _settings = AppSettings.Deserialize(_settingsPath);
      }
      else
      {
        //  if no settings/config file in default location, try the application dir
        _settingsPath = Utils.GetWinAppPath() + @"OnTime.config";
        if(File.Exists(_settingsPath))
        {
          _settings = AppSettings.Deserialize(_settingsPath);
        }
        else
        {

          //  if no settings/config file in default location, try the pre OnTime dir
          _settingsPath = Utils.GetWinAppPath() + @"PowerTrack.config";
          if(File.Exists(_settingsPath))
          {
            _settings = AppSettings.Deserialize(_settingsPath);
          }
          else
          {
            _settings = new AppSettings();
          }
        }

        _settingsPath = Utils.GetConfigPath();
        _settings.Serialize(_settingsPath);
      }

      Cache.EnableCache = _settings.EnableDataCache;

      // The first RefreshControls shows the control with no user, so buttons start disabled.
      // LoadControl then sets the user, and its own refresh replaces that fill.
      RefreshControls();
      Thread.Sleep(50);
      LoadControl();
    }

    /// <summary>
    /// If the application checks fail, there is no current user, and every data-dependent control
    /// stays disabled. Otherwise the thread principal's name is parsed as the numeric user id.
    /// </summary>
    private void LoadControl()
    {
      if(!ApplicationCheck.DoAppChecks(false, _settings, _settingsPath, null, false, ValidProducts.ProductVSNet))
      {
        _currentUser = null;
      }
      else
      {
        Users users = new Users();
        _currentUser = users.GetByUserId(Int32.Parse(Thread.CurrentPrincipal.Identity.Name));
        SetSettings();
        RefreshData();
      }
     
      RefreshControls();
    }

    private void LocalizeControl()
    {
      Utils.LocalizeControls(this, _rm, "res_");

      defectsFiltersMenuButtonItem.Text = _rm.GetString("defectsFiltersMenu");
      featuresFiltersMenuButtonItem.Text = _rm.GetString("featuresFiltersMenu");
      tasksFiltersMenuButtonItem.Text = _rm.GetString("tasksFiltersMenu");
      projectLabelItem.Text = _rm.GetString("projectLabel");
      searchLabelItem.Text = _rm.GetString("searchLabel");
      searchInLabelItem.Text = _rm.GetString("searchInLabel");
      userGuideMenuButtonItem.Text = _rm.GetString("userGuideMenuItem");
      adminGuideMenuButtonItem.Text = _rm.GetString("adminGuideMenuItem");
      aboutMenuButtonItem.Text = _rm.GetString("aboutMenuItem");

      addTaskButtonItem.ToolTipText = _rm.GetString("toolTipAddTask");
      addDefectButtonItem.ToolTipText = _rm.GetString("toolTipAddDefect");
      addFeatureButtonItem.ToolTipText = _rm.GetString("toolTipAddFeature");
      editButtonItem.ToolTipText = _rm.GetString("toolTipEditItem");
      deleteButtonItem.ToolTipText = _rm.GetString("toolTipDeleteItem");
      workflowDropDownMenuItem.ToolTipText = _rm.GetString("toolTipWorkflow");
      filtersDropDownMenuItem.ToolTipText = _rm.GetString("toolTipFilter");
      refreshButtonItem.ToolTipText = _rm.GetString("toolTipRefresh");
      manageDbButtonItem.ToolTipText = _rm.GetString("toolTipManageDatabase");
      usersButtonItem.ToolTipText = _rm.GetString("toolTipManageUsers");
      columnsButtonItem.ToolTipText = _rm.GetString("toolTipEditColumns");
      toggleQuickAddButtonItem.ToolTipText = _rm.GetString("toolTipToggleQuickAdd");
      toggleCompletedTuttonItem.ToolTipText = _rm.GetString("toolTipToggleCompleted");
      manageProjectsButtonItem.ToolTipText = _rm.GetString("toolTipManageProjects");
      searchButtonItem.ToolTipText = _rm.GetString("toolTipSearch");
      clearSearchButtonItem.ToolTipText = _rm.GetString("toolTipClearSearch");
      helpDropDownMenuItem.ToolTipText = _rm.GetString("toolTipHelp");

      addProjectButtonItem.ToolTipText = _rm.GetString("toolTipAddProject");
      editProjectButtonItem.ToolTipText = _rm.GetString("toolTipEditProject");
      deleteProjectButtonItem.ToolTipText = _rm.GetString("toolTipDeleteProject");

      taskNameTextBox.Text = _rm.GetString("enterTask");
      taskNameTextBox.SelectAll();
    }

    #endregion

    #region private methods
    
    private bool ManageDatabase()
    {
      Telrino.OnTimeConfiguration.DatabaseConnectionForm dbForm = new Telrino.OnTimeConfiguration.DatabaseConnectionForm();
      dbForm.Settings = _settings;
      dbForm.SettingsPath = _settingsPath;
      dbForm.AskToCreateUser = true;
			dbForm.WindowTitle = _rm.GetString("ontimeVsDatabaseSetup");
      if(dbForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        return true;
      }

      return false;
    }

    private void ManageUsers()
    {
      ManageUsersForm muForm = new ManageUsersForm();
      muForm.CurrentUser = _currentUser;
      muForm.Settings = _settings;
      muForm.SettingsPath = _settingsPath;
			muForm.AllowGrouping = false;
			muForm.ProductToActivate = ValidProducts.ProductVSNet;

      muForm.ShowDialog();
    }

    private void SetSettings()
    {
      User user = _currentUser;
    }

    /// <summary>
    /// The user's settings go to the database, and the application settings go to the config file.
    /// </summary>
    private void SaveSettings()
    {
      if(_currentUser != null)
      {
        GetGridSettings();

        Users users = new Users();
        users.UpdateUserSettings(_currentUser);
      }

      if(_settings != null)
      {
        _settings.Serialize(_settingsPath);
      }
    }

    /// <summary>
    /// Copies the live column widths and order into the user's grid settings, so they survive a
    /// rebuild or are saved on close.
    /// </summary>
    private void GetGridSettings()
    {
      int[] orders = null;
      if(_currentUser != null)
      {
        _gridSettings.SetSettings(_currentUser.Settings.AddInSettings.ItemGridSettings);
        _gridSettings.SetColumnWidths(itemsListView.GetColumnWidths());
        orders = itemsListView.GetColumnOrders();
        if(orders != null)
        {
          _gridSettings.SetColumnOrder(orders);
        }

        _currentUser.Settings.AddInSettings.ItemGridSettings = _gridSettings.GetSettings();
      }
    }

    /// <summary>
    /// Aborts the worker threads before disposing the datasets they read.
    /// </summary>
    private void MembersDispose()
    {
      if(_loadThread != null)
      {
        _loadThread.Abort();
        _loadThread = null;
      }

      if(_fillThread != null)
      {
        _fillThread.Abort();
        _fillThread = null;
      }

      if(_itemThread != null)
      {
        _itemThread.Abort();
        _itemThread = null;
      }

      if(_projects != null)
      {
        _projects.Dispose();
        _projects = null;
      }

      if(_filters != null)
      {
        _filters.Dispose();
        _filters = null;
      }

      if(_workflow != null)
      {
        _workflow.Dispose();
        _workflow = null;
      }

      if(_defects != null)
      {
        _defects.Dispose();
        _defects = null;
      }

      if(_features != null)
      {
        _features.Dispose();
        _features = null;
      }

      if(_tasks != null)
      {
        _tasks.Dispose();
        _tasks = null;
      }

      if(_items != null)
      {
        _items.Dispose();
        _items = null;
      }
    }

    /// <summary>
    /// Clears the selection and restarts the background load. Any running fill or load is aborted
    /// first, and the code waits until it leaves the Running and Background states. This stops an
    /// old thread from writing into datasets that the new load is replacing.
    /// </summary>
    private void RefreshData()
    {
      _selectedItem = null;

      if(_fillThread != null)
      {
        if(_fillThread.IsAlive)
        {
          _fillThread.Abort();
          while(_fillThread.ThreadState == ThreadState.Running || _fillThread.ThreadState == ThreadState.Background)
          {
            Thread.Sleep(50);
          }
        }
        _fillThread = null;
      }

      if(_loadThread != null)
      {
        if(_loadThread.IsAlive)
        {
          _loadThread.Abort();
          while(_loadThread.ThreadState == ThreadState.Running || _loadThread.ThreadState == ThreadState.Background)
          {
            Thread.Sleep(50);
          }
        }
        _loadThread = null;
      }

      _loadThread = new Thread(new ThreadStart(RefreshDataThreaded));
      _loadThread.Name = Guid.NewGuid().ToString();
      _loadThread.IsBackground = true;
      _loadThread.Start();
    }

    /// <summary>
    /// Runs on _loadThread. Projects are loaded first because the item loads and filters read
    /// _projects and the current user's project settings.
    /// </summary>
    private void RefreshDataThreaded()
    {
      LoadProjects(true);
      LoadFilters(true);
      LoadWorkflow(true);
      LoadCategories();
      RefreshItems(true);
    }

    private void RefreshItems(bool force)
    {
      LoadDefects(force);
      LoadFeatures(force);
      LoadTasks(force);
    }

    /// <summary>
    /// force discards the cached set and reloads it. Without force, the set is loaded only if it is
    /// missing. With no user, the set stays null.
    /// </summary>
    private void LoadProjects(bool force)
    {
      if(_projects == null || force)
      {
        if(_projects != null)
        {
          _projects.Dispose();
          _projects = null;
        }

        if(_currentUser != null)
        {
          // The permission cache is reset so that the visible-project list reflects any changes
          // made since the last load.
          _currentUser.Permissions.ResetCache();

          Projects projects = new Projects();
          _projects = projects.GetVisibleProjects(_currentUser.Permissions);
        }
      }
    }

    private void LoadFilters(bool force)
    {
      if(_filters == null || force)
      {
        if(_filters != null)
        {
          _filters.Dispose();
          _filters = null;
        }

        if(_currentUser != null)
        {
          Filters filters = new Filters();
          _filters = filters.GetByUserId(_currentUser.UserId);
        }
      }
    }

    private void LoadWorkflow(bool force)
    {
      if(_workflow == null || force)
      {
        if(_workflow != null)
        {
          _workflow.Dispose();
          _workflow = null;
        }

        if(_currentUser != null)
        {
          WorkflowSteps steps = new WorkflowSteps();
          _workflow = steps.GetAllDataSet();
        }
      }
    }

    private void LoadCategories()
    {
      if(_currentUser != null)
      {
        CategoryTypes categories;

        categories = new CategoryTypes();
        categoryComboBox.DataTableSource = DataTools.CopySubTable(categories.GetByOwnerId(_currentUser.UserId).Tables[0], "", "Name");
        categoryComboBox.DataTextField = "Name";
        categoryComboBox.DataIdField = "CategoryTypeId";
        categoryComboBox.RefreshDataComboBox();

        if(categoryComboBox.Items.Count > 0)
        {
          categoryComboBox.SelectedIndex = 0;
        }
      }
    }

    /// <summary>
    /// With force, the defect set is replaced and the loaded-project list starts over. Without
    /// force, the selected project's defects are appended to the existing set. Either way, the
    /// selected project is then recorded as loaded, which IsProjectLoaded relies on.
    /// </summary>
    private void LoadDefects(bool force)
    {
      Defects defects = new Defects();

      if(_defects == null || force)
      {
        if(_defects != null)
        {
          _defects.Dispose();
          _defects = null;
        }

        _defectProjectIdsLoaded.Clear();
        _defects = defects.GetByProjectIdWithNames(_currentUser.Settings.AddInSettings.SelectedProjectId);
      }
      else
      {
        defects.AppendByProjectIdWithNames(_currentUser.Settings.AddInSettings.SelectedProjectId, _defects);
      }

      if(!_defectProjectIdsLoaded.Contains(_currentUser.Settings.AddInSettings.SelectedProjectId))
      {
        _defectProjectIdsLoaded.Add(_currentUser.Settings.AddInSettings.SelectedProjectId);
      }
    }

    private void LoadFeatures(bool force)
    {
      Features features = new Features();

      if(_features == null || force)
      {
        if(_features != null)
        {
          _features.Dispose();
          _features = null;
        }

        _featureProjectIdsLoaded.Clear();
        _features = features.GetByProjectIdWithNames(_currentUser.Settings.AddInSettings.SelectedProjectId);
      }
      else
      {
        features.AppendByProjectIdWithNames(_currentUser.Settings.AddInSettings.SelectedProjectId, _features);
      }

      if(!_featureProjectIdsLoaded.Contains(_currentUser.Settings.AddInSettings.SelectedProjectId))
      {
        _featureProjectIdsLoaded.Add(_currentUser.Settings.AddInSettings.SelectedProjectId);
      }
    }

    private void LoadTasks(bool force)
    {
      Tasks tasks = new Tasks();

      if(_tasks == null || force)
      {
        if(_tasks != null)
        {
          _tasks.Dispose();
          _tasks = null;
        }

        _taskProjectIdsLoaded.Clear();
        // Tasks are loaded with the current ShowCompletedTasks setting. Toggling that setting
        // therefore needs a full RefreshData, which the toggle button does.
        _tasks = tasks.GetByProjectIdWithNames(_currentUser.Settings.AddInSettings.SelectedProjectId, _currentUser.Settings.AddInSettings.ShowCompletedTasks);
      }
      else
      {
        tasks.AppendByProjectIdWithNames(_currentUser.Settings.AddInSettings.SelectedProjectId, _currentUser.Settings.AddInSettings.ShowCompletedTasks, _tasks);
      }

      if(!_taskProjectIdsLoaded.Contains(_currentUser.Settings.AddInSettings.SelectedProjectId))
      {
        _taskProjectIdsLoaded.Add(_currentUser.Settings.AddInSettings.SelectedProjectId);
      }
    }

    /// <summary>
    /// Decides whether the selected project's items are already held in a cached set, so
    /// FillItemsThreaded can skip a reload. An id of 0 in the list means "all projects" was loaded,
    /// which covers every project. Otherwise the selected project counts as loaded when any loaded
    /// id appears in its pipe-delimited Path. For example, Path "|1|4|9|" with 4 in the list
    /// returns true, because loading project 4 brought in its descendants.
    /// </summary>
    public bool IsProjectLoaded(ArrayList projectIdsLoaded)
    {
      bool ret = false;

      if(projectIdsLoaded.Contains(_currentUser.Settings.AddInSettings.SelectedProjectId) ||
         projectIdsLoaded.Contains(0))
      {
        ret = true;
      }
      else
      {
        if(_projects != null)
        {
          DataRow[] projs = _projects.Tables[0].Select("ProjectId = " + _currentUser.Settings.AddInSettings.SelectedProjectId.ToString());

          if(projs.Length > 0)
          {
            string path;

            foreach(Int32 id in projectIdsLoaded)
            {
              path = projs[0]["Path"].ToString();
              // The pipes on both sides stop partial matches: id 4 must not match "|14|" or
              // "|41|".
              if(path.IndexOf("|" + id.ToString() + "|") >= 0)
              {
                ret = true;
              }
            }
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Restarts the UI fill on a new background thread. Any previous fill is aborted first, and the
    /// code waits for it to stop.
    /// </summary>
    private void RefreshControls()
    {
      if(_fillThread != null)
      {
        if(_fillThread.IsAlive)
        {
          _fillThread.Abort();
          while(_fillThread.ThreadState == ThreadState.Running || _fillThread.ThreadState == ThreadState.Background)
          {
            Thread.Sleep(50);
          }
        }
        _fillThread = null;
      }

      _fillThread = new Thread(new ThreadStart(RefreshControlsThreaded));
      _fillThread.Name = Guid.NewGuid().ToString();
      _fillThread.IsBackground = true;
      _fillThread.Start();
    }

    /// <summary>
    /// Runs on _fillThread. It waits until the data load thread has finished or never started, so
    /// the fill never reads half-loaded sets. Each UI update is then pushed to the UI thread with
    /// Invoke.
    /// </summary>
    private void RefreshControlsThreaded()
    {
      Thread.Sleep(10);
      // The loop exits when the load thread is either Unstarted or Stopped. Any other state means
      // the load is still in progress.
      while(_loadThread != null && 
        (_loadThread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped)) == 0)
      {
        Thread.Sleep(10);
      }

      Invoke(new FillProjectsInvoker(FillProjects));
      Invoke(new FillFiltersInvoker(FillFilters));
      Invoke(new FillSearchInvoker(FillSearch));
      Invoke(new FillSearchFieldComboInvoker(FillSearchFieldCombo));
      Invoke(new PrepareGridColumnsInvoker(PrepareGridColumns));

      // FillItems starts its own thread, and the refresh helpers after it run on this background
      // thread.
      FillItems();
      RefreshSplitter();
      RefreshQuickAdd();
      RefreshShowCompleted();

      Invoke(new RefreshToolbarInvoker(RefreshToolbar));
    }

    /// <summary>
    /// Replaces any running item fill with a new one. If Abort throws ThreadStateException, the
    /// method returns and no new fill starts.
    /// </summary>
    private void FillItems()
    {
      if(_itemThread != null)
      {
        try
        {
          _itemThread.Abort();
          while(_itemThread.ThreadState == ThreadState.Running || _itemThread.ThreadState == ThreadState.Background)
          {
            Thread.Sleep(50);
          }
        }
        catch(ThreadStateException)
        {
          return;
        }

        _itemThread = null;
      }

      _itemThread = new Thread(new ThreadStart(FillItemsThreadedUntilAborted));
      _itemThread.Name = Guid.NewGuid().ToString();
      _itemThread.IsBackground = true;
      _itemThread.Start();
    }

    /// <summary>
    /// Rebuilds the combined _items table from the cached defect, feature and task sets under the
    /// current filters, then repaints the list. It runs on _itemThread and never on the UI thread.
    /// A newer FillItems call aborts it.
    /// </summary>
    private void FillItemsThreaded()
    {
      // force stays false here, so cached sets are only extended for a project that is not yet
      // loaded. Full reloads happen through RefreshData.
      bool force = false;

      if(_currentUser == null)
      {
        return;
      }
      
      //Need to lock out all reads for this section since we are manipulating structures
      //  that can be used to enumarate lists.  Should not need to do this in all of methods
      //  that are used within this one since they will be read-only operations.
      lock(this)
      {      
        if(_items != null)
        {  
          try
          {
            // Rows are cleared under the _items lock because the UI thread reads this table when
            // the selection changes or a row is clicked.
            lock(_items)
            {
              _items.Tables[0].Rows.Clear();
            }
          }
          catch(NullReferenceException){_items = null;}
        }

        if(_items == null)
        {
          CreateItemsDataSet();
        }

        // A filter id of -1 means "none" for that type. The whole type is skipped rather than
        // filtered to zero rows.
        bool showDefects = _currentUser.Settings.AddInSettings.SelectedDefectsFilterId >= 0;
        bool showFeatures = _currentUser.Settings.AddInSettings.SelectedFeaturesFilterId >= 0;
        bool showTasks = _currentUser.Settings.AddInSettings.SelectedTasksFilterId >= 0;

        // The filter strings are built before the Load calls below. BuildProjectFilter reads
        // _projects, and GetSearchString reads combo state.
        string defectsFilterString = BuildDefectsFilterString();
        string featuresFilterString = BuildFeaturesFilterString();
        string tasksFilterString = BuildTasksFilterString();

        lock(_items)
        {  
          if(showDefects)
          {
            if(force || !IsProjectLoaded(_defectProjectIdsLoaded))
            {
              LoadDefects(force);
            }

            if(_defects != null)
            {
              DataRow[] drs = _defects.Tables[0].Select(defectsFilterString, "");
              foreach(DataRow dr in drs)
              {
                // Every item type is mapped onto one shared column layout. Fields a type lacks get
                // neutral values, so sorting and display treat all rows the same: "" for text, 0
                // for numbers, MinValidDate for dates.
                DataRow ndr = _items.Tables[0].NewRow();
                ndr["ItemId"] = dr["DefectId"];
                ndr["ItemType"] = Items.ItemTypes.Defect;
                ndr["Name"] = dr["Name"];
                ndr["ProjectId"] = dr["ProjectId"];
                ndr["ProjectName"] = dr["ProjectName"];
                ndr["AssignedToName"] = dr["AssignedToName"];
                ndr["ReportedByName"] = dr["ReportedByName"];
                ndr["Status"] = dr["Status"];
                ndr["StatusDisplayOrder"] = dr["StatusDisplayOrder"];
                ndr["WorkflowStepId"] = dr["WorkflowStepId"];
                ndr["WorkflowStepName"] = dr["WorkflowStepName"];
                ndr["WorkflowStep"] = dr["WorkflowStep"];
                ndr["Priority"] = dr["Priority"];
                ndr["PriorityDisplayOrder"] = dr["PriorityDisplayOrder"];
                ndr["Severity"] = dr["Severity"];
                ndr["SeverityDisplayOrder"] = dr["SeverityDisplayOrder"];
                ndr["PercentComplete"] = dr["PercentComplete"];
                ndr["EstimatedDuration"] = dr["EstimatedDuration"];
                ndr["DurationMinutes"] = dr["DurationMinutes"];
                ndr["ActualDuration"] = dr["ActualDuration"];
                ndr["ActualMinutes"] = dr["ActualMinutes"];
                ndr["BuildNumber"] = dr["BuildNumber"];
                ndr["BuildNumberOfFix"] = dr["BuildNumberOfFix"];
                ndr["DateFound"] = dr["DateFound"];
                ndr["DateFixed"] = dr["DateFixed"];
                // MinValidDate marks "no date". AddItemToListView shows any date at or below it as
                // blank.
                ndr["StartDate"] = OnTimeConstants.MinValidDate;
                ndr["DueDate"] = OnTimeConstants.MinValidDate;
                ndr["CompletionDate"] = OnTimeConstants.MinValidDate;
                ndr["LastModifiedDate"] = dr["LastUpdatedDateTime"];
                ndr["Category"] = "";
                ndr["CategoryDisplayOrder"] = 0;
                ndr["IsPublic"] = true;
                ndr["IsCompleted"] = false;
                ndr["RelatedItemId"] = 0;
                ndr["RelatedItemType"] = 0;
                ndr["RelatedItem"] = "";

                _items.Tables[0].Rows.Add(ndr);
              }
            }
          }

          if(showFeatures)
          {
            if(force || !IsProjectLoaded(_featureProjectIdsLoaded))
            {
              LoadFeatures(force);
            }

            if(_features != null)
            {
              DataRow[] drs = _features.Tables[0].Select(featuresFilterString, "");
              foreach(DataRow dr in drs)
              {
                DataRow ndr = _items.Tables[0].NewRow();
                ndr["ItemId"] = dr["FeatureId"];
                ndr["ItemType"] = Items.ItemTypes.Feature;
                ndr["Name"] = dr["Name"];
                ndr["ProjectId"] = dr["ProjectId"];
                ndr["ProjectName"] = dr["ProjectName"];
                ndr["AssignedToName"] = dr["AssignedToName"];
                // Features keep their requester in the ReportedByName column, so one grid column
                // serves both types.
                ndr["ReportedByName"] = dr["RequestedByName"];
                ndr["Status"] = dr["Status"];
                ndr["StatusDisplayOrder"] = dr["StatusDisplayOrder"];
                ndr["WorkflowStepId"] = dr["WorkflowStepId"];
                ndr["WorkflowStepName"] = dr["WorkflowStepName"];
                ndr["WorkflowStep"] = dr["WorkflowStep"];
                ndr["Priority"] = dr["Priority"];
                ndr["PriorityDisplayOrder"] = dr["PriorityDisplayOrder"];
                ndr["Severity"] = "";
                ndr["SeverityDisplayOrder"] = 0;
                ndr["PercentComplete"] = dr["PercentComplete"];
                ndr["EstimatedDuration"] = dr["EstimatedDuration"];
                ndr["DurationMinutes"] = dr["DurationMinutes"];
                ndr["ActualDuration"] = dr["ActualDuration"];
                ndr["ActualMinutes"] = dr["ActualMinutes"];
                ndr["BuildNumber"] = dr["PlannedBuildNumber"];
                ndr["BuildNumberOfFix"] = "";
                ndr["DateFound"] = OnTimeConstants.MinValidDate;
                ndr["DateFixed"] = OnTimeConstants.MinValidDate;
                ndr["StartDate"] = dr["StartDate"];
                ndr["DueDate"] = dr["DueDate"];
                ndr["CompletionDate"] = dr["CompletionDate"];
                ndr["LastModifiedDate"] = dr["LastUpdatedDateTime"];
                ndr["Category"] = "";
                ndr["CategoryDisplayOrder"] = 0;
                ndr["IsPublic"] = true;
                ndr["IsCompleted"] = false;
                ndr["RelatedItemId"] = 0;
                ndr["RelatedItemType"] = 0;
                ndr["RelatedItem"] = "";

                _items.Tables[0].Rows.Add(ndr);
              }
            }
          }

          if(showTasks)
          {
            if(force || !IsProjectLoaded(_taskProjectIdsLoaded))
            {
              LoadTasks(force);
            }

            if(_tasks != null)
            {
              DataRow[] drs = _tasks.Tables[0].Select(tasksFilterString, "");
              foreach(DataRow dr in drs)
              {
                DataRow ndr = _items.Tables[0].NewRow();
                ndr["ItemId"] = dr["TaskId"];
                ndr["ItemType"] = Items.ItemTypes.Task;
                ndr["Name"] = dr["Name"];
                ndr["ProjectId"] = dr["ProjectId"];
                ndr["ProjectName"] = dr["ProjectName"];
                ndr["AssignedToName"] = dr["AssignedToName"];
                ndr["ReportedByName"] = "";
                ndr["Status"] = "";
                ndr["StatusDisplayOrder"] = 0;
                ndr["WorkflowStepId"] = 0;
                ndr["WorkflowStepName"] = "";
                ndr["WorkflowStep"] = 0;
                ndr["Priority"] = "";
                ndr["PriorityDisplayOrder"] = 0;
                ndr["Severity"] = "";
                ndr["SeverityDisplayOrder"] = 0;
                ndr["PercentComplete"] = 0;
                ndr["EstimatedDuration"] = "";
                ndr["DurationMinutes"] = 0;
                ndr["ActualDuration"] = "";
                ndr["ActualMinutes"] = 0;
                ndr["BuildNumber"] = "";
                ndr["BuildNumberOfFix"] = "";
                ndr["DateFound"] = OnTimeConstants.MinValidDate;
                ndr["DateFixed"] = OnTimeConstants.MinValidDate;
                ndr["StartDate"] = dr["StartDate"];
                ndr["DueDate"] = dr["DueDate"];
                ndr["CompletionDate"] = dr["CompletionDate"];
                ndr["LastModifiedDate"] = dr["LastUpdatedDateTime"];
                ndr["Category"] = dr["Category"];
                ndr["CategoryDisplayOrder"] = dr["CategoryDisplayOrder"];
                ndr["IsPublic"] = dr["IsPublic"];
                ndr["IsCompleted"] = dr["IsCompleted"];
                ndr["RelatedItemId"] = dr["RelatedItemId"];
                ndr["RelatedItemType"] = dr["RelatedItemType"];

                // A RelatedItemId of 0 or less means no linked item, and RelatedItem stays unset.
                // Only defect and feature links get a formatted label.
                if((int)dr["RelatedItemId"] > 0)
                {
                  switch((int)dr["RelatedItemType"])
                  {
                    case (int)Items.ItemTypes.Defect:
                      ndr["RelatedItem"] = String.Format(_rm.GetString("relatedItem_Defect"), (int)dr["RelatedItemId"]);
                      break;
                    case (int)Items.ItemTypes.Feature:
                      ndr["RelatedItem"] = String.Format(_rm.GetString("relatedItem_Feature"), (int)dr["RelatedItemId"]);
                      break;
                  }
                }

                _items.Tables[0].Rows.Add(ndr);
              }
            }
          }
        }
      }

      // This is called outside both locks, so the list repaint does not hold up another fill
      // waiting on the lock.
      RefreshListView();
    }

    /// <summary>
    /// Creates the single-table "Items" set that FillItemsThreaded fills. "Id" auto-increments,
    /// which gives every row a unique key across types. ItemId alone can repeat, for example defect
    /// 5 and task 5. The list view tags rows with this Id.
    /// </summary>
    private void CreateItemsDataSet()
    {
      if(_items == null)
      {
        _items = new DataSet("Items");
        lock(_items)
        {
          _items.Tables.Add("Items");
          _items.Tables[0].Columns.Add("Id", typeof(Int32));
          _items.Tables[0].Columns[0].AutoIncrement = true;
          _items.Tables[0].Columns.Add("ItemId", typeof(Int32));
          _items.Tables[0].Columns.Add("ItemType", typeof(Int32));
          _items.Tables[0].Columns.Add("Name", typeof(String));
          _items.Tables[0].Columns.Add("ProjectId", typeof(Int32));
          _items.Tables[0].Columns.Add("ProjectName", typeof(String));
          _items.Tables[0].Columns.Add("AssignedToName", typeof(String));
          _items.Tables[0].Columns.Add("ReportedByName", typeof(String));
          _items.Tables[0].Columns.Add("Status", typeof(String));
          _items.Tables[0].Columns.Add("StatusDisplayOrder", typeof(Int32));
          _items.Tables[0].Columns.Add("WorkflowStepId", typeof(Int32));
          _items.Tables[0].Columns.Add("WorkflowStepName", typeof(String));
          _items.Tables[0].Columns.Add("WorkflowStep", typeof(Int32));
          _items.Tables[0].Columns.Add("Priority", typeof(String));
          _items.Tables[0].Columns.Add("PriorityDisplayOrder", typeof(Int32));
          _items.Tables[0].Columns.Add("Severity", typeof(String));
          _items.Tables[0].Columns.Add("SeverityDisplayOrder", typeof(Int32));
          _items.Tables[0].Columns.Add("PercentComplete", typeof(Int32));
          _items.Tables[0].Columns.Add("EstimatedDuration", typeof(String));
          _items.Tables[0].Columns.Add("DurationMinutes", typeof(Int32));
          _items.Tables[0].Columns.Add("ActualDuration", typeof(String));
          _items.Tables[0].Columns.Add("ActualMinutes", typeof(Int32));
          _items.Tables[0].Columns.Add("BuildNumber", typeof(String));
          _items.Tables[0].Columns.Add("BuildNumberOfFix", typeof(String));
          _items.Tables[0].Columns.Add("DateFound", typeof(DateTime));
          _items.Tables[0].Columns.Add("DateFixed", typeof(DateTime));
          _items.Tables[0].Columns.Add("StartDate", typeof(DateTime));
          _items.Tables[0].Columns.Add("DueDate", typeof(DateTime));
          _items.Tables[0].Columns.Add("CompletionDate", typeof(DateTime));
          _items.Tables[0].Columns.Add("LastModifiedDate", typeof(DateTime));
          _items.Tables[0].Columns.Add("Category", typeof(String));
          _items.Tables[0].Columns.Add("CategoryDisplayOrder", typeof(String));
          _items.Tables[0].Columns.Add("IsCompleted", typeof(Boolean));
          _items.Tables[0].Columns.Add("IsPublic", typeof(Boolean));
          _items.Tables[0].Columns.Add("RelatedItemId", typeof(Int32));
          _items.Tables[0].Columns.Add("RelatedItemType", typeof(Int32));
          _items.Tables[0].Columns.Add("RelatedItem", typeof(String));
        }
      }
    }

    private void RefreshSplitter()
    {
      if(_currentUser != null)
      {
        if(_currentUser.Settings.AddInSettings.ShowManageProjects)
        {
          manageProjectsButtonItem.Checked = true;
          projectsGroupBox.Show();
          addinSplitter.Show();
          projectLabelItem.Visible = false;
          projectsComboBoxItem.Visible = false;
        }
        else
        {
          manageProjectsButtonItem.Checked = false;
          projectsGroupBox.Hide();
          addinSplitter.Hide();
          projectLabelItem.Visible = true;
          projectsComboBoxItem.Visible = true;
        }
      }
      else
      {
        projectsGroupBox.Hide();
        addinSplitter.Hide();
        projectLabelItem.Visible = true;
        projectsComboBoxItem.Visible = true;
      }
    }

    private void RefreshQuickAdd()
    {
      if(_currentUser != null)
      {
        if(_currentUser.Settings.AddInSettings.ShowQuickAdd)
        {
          toggleQuickAddButtonItem.Checked = true;
          quickAddGroupBox.Show();
        }
        else
        {
          toggleQuickAddButtonItem.Checked = false;
          quickAddGroupBox.Hide();
        }
      }
      else
      {
        toggleQuickAddButtonItem.Checked = false;
        quickAddGroupBox.Hide();
      }
    }

    private void RefreshShowCompleted()
    {
      if(_currentUser != null)
      {
        toggleCompletedTuttonItem.Checked = _currentUser.Settings.AddInSettings.ShowCompletedTasks;
      }
    }

    private void FillSearch()
    {
      if(_currentUser != null)
      {
        // The search text is added to the combo's history only once, then shown. An empty search
        // moves focus to the field combo.
        if(searchComboBoxItem.ComboBox.FindStringExact(_currentUser.Settings.AddInSettings.SearchString) == -1)
        {
          searchComboBoxItem.ComboBox.Items.Add(_currentUser.Settings.AddInSettings.SearchString);
        }
        searchComboBoxItem.ComboBox.Text = _currentUser.Settings.AddInSettings.SearchString;

        if(_currentUser.Settings.AddInSettings.SearchString == "")
        {
          searchFieldComboBoxItem.ComboBox.Focus();
        }
      }
    }

    private void FillSearchFieldCombo()
    {
      if(_currentUser != null)
      {
        // Each entry pairs a display label with the column name used in Select expressions. The
        // order must match the combo items, because GetSearchString indexes by SelectedIndex.
        _searchStrings = new string[7][];
        _searchStrings[0] = new string[2]{_rm.GetString("searchFieldAll"), "[ALL]"};
        _searchStrings[1] = new string[2]{_rm.GetString("searchFieldId"), "[_Id]"};
        _searchStrings[2] = new string[2]{_rm.GetString("searchFieldName"), "[Name]"};
        _searchStrings[3] = new string[2]{_rm.GetString("searchFieldDescription"), "[Description]"};
        _searchStrings[4] = new string[2]{_rm.GetString("searchFieldNotes"), "[Notes]"};
        _searchStrings[5] = new string[2]{_rm.GetString("searchFieldReproduce"), "[ReplicationProcedures]"};
        _searchStrings[6] = new string[2]{_rm.GetString("searchFieldResolution"), "[Resolution]"};

        searchFieldComboBoxItem.ComboBox.Items.Clear();

        if(_currentUser.Settings.AddInSettings.SearchField == "")
        {
          _currentUser.Settings.AddInSettings.SearchField = "[ALL]";
        }

        foreach(string[] ss in _searchStrings)
        {
          searchFieldComboBoxItem.ComboBox.Items.Add(ss[0]);
          if(_currentUser.Settings.AddInSettings.SearchField == ss[1])
          {
            searchFieldComboBoxItem.ComboBox.SelectedIndex = searchFieldComboBoxItem.ComboBox.Items.Count - 1;
          }
        }

        if(searchFieldComboBoxItem.ComboBox.SelectedIndex < 0)
        {
          searchFieldComboBoxItem.ComboBox.SelectedIndex = 0;
        }
      }
    }

    public delegate void FillSearchFieldComboInvoker();
    public delegate void FillSearchInvoker();


    /// <summary>
    /// _projectsRefreshing is set while both project pickers are refilled, so their
    /// selection-changed handlers do not treat the programmatic selection as a user choice and
    /// start an item fill.
    /// </summary>
    private void FillProjects()
    {
      _projectsRefreshing = true;
      FillProjectsCombo();
      FillProjectsTreeview();
      _projectsRefreshing = false;
      RefreshProjectsToolbar();
    }

    public delegate void FillProjectsInvoker();

    private void FillFilters()
    {
      if(_filters != null)
      {
        defectsFiltersMenuButtonItem.Items.Clear();
        featuresFiltersMenuButtonItem.Items.Clear();
        tasksFiltersMenuButtonItem.Items.Clear();

        FillMenu(defectsFiltersMenuButtonItem, FilterTypes.Defect, _currentUser.Settings.AddInSettings.SelectedDefectsFilterId);
        FillMenu(featuresFiltersMenuButtonItem, FilterTypes.Feature, _currentUser.Settings.AddInSettings.SelectedFeaturesFilterId);
        FillMenu(tasksFiltersMenuButtonItem, FilterTypes.Task, _currentUser.Settings.AddInSettings.SelectedTasksFilterId);
      }
    }

    public delegate void FillFiltersInvoker();

    public delegate void AddItemToListViewInvoker(DataRow dr, bool IsSelected, string[] columns, string threadName);
    public delegate void ItemsListViewItemsClearInvoker();

    /// <summary>
    /// Adds one row to the list view. It is marshalled to the UI thread. Calls coming from a fill
    /// thread that has since been replaced are dropped: the thread name is a fresh GUID per thread,
    /// so a stale fill cannot mix its rows into a newer list.
    /// </summary>
    private void AddItemToListView(DataRow dr, bool IsSelected, string[] columns, string threadName)
    {
      if(_itemThread != null && threadName == _itemThread.Name)
      {
        for(int i = 0; i < _gridSettings.ColumnSettings.Count; i++)
        {
          ColumnSetting cs = (ColumnSetting)_gridSettings.ColumnSettings[i];
          if(dr.Table.Columns[cs.DataFieldName].DataType == typeof(DateTime))
          {
            // A null date, or one at or below MinValidDate, is shown as an empty cell.
            if(dr[cs.DataFieldName] == DBNull.Value || (DateTime)dr[cs.DataFieldName] <= OnTimeConstants.MinValidDate)
            {
              columns[i] = "";
              continue;
            }
          }

          if(cs.DataFieldName == "IsPublic" || cs.DataFieldName == "IsCompleted")
          {
            // Only tasks carry real IsPublic and IsCompleted values. For defects and features
            // these cells stay blank instead of showing the placeholder values.
            if((int)dr["ItemType"] == (int)Items.ItemTypes.Task)
            {
              columns[i] = (Boolean)dr[cs.DataFieldName] ? _rm.GetString("yes") : _rm.GetString("no");
            }
            else
            {
              columns[i] = "";
            }
          }
          else if(cs.FormatString.Length > 0)
          {
            columns[i] = String.Format(cs.FormatString, dr[cs.DataFieldName]);
          }
          else
          {
            columns[i] = dr[cs.DataFieldName].ToString();
          }
        }

        XPListViewItem lvItem = new XPListViewItem(columns);
        lvItem.Tag = dr["Id"];

        switch((int)dr["ItemType"])
        {
          case (int)Items.ItemTypes.Defect:
            // Image indexes point into imageList: 0 for defect, 1 for feature, 25 for task. For
            // tasks, the state image shows completion: 0 is open, 1 is done.
            lvItem.ImageIndex = 0;
            break;
          case (int)Items.ItemTypes.Feature:
            lvItem.ImageIndex = 1;
            break;
          case (int)Items.ItemTypes.Task:
            lvItem.ImageIndex = 25;
            if((Boolean)dr["IsCompleted"])
            {
              lvItem.StateImageIndex = 1;
            }
            else
            {
              lvItem.StateImageIndex = 0;
            }
            break;
        }

        // This check guards against the pane being closed through ClosePane partway through a
        // fill.
        if(!this.Disposing && this.Created)
        {
          //  can close (via ClosePane) while adding to the grid and not be able to get a handle so can't continue
          itemsListView.Items.Add(lvItem);
        }

        if(IsSelected) 
        {
          lvItem.Selected = true;
          lvItem.Focused = true;
        }

        itemsListView.UpdateItem(lvItem.Index);
      }
    }

    /// <summary>
    /// Rebuilds the list columns from the saved grid settings, in sorted order. Hidden columns get
    /// width 0 instead of being removed, so column indexes keep matching ColumnSettings indexes.
    /// Visible columns are at least 10 wide.
    /// </summary>
    private void PrepareGridColumns()
    {
      if(_currentUser != null)
      {
        lock(itemsListView)
        {
          _gridSettings.SetSettings(_currentUser.Settings.AddInSettings.ItemGridSettings);
          _gridSettings.ColumnSettings.Sort();
          itemsListView.BeginUpdate();
          itemsListView.Items.Clear();
          itemsListView.Columns.Clear();
          foreach(ColumnSetting cs in _gridSettings.ColumnSettings)
          {
            ColumnHeader ch = new ColumnHeader();
            if(cs.HeaderNameIsResource)
            {
              ch.Text = _rmOnTime.GetString(cs.HeaderName);
            }
            else 
            {
              ch.Text = cs.HeaderName;
            }

            if(cs.IsVisible)
            {
              ch.Width = Math.Max(10, cs.Size);
            }
            else
            {
              ch.Width = 0;
            }
        
            itemsListView.Columns.Add(ch);
          }
          itemsListView.EndUpdate();
        }
      }
    }

    public delegate void UpdateInvoker();
    public delegate void PrepareGridColumnsInvoker();
    public delegate void RefreshToolbarInvoker();

    /// <summary>
    /// Sets the enabled state of the buttons from the current user's permissions on the selected
    /// project. Edit, delete and workflow also depend on the selected item's type. Tasks can always
    /// be edited and deleted, and never have a workflow. With no user, everything except database
    /// setup is disabled and the lists are cleared.
    /// </summary>
    private void RefreshToolbar()
    {
      manageDbButtonItem.Enabled = true;

      if(_currentUser != null)
      {
        addTaskButtonItem.Enabled = true;
        addDefectButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.AddDefects);
        addFeatureButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.AddFeatures);
        usersButtonItem.Enabled = _currentUser.Permissions.HasFeatureAccess(SecuredFeatures.ManageUsers);

        searchButtonItem.Enabled = true;
        clearSearchButtonItem.Enabled = true;
        filtersDropDownMenuItem.Enabled = true;
        refreshButtonItem.Enabled = true;
        manageProjectsButtonItem.Enabled = true;
        projectsComboBoxItem.Enabled = true;
        searchFieldComboBoxItem.Enabled = true;
        searchComboBoxItem.Enabled = true;
        columnsButtonItem.Enabled = true;
        toggleCompletedTuttonItem.Enabled = true;
        toggleQuickAddButtonItem.Enabled = true;

        if(_selectedItem != null && _items != null)
        {
          if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Defect)
          {
            editButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.EditDefects);
            deleteButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.DeleteDefects);
            workflowDropDownMenuItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.RunWorkflow);
          }
          else if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Feature)
          {
            editButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.EditFeatures);
            deleteButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.DeleteFeatures);
            workflowDropDownMenuItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.RunFeatureWorkflow);
          }
          else
          {
            editButtonItem.Enabled = true;
            deleteButtonItem.Enabled = true;
            workflowDropDownMenuItem.Enabled = false;
          }
        }
        else
        {
          editButtonItem.Enabled = false;
          deleteButtonItem.Enabled = false;
          workflowDropDownMenuItem.Enabled = false;
        }
      }
      else
      {
        addTaskButtonItem.Enabled = false;
        addDefectButtonItem.Enabled = false;
        addFeatureButtonItem.Enabled = false;
        usersButtonItem.Enabled = false;
        filtersDropDownMenuItem.Enabled = false;
        refreshButtonItem.Enabled = false;
        editButtonItem.Enabled = false;
        deleteButtonItem.Enabled = false;
        workflowDropDownMenuItem.Enabled = false;
        searchButtonItem.Enabled = false;
        clearSearchButtonItem.Enabled = false;

        manageProjectsButtonItem.Enabled = false;
        manageProjectsButtonItem.Checked = false;
        projectsComboBoxItem.Enabled = false;
        projectsComboBoxItem.Visible = true;
        projectLabelItem.Visible = true;
        searchFieldComboBoxItem.Enabled = false;
        searchComboBoxItem.Enabled = false;
        columnsButtonItem.Enabled = false;
        toggleCompletedTuttonItem.Enabled = false;
        toggleQuickAddButtonItem.Enabled = false;

        projectsComboBoxItem.ComboBox.Items.Clear();
        searchComboBoxItem.ComboBox.Items.Clear();
        itemsListView.Items.Clear();
      }
    }

    private void FillProjectsCombo()
    {
      ComboItem ci;

      projectsComboBoxItem.ComboBox.Items.Clear();

      if(_currentUser != null && _projects != null)
      {
        ci = new ComboItem();
        ci.ItemText = _rm.GetString("allProjects");
        ci.ItemValue = 0;
        projectsComboBoxItem.ComboBox.Items.Add(ci);

        if(_currentUser.Settings.AddInSettings.SelectedProjectId == 0)
        {
          projectsComboBoxItem.ComboBox.SelectedIndex = 0;
        }

        if(_currentUser.Settings.ShowInactiveProjects)
        {
          FillProjectsRecursive(0, _currentUser.Settings.AddInSettings.SelectedProjectId, "  ", _projects.Tables[0]);
        }
        else
        {
          FillProjectsRecursive(0, _currentUser.Settings.AddInSettings.SelectedProjectId, "  ", DataTools.CopySubTable(_projects.Tables[0], "IsActive = 1", ""));
        }
      }
    }

    /// <summary>
    /// The tree is filled inside BeginUpdate and EndUpdate. Saved expand state is applied after a
    /// full ExpandAll, so nodes missing from the saved state end up expanded.
    /// </summary>
    private void FillProjectsTreeview()
    {
      if(_currentUser != null)
      {
        projectsGroupBox.Width = _currentUser.Settings.AddInSettings.ManageProjectsWidth;

        if(_projects != null)
        {
          if(_currentUser.Settings.ShowInactiveProjects)
          {
            projectsTreeView.DataTableSource = _projects.Tables[0];
          }
          else
          {
            projectsTreeView.DataTableSource = DataTools.CopySubTable(_projects.Tables[0], "IsActive = 1", "");
          }

          projectsTreeView.BeginUpdate();
          projectsTreeView.ShowRootParent = true;
          projectsTreeView.RootNodeText = _rm.GetString("allProjects");
          projectsTreeView.DataParentField = "ParentId";
          projectsTreeView.DataTagField = "ProjectId";
          projectsTreeView.DataTextField = "Name";
          projectsTreeView.RefreshDataTree();

          // The flag stops the expand handlers from saving the temporary all-expanded state over
          // the user's saved state.
          _doingInitialTreeExpansion = true;
          projectsTreeView.ExpandAll();
          _doingInitialTreeExpansion = false;

          projectsTreeView.SetTreeState(_currentUser.Settings.AddInSettings.ProjectTreeViewState);

          projectsTreeView.EndUpdate();
          projectsTreeView.SelectNodeByTag(_currentUser.Settings.AddInSettings.SelectedProjectId);
        }
      }
    }

    /// <summary>
    /// Adds the children of parentId to the projects combo, depth first. Each level is indented two
    /// more spaces; for example, a grandchild of the root shows as "      Name" (six spaces). The
    /// entry matching selectedId is selected as it is added.
    /// </summary>
    private void FillProjectsRecursive(int parentId, int selectedId, string indent, DataTable dt)
    {
      ComboItem ci;
      DataRow[] rows;

      rows = dt.Select("ParentId = " + parentId.ToString());
      foreach(DataRow dr in rows)
      {
        ci = new ComboItem();
        ci.ItemText = indent + dr["Name"].ToString();
        ci.ItemValue = (int) dr["ProjectId"];
        projectsComboBoxItem.ComboBox.Items.Add(ci);
        if(ci.ItemValue == selectedId)
        {
          projectsComboBoxItem.ComboBox.SelectedIndex = projectsComboBoxItem.ComboBox.Items.Count - 1;
        }

        FillProjectsRecursive(ci.ItemValue, selectedId, indent + "  ", dt);
      }
    }

    /// <summary>
    /// Fills one filter menu in this order: "All" (Tag 0), "None" (Tag -1), the user's private
    /// filters, then shared filters. Each filter group starts with a separator. The entry whose Tag
    /// equals selectedFilterId is checked.
    /// </summary>
    private void FillMenu(MenuButtonItem menu, FilterTypes type, int selectedFilterId)
    {
      //add default
      MenuButtonItem item = new MenuButtonItem();
      item.Tag = 0;
      if(type == FilterTypes.Defect)
      {
        item.Text = _rm.GetString("allDefectsMenuItem");
        item.Activate += new EventHandler(defectsFiltersMenuItem_MenuClick);
      }
      else if(type == FilterTypes.Feature)
      {
        item.Text = _rm.GetString("allFeaturesMenuItem");
        item.Activate += new EventHandler(featuresFiltersMenuItem_MenuClick);
      }
      else
      {
        item.Text = _rm.GetString("allTasksMenuItem");
        item.Activate += new EventHandler(tasksFiltersMenuItem_MenuClick);
      }
      if(selectedFilterId == 0)
      {
        item.Checked = true;
      }
      menu.Items.Add(item);

      //add none
      item = new MenuButtonItem();
      item.Tag = -1;
      if(type == FilterTypes.Defect)
      {
        item.Text = _rm.GetString("noDefectsFilterMenuItem");
        item.Activate += new EventHandler(defectsFiltersMenuItem_MenuClick);
      }
      else if(type == FilterTypes.Feature)
      {
        item.Text = _rm.GetString("noFeaturesFilterMenuItem");
        item.Activate += new EventHandler(featuresFiltersMenuItem_MenuClick);
      }
      else
      {
        item.Text = _rm.GetString("noTasksFilterMenuItem");
        item.Activate += new EventHandler(tasksFiltersMenuItem_MenuClick);
      }
      if(selectedFilterId == -1)
      {
        item.Checked = true;
      }
      menu.Items.Add(item);

      //make lists
      Boolean beginGroup = true;
      foreach(DataRow dr in _filters.Tables[0].Select("FilterType = " + (int)type + " AND Private = 1"))
      {
        item = new MenuButtonItem(dr["Name"].ToString());
        item.Tag = (int)dr["FilterId"];
        if(beginGroup)
        {
          item.BeginGroup = true;
          beginGroup = false;
        }

        if(type == FilterTypes.Defect)
        {
          item.Activate += new EventHandler(defectsFiltersMenuItem_MenuClick);
        }
        else if(type == FilterTypes.Feature)
        {
          item.Activate += new EventHandler(featuresFiltersMenuItem_MenuClick);
        }
        else
        {
          item.Activate += new EventHandler(tasksFiltersMenuItem_MenuClick);
        }

        if((int)dr["FilterId"] == selectedFilterId)
        {
          item.Checked = true;
        }

        menu.Items.Add(item);
      }

      beginGroup = true;
      foreach(DataRow dr in _filters.Tables[0].Select("FilterType = " + (int)type + " AND Private = 0"))
      {
        item = new MenuButtonItem(dr["Name"].ToString());
        item.Tag = (int)dr["FilterId"];
        if(beginGroup)
        {
          item.BeginGroup = true;
          beginGroup = false;
        }

        if(type == FilterTypes.Defect)
        {
          item.Activate += new EventHandler(defectsFiltersMenuItem_MenuClick);
        }
        else if(type == FilterTypes.Feature)
        {
          item.Activate += new EventHandler(featuresFiltersMenuItem_MenuClick);
        }
        else
        {
          item.Activate += new EventHandler(tasksFiltersMenuItem_MenuClick);
        }

        if((int)dr["FilterId"] == selectedFilterId)
        {
          item.Checked = true;
        }

        menu.Items.Add(item);
      }
    }

    /// <summary>
    /// Lists the workflow steps for the selected item's type and checks the step it is on now.
    /// Tasks have no workflow, so the menu stays empty for them.
    /// </summary>
    private void FillWorkflow()
    {
      workflowDropDownMenuItem.Items.Clear();

      if(_selectedItem != null && _items != null && (Items.ItemTypes) _selectedItem["ItemType"] != Items.ItemTypes.Task)
      {
        DataRow[] drs = null;
        if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Defect)
        {
          drs = _workflow.Tables[0].Select("WorkflowStepType = " + (int)WorkflowStepTypes.Defect, "");
        }
        else if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Feature)
        {
          drs = _workflow.Tables[0].Select("WorkflowStepType = " + (int)WorkflowStepTypes.Feature, "");
        }

        if(drs != null)
        {
          MenuButtonItem item;
          foreach(DataRow dr in drs)
          {
            item = new MenuButtonItem(dr["Name"].ToString());
            item.Tag = (int)dr["WorkflowStepId"];
            item.Activate += new System.EventHandler(workflowMenu_MenuClick);
            if((int)_selectedItem["WorkflowStepId"] == (int)dr["WorkflowStepId"])
            {
              item.Checked = true;
            }

            workflowDropDownMenuItem.Items.Add(item);
          }
        }
      }
    }

    private void RefreshProjectsToolbar()
    {
      if(_currentUser != null)
      {
        addProjectButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.AddProject);
        if(projectsTreeView.SelectedNode != null && _currentUser.Settings.AddInSettings.SelectedProjectId > 0)
        {
          editProjectButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.EditProject);
          deleteProjectButtonItem.Enabled = _currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.DeleteProject);
        }
        else
        {
          editProjectButtonItem.Enabled = false;
          deleteProjectButtonItem.Enabled = false;
        }
      }
      else
      {
        editProjectButtonItem.Enabled = false;
        deleteProjectButtonItem.Enabled = false;
      }
    }

    private string BuildDefectsFilterString()
    {
      Boolean whereExists = false;
      StringBuilder sb = new StringBuilder();

      string projectFilter = BuildProjectFilter("[ProjectId]", SecuredProjectFeatures.ViewDefects);
      if(projectFilter != "")
      {
        sb.Append(projectFilter);
        whereExists = true;
      }

      string typeFilter = GetFilterString(_currentUser.Settings.AddInSettings.SelectedDefectsFilterId, Items.ItemTypes.Defect);
      if(typeFilter != "")
      {
        if(whereExists)
        {
          sb.Append(" AND ");
        }
        sb.Append("(" + typeFilter + ")");
        whereExists = true;
      }

      string searchFilter = GetSearchString(Items.ItemTypes.Defect);
      if(searchFilter != "")
      {
        if(whereExists)
        {
          sb.Append(" AND ");
        }
        sb.Append(searchFilter);
      }

      return sb.ToString();
    }

    private string BuildFeaturesFilterString()
    {
      Boolean whereExists = false;
      StringBuilder sb = new StringBuilder();

      string projectFilter = BuildProjectFilter("[ProjectId]", SecuredProjectFeatures.ViewFeatures);
      if(projectFilter != "")
      {
        sb.Append(projectFilter);
        whereExists = true;
      }

      string typeFilter = GetFilterString(_currentUser.Settings.AddInSettings.SelectedFeaturesFilterId, Items.ItemTypes.Feature);
      if(typeFilter != "")
      {
        if(whereExists)
        {
          sb.Append(" AND ");
        }
        sb.Append("(" + typeFilter + ")");
        whereExists = true;
      }

      string searchFilter = GetSearchString(Items.ItemTypes.Feature);
      if(searchFilter != "")
      {
        if(whereExists)
        {
          sb.Append(" AND ");
        }
        sb.Append(searchFilter);
      }

      return sb.ToString();
    }

    private string BuildTasksFilterString()
    {
      Boolean whereExists = false;
      StringBuilder sb = new StringBuilder();

      string projectFilter = BuildProjectFilter("[ProjectId]", SecuredProjectFeatures.ViewFeatures);
      if(projectFilter != "")
      {
        sb.Append(projectFilter);
        whereExists = true;
      }

      string typeFilter = GetFilterString(_currentUser.Settings.AddInSettings.SelectedTasksFilterId, Items.ItemTypes.Task);
      if(typeFilter != "")
      {
        if(whereExists)
        {
          sb.Append(" AND ");
        }
        sb.Append("(" + typeFilter + ")");
        whereExists = true;
      }

      if(!_currentUser.Settings.AddInSettings.ShowCompletedTasks)
      {
        if(whereExists)
        {
          sb.Append(" AND ");
        }
        sb.Append("(IsCompleted = 0)");
        whereExists = true;
      }

      string searchFilter = GetSearchString(Items.ItemTypes.Task);
      if(searchFilter != "")
      {
        if(whereExists)
        {
          sb.Append(" AND ");
        }
        sb.Append(searchFilter);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Converts a selected filter id into a Select expression. An id above 0 loads a saved filter.
    /// An id of 0 ("all") returns "" so there is no restriction. An id of -1 ("none") returns a key
    /// test that no row can pass.
    /// </summary>
    private string GetFilterString(int filterId, Items.ItemTypes type)
    {
      string ret = "";

      if(filterId > 0)
      {
        try
        {
          Filters filters = new Filters();
          Filter filter = filters.GetByFilterId(filterId);
          // Any failure to load or translate the saved filter is swallowed, and the filter then
          // counts as "all".
          if(filter.IsFilterValid())
          {
            ret = filter.GetSqlFilterString();
          }
        }
        catch{}
      }
      else if(filterId == -1)
      {
        if(type == Items.ItemTypes.Defect)
        {
          ret = " [DefectId] = -1 ";
        }
        else if(type == Items.ItemTypes.Feature)
        {
          ret = " [FeatureId] = -1 ";
        }
        else
        {
          ret = " [TaskId] = -1 ";
        }
      }

      return ret;
    }

    /// <summary>
    /// Builds an OR group of search conditions across the chosen field, or across every field when
    /// "All" (index 0) is selected. Each item type gets the same number of terms. A field the type
    /// lacks is replaced by a term that is never true, so the OR chain stays well formed.
    /// </summary>
    private string GetSearchString(Items.ItemTypes itemType)
    {
      StringBuilder sb = new StringBuilder();

      if(_currentUser.Settings.AddInSettings.SearchString != "" && _searchStrings != null)
      {
        string field = _currentUser.Settings.AddInSettings.SearchField;

        int start;
        int end;
        // Index 0 is the "[ALL]" entry, so the loop runs over entries 1 through 6. Any other index
        // searches only that one entry. This relies on the combo items being in the same order as
        // _searchStrings.
        if(searchFieldComboBoxItem.ComboBox.SelectedIndex == 0)
        {
          start = 1;
          end = _searchStrings.Length - 1;
        }
        else
        {
          start = end = searchFieldComboBoxItem.ComboBox.SelectedIndex;
        }
        
        Boolean added = false;
        sb.Append("(");
        for(int i = start; i <= end; i++)
        {
          field = _searchStrings[i][1];
          if(added)
          {
            sb.Append(" or ");
          }

          if(field == "[_Id]")
          {
            try
            {
              // The Id term is added only when the search text parses as an integer, so a text
              // search never puts a bare word into "= ...". On a parse failure the catch skips the
              // term, and "added" stays as it was.
              Convert.ToInt32(_currentUser.Settings.AddInSettings.SearchString);
              if(itemType == Items.ItemTypes.Defect)
              {
                // "[_Id]" becomes the type's key column; for example a defect search for 42 gives
                // "[DefectId] = 42".
                sb.Append(field.Replace("_", "Defect"));
              }
              else if(itemType == Items.ItemTypes.Feature)
              {
                sb.Append(field.Replace("_", "Feature"));
              }
              else if(itemType == Items.ItemTypes.Task)
              {
                sb.Append(field.Replace("_", "Task"));
              }
              sb.Append(" = " + _currentUser.Settings.AddInSettings.SearchString);
              added = true;
            }
            catch{}
          }
          else
          {
            if(itemType == Items.ItemTypes.Feature)
            {
              if(field == "[ReplicationProcedures]" || field == "[Resolution]")
              {
                sb.Append(" [FeatureId] = -1 ");
                added = true;
                continue;  //Feature doesn't have these fields
              }
            }
            if(itemType == Items.ItemTypes.Task)
            {
              if(field == "[Description]" || field == "[ReplicationProcedures]" || field == "[Resolution]")
              {
                sb.Append(" [TaskId] = -1 ");
                added = true;
                continue;  //Task doesn't have these fields
              }
            }
            sb.Append(field);
            // The search text goes through PrepareSqlString before it is placed inside the quoted
            // LIKE pattern. For example, "crash" gives "[Name] LIKE '%crash%'".
            sb.Append(" LIKE '%" + DataTools.PrepareSqlString(_currentUser.Settings.AddInSettings.SearchString, true) + "%'");
            added = true;
          }
        }
        sb.Append(")");
        // If the only field was a non-numeric Id search, nothing was added. The empty "()" is
        // removed so the caller sees "" and adds no clause.
        if(sb.ToString() == "()")
        {
          sb.Remove(0, 2);
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// Builds the project part of a DataTable.Select expression. It has two clauses joined by " and
    /// ": the projects the user may see for the given privilege, and the selected project plus its
    /// descendants. It returns "" when neither applies, so callers can leave the clause out.
    /// </summary>
    private string BuildProjectFilter(string projectColumnName, SecuredProjectFeatures securedFeatureId)
    {
      StringBuilder sb = new StringBuilder();
      string join = "";

      sb.Append("(");
      string idString = DataTools.GetCSVFromArray(_currentUser.Permissions.GetAccessibleProjectsByPrivilege(securedFeatureId));
      // A CSV of "0" is treated as "no restriction" and adds no clause. An empty or null CSV
      // becomes "in (-1)", which matches no rows, so a user with no accessible projects sees
      // nothing rather than everything.
      if(idString != "0")
      {
        sb.Append("(");
        sb.Append(projectColumnName);
        sb.Append(" in (");
        sb.Append(idString != null && idString != "" ? idString : "-1");
        sb.Append("))");
        join = " and ";
      }

      if(_currentUser.Settings.AddInSettings.SelectedProjectId > 0)
      {
        // Every project whose Path contains "|id|" is the selected project or one of its
        // descendants. For example, with id 4 the paths "|4|" and "|1|4|9|" both match, giving
        // "[ProjectId] in (4,9)".
        DataRow[] filterProjs = _projects.Tables[0].Select("Path Like '%|" + _currentUser.Settings.AddInSettings.SelectedProjectId.ToString() + "|%'", "");
        if(filterProjs != null && filterProjs.Length > 0)
        {
          sb.Append(join);
          sb.Append("(");
          sb.Append(projectColumnName);
          sb.Append(" in (");
          join = "";
          foreach(DataRow dr in filterProjs)
          {
            sb.Append(join);
            sb.Append(dr["ProjectId"].ToString());
            join = ",";
          }
          sb.Append("))");
        }
        else
        {
          // If no project row matches, this adds a clause that is never true, so the list shows
          // nothing rather than falling back to all projects.
          sb.Append(" and (");
          sb.Append(projectColumnName);
          sb.Append(" = -1)");
        }
      }
      sb.Append(")");

      string ret = sb.ToString();
      // Only "(" and ")" were appended when neither clause applied.
      return ret == "()" ? "" : ret;
    }

    /// <summary>
    /// Keeps the tree in step with a combo choice. _projectsRefreshing suppresses the tree's
    /// AfterSelect handler so that the item fill runs only once.
    /// </summary>
    private void projectsComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if(!_projectsRefreshing && projectsComboBoxItem.ComboBox.Items.Count > 0)
      {
        ComboItem ci = (ComboItem)projectsComboBoxItem.ComboBox.SelectedItem;
        if(ci != null)
        {
          _currentUser.Settings.AddInSettings.SelectedProjectId = ci.ItemValue;
        }
        else
        {
          _currentUser.Settings.AddInSettings.SelectedProjectId = 0;
        }
        _projectsRefreshing = true;
        projectsTreeView.SelectNodeByTag(_currentUser.Settings.AddInSettings.SelectedProjectId);
        _projectsRefreshing = false;
        RefreshProjectsToolbar();
        FillItems();
      }
    }

    /// <summary>
    /// The mirror of the combo handler. It skips while a new project node is being added, because
    /// that node's Tag is -1 until it is saved.
    /// </summary>
    private void projectsTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      if(!_projectsRefreshing && !_addingProject && projectsTreeView.Nodes.Count > 0)
      {
        TreeNode tn = projectsTreeView.SelectedNode;
        if(tn != null)
        {
          _currentUser.Settings.AddInSettings.SelectedProjectId = (int)tn.Tag;
        }
        else
        {
          _currentUser.Settings.AddInSettings.SelectedProjectId = 0;
        }

        foreach(ComboItem ci in projectsComboBoxItem.ComboBox.Items)
        {
          if(ci.ItemValue == _currentUser.Settings.AddInSettings.SelectedProjectId)
          {
            _projectsRefreshing = true;
            projectsComboBoxItem.ComboBox.SelectedItem = ci;
            _projectsRefreshing = false;
            break;
          }
        }

        RefreshProjectsToolbar();
        FillItems();
      }
    }

    private void projectsTreeView_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      if(!_doingInitialTreeExpansion && _currentUser != null)
      {
        _currentUser.Settings.AddInSettings.ProjectTreeViewState = projectsTreeView.GetTreeState();
      }
    }

    private void projectsTreeView_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      if(!_doingInitialTreeExpansion && _currentUser != null)
      {
        _currentUser.Settings.AddInSettings.ProjectTreeViewState = projectsTreeView.GetTreeState();
      }
    }

    private void defectsFiltersMenuItem_MenuClick(object sender, System.EventArgs e)
    {
      MenuButtonItem mbi = (MenuButtonItem) sender;
      if(mbi != null)
      {
        foreach (MenuButtonItem item in defectsFiltersMenuButtonItem.Items)
        {
          item.Checked = false;
        }
        mbi.Checked = true;
        _currentUser.Settings.AddInSettings.SelectedDefectsFilterId = (int) mbi.Tag;
        FillItems();
      }
    }

    private void featuresFiltersMenuItem_MenuClick(object sender, System.EventArgs e)
    {
      MenuButtonItem mbi = (MenuButtonItem) sender;
      if(mbi != null)
      {
        foreach (MenuButtonItem item in featuresFiltersMenuButtonItem.Items)
        {
          item.Checked = false;
        }
        mbi.Checked = true;
        _currentUser.Settings.AddInSettings.SelectedFeaturesFilterId = (int) mbi.Tag;
        FillItems();
      }
    }

    private void tasksFiltersMenuItem_MenuClick(object sender, System.EventArgs e)
    {
      MenuButtonItem mbi = (MenuButtonItem) sender;
      if(mbi != null)
      {
        foreach (MenuButtonItem item in tasksFiltersMenuButtonItem.Items)
        {
          item.Checked = false;
        }
        mbi.Checked = true;
        _currentUser.Settings.AddInSettings.SelectedTasksFilterId = (int) mbi.Tag;
        FillItems();
      }
    }

    private void searchFieldComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if(searchFieldComboBoxItem.ComboBox.SelectedIndex >= 0 && _searchStrings != null)
      {
        _currentUser.Settings.AddInSettings.SearchField = _searchStrings[searchFieldComboBoxItem.ComboBox.SelectedIndex][1];
      }
    }

    private void searchComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      _currentUser.Settings.AddInSettings.SearchString = searchComboBoxItem.ComboBox.Text;
      FillItems();
    }

    private void searchComboBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if(e.KeyCode == Keys.Enter)
      {
        _currentUser.Settings.AddInSettings.SearchString = searchComboBoxItem.ComboBox.Text;
        FillSearch();
        FillItems();
      }
    }

    /// <summary>
    /// Saves a label edit. When _addingProject is set, it creates the project under the selected
    /// project and writes the new id back into the placeholder node's Tag, which was -1. Otherwise
    /// it renames the project the node points to.
    /// </summary>
    private void EditProject(string newName)
    {
      if(projectsTreeView.SelectedNode != null && newName != null)
      {
        Projects projects = new Projects();
        if(_addingProject)
        {
          _addingProject = false;
          Project proj = new Project();
          proj.Name = newName;
          proj.IsActive = true;
          proj.ParentId = _currentUser.Settings.AddInSettings.SelectedProjectId;
          proj.StartDate = DateTime.Now;
          proj.DueDate = OnTimeConstants.MinValidDate;
          proj.Description = "";
          projects.AddProject(proj);
          _currentUser.Settings.AddInSettings.SelectedProjectId = proj.ProjectId;
          projectsTreeView.SelectedNode.Tag = proj.ProjectId;
          LoadProjects(true);
          FillProjectsCombo();
        }
        else
        {
          Project proj = projects.GetByProjectId((int)projectsTreeView.SelectedNode.Tag);
          if(proj != null)
          {
            proj.Name = newName;
            projects.UpdateProject(proj);
            LoadProjects(true);
            FillProjectsCombo();
          }
        }
      }
    }

    /// <summary>
    /// Refuses to delete a project that still has child nodes. After deleting, the parent becomes
    /// the selected project, so the selection never points at the removed row.
    /// </summary>
    private void DeleteProject()
    {
      if(projectsTreeView.SelectedNode != null && (int)projectsTreeView.SelectedNode.Tag > 0 && _currentUser != null &&
         _currentUser.Permissions.HasProjectFeatureAccess((int)projectsTreeView.SelectedNode.Tag, SecuredProjectFeatures.DeleteProject))
      {
        TreeNode tn = projectsTreeView.SelectedNode;

        if(tn.Nodes.Count > 0)
        {
          MessageBox.Show(_rm.GetString("mustDeleteSubprojects"), _rm.GetString("projectNotEmpty"));
          return;
        }

        if(MessageBox.Show(string.Format(_rm.GetString("confirmDeleteProjectMessage"), tn.Text), _rm.GetString("confirmDelete"), MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
          Projects projects = new Projects();
          Project proj = projects.GetByProjectId((int)tn.Tag);
          if(proj != null)
          {
            _currentUser.Settings.AddInSettings.SelectedProjectId = proj.ParentId;
            projects.Delete(proj.ProjectId);
          }
          RefreshData();

          RefreshControls();
        }
      }
    }

    private void projectsTreeView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
    {
      // A null label means the edit was cancelled. A project being added is still created, using
      // the default "new project" name, so the placeholder node never stays with Tag -1.
      if(e != null)
      {
        if(e.Label != null)
        {
          EditProject(e.Label);
        }
        else if(_addingProject)
        {
          EditProject(_rm.GetString("newProject"));
        }
      }

      RefreshProjectsToolbar();
    }

    private void projectsTreeView_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
    {
      // Editing is refused when the edit button is disabled, which is how the permission check
      // reaches direct in-place edits.
      if(!editProjectButtonItem.Enabled && projectsTreeView.SelectedNode != null)
      {
        e.CancelEdit = true;
      }
    }

    /// <summary>
    /// Column widths and order are saved first, because some actions below rebuild the grid.
    /// </summary>
    private void projectsToolBar_ButtonClick(object sender, TD.SandBar.ToolBarItemEventArgs e)
    {
      GetGridSettings();

      if(e.Item == addProjectButtonItem)
      {
        _addingProject = true;
        // The placeholder node's Tag is -1 until EditProject saves the project. Add is disabled so
        // a second placeholder cannot start before this one is saved.
        TreeNode tn = new TreeNode();
        tn.Tag = -1;
        tn.Text = _rm.GetString("newProject");
        if(projectsTreeView.SelectedNode != null)
        {
          projectsTreeView.SelectedNode.Nodes.Add(tn);
        }
        else if(projectsTreeView.Nodes.Count > 0)
        {
          projectsTreeView.Nodes[0].Nodes.Add(tn);
        }
        projectsTreeView.SelectedNode = tn;
        editProjectButtonItem.Enabled = true;
        addProjectButtonItem.Enabled = false;
        tn.BeginEdit();
      }
      else if(e.Item == editProjectButtonItem)
      {
        if(projectsTreeView.SelectedNode != null)
        {
          projectsTreeView.SelectedNode.BeginEdit();
        }
      }
      else if(e.Item == deleteProjectButtonItem)
      {
        if(projectsTreeView.SelectedNode != null)
        {
          DeleteProject();
        }
      }
    }

    /// <summary>
    /// The list tag is the combined table's Id, not the item id. The row is looked up to recover
    /// the real ItemId and type.
    /// </summary>
    private void itemsListView_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if(itemsListView.SelectedItems.Count == 1)
      {
        string id = itemsListView.SelectedItems[0].Tag.ToString();
        DataRow[] drs = _items.Tables[0].Select("Id = " + id);
        if(drs != null && drs.Length > 0)
        {
          _selectedItem = drs[0];
          _selectedItemId = (int)_selectedItem["ItemId"];
          _selectedItemType = (Items.ItemTypes) _selectedItem["ItemType"];
        }
        else
        {
          _selectedItem = null;
          _selectedItemId = 0;
        }
      }
      else
      {
        _selectedItem = null;
        _selectedItemId = 0;
      }

      RefreshToolbar();
      FillWorkflow();
    }

    private void itemsListView_DoubleClick(object sender, System.EventArgs e)
    {
      if(itemsListView.SelectedItems.Count == 1)
      {
        GetGridSettings();

        string id = itemsListView.SelectedItems[0].Tag.ToString();
        DataRow[] drs = _items.Tables[0].Select("Id = " + id);
        if(drs != null && drs.Length > 0)
        {
          _selectedItem = drs[0];
          _selectedItemId = (int)_selectedItem["ItemId"];
          _selectedItemType = (Items.ItemTypes) _selectedItem["ItemType"];
          EditItem();
        }
        else
        {
          _selectedItem = null;
          _selectedItemId = 0;
        }
      }
    }

    /// <summary>
    /// Clicking the current sort column again while ascending switches to descending. Any other
    /// click sorts ascending. For example, clicking column 2 twice gives "[X]" and then "[X] DESC".
    /// </summary>
    private void itemsListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
    {
      if(_currentUser != null) 
      {
        _currentUser.Settings.AddInSettings.SortString = "[" + ((ColumnSetting)_gridSettings.ColumnSettings[e.Column]).DataSortName + "]";
        if(e.Column == _sortColumn && _sortAscending)
        {
          _currentUser.Settings.AddInSettings.SortString = _currentUser.Settings.AddInSettings.SortString + " DESC";
          _sortAscending = false;
        }
        else
        {
          _sortAscending = true;
        }
        _sortColumn = e.Column;
        FillItems();
      }
    }

    /// <summary>
    /// A click between x = 5 and x &lt; 20 falls on the state image, which acts as a completion
    /// checkbox for tasks. The task is toggled and saved. The same change is written into both
    /// _items and the cached _tasks set, so the next FillItems matches without a reload.
    /// </summary>
    private void itemsListView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      ListViewItem item = itemsListView.GetItemAt(e.X, e.Y);
      if(item != null && e.X >= 5 && e.X < 20)
      {
        DataRow[] drs = _items.Tables[0].Select("Id = " + item.Tag.ToString());
        if(drs != null 
          && drs.Length > 0 
          && (int) drs[0]["ItemType"] == (int) Items.ItemTypes.Task)
        {
          Tasks tasks = new Tasks();
          Task tsk = tasks.GetByTaskId((int)drs[0]["ItemId"]);
          tsk.IsCompleted = !tsk.IsCompleted;

          if(tsk.IsCompleted)
          {
            tsk.CompletionDate = DateTime.Now;
          }
          else
          {
            // When a task is reopened, its completion date is reset to MinValidDate, which shows
            // as blank.
            tsk.CompletionDate = OnTimeConstants.MinValidDate;
          }

          tasks.UpdateTask(tsk, true);
          drs[0]["IsCompleted"] = tsk.IsCompleted;
          drs[0]["CompletionDate"] = tsk.CompletionDate;

          if(_tasks != null) 
          {
            drs = _tasks.Tables[0].Select("TaskId = " + tsk.TaskId);
            if(drs != null && drs.Length == 1)
            {
              drs[0]["IsCompleted"] = tsk.IsCompleted;
              drs[0]["CompletionDate"] = tsk.CompletionDate;
            }
          }

          ColumnSetting cs;
          // Only the affected cells and the state image are updated in place, rather than
          // refilling the whole list.
          for(int i = 0; i < _gridSettings.ColumnSettings.Count; i++)
          {
            cs = (ColumnSetting)_gridSettings.ColumnSettings[i];
            if(cs.DataFieldName == "IsCompleted")
            {
              item.SubItems[i].Text = tsk.IsCompleted ? _rm.GetString("yes") : _rm.GetString("no");
            }
            else if(cs.DataFieldName == "CompletionDate")
            {
              if(tsk.CompletionDate > OnTimeConstants.MinValidDate)
              {
                item.SubItems[i].Text = tsk.CompletionDate.ToShortDateString();
              }
              else
              {
                item.SubItems[i].Text = "";
              }
            }
          }

          if(item.StateImageIndex == 0)
          {
            item.StateImageIndex = 1;
          }
          else
          {
            item.StateImageIndex = 0;
          }

          itemsListView.Refresh();
        }
      }
    }

    private void workflowMenu_MenuClick(object sender, System.EventArgs e)
    {
      MenuButtonItem mbi = (MenuButtonItem) sender;
      if(mbi != null && _selectedItem != null && _items != null)
      {
        WorkflowStep wfStep = null;
        WorkflowSteps wfSteps = new WorkflowSteps();
        wfStep = wfSteps.GetByWorkflowStepId((int)mbi.Tag);

        if(wfStep != null)
        {
          // Choosing the step the item is already on does nothing.
          if((int)_selectedItem["WorkflowStepId"] != wfStep.WorkflowStepId)
          {
            if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Defect)
            {
              PerformDefectWorkflowActions((int)_selectedItem["ItemId"], wfStep);
            }
            else
            {
              PerformFeatureWorkflowActions((int)_selectedItem["ItemId"], wfStep);
            }
          }
        }
      }
    }

    private void AddDefect()
    {
      if(_currentUser.Permissions.HasProjectFeatureAccess(-1, SecuredProjectFeatures.AddDefects))
      {
        AddEditDefectForm defectForm = new AddEditDefectForm();
        defectForm.CurrentUser = _currentUser;
        defectForm.DefaultProjectId = _currentUser.Settings.AddInSettings.SelectedProjectId;
        if(defectForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          RefreshData();

          RefreshControls();
        }
      }
      else
      {
        MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
          _rm.GetString("permissionDenied"));
      }
    }

    private void AddFeature()
    {
      if(_currentUser.Permissions.HasProjectFeatureAccess(-1, SecuredProjectFeatures.AddFeatures))
      {
        AddEditFeatureForm featureForm = new AddEditFeatureForm();
        featureForm.CurrentUser = _currentUser;
        featureForm.DefaultProjectId = _currentUser.Settings.AddInSettings.SelectedProjectId;
        if(featureForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          RefreshData();

          RefreshControls();
        }
      }
      else
      {
        MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
          _rm.GetString("permissionDenied"));
      }
    }

    private void AddTask()
    {
      AddEditTaskForm taskForm = new AddEditTaskForm();
      taskForm.CurrentUser = _currentUser;
      taskForm.DefaultProjectId = _currentUser.Settings.AddInSettings.SelectedProjectId;
      if(taskForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        RefreshData();

        RefreshControls();
      }
    }

    private void EditItem()
    {
      if(_selectedItem != null)
      {
        if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Defect)
        {
          if(_currentUser.Permissions.HasProjectFeatureAccess((int)_selectedItem["ProjectId"], SecuredProjectFeatures.EditDefects))
          {
            AddEditDefectForm defectForm = new AddEditDefectForm((int)_selectedItem["ItemId"]);
            defectForm.CurrentUser = _currentUser;
            if(defectForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
              RefreshData();
              RefreshControls();
            }
          }
          else
          {
            MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
              _rm.GetString("permissionDenied"));
          }
        }
        else if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Feature)
        {
          if(_currentUser.Permissions.HasProjectFeatureAccess((int)_selectedItem["ProjectId"], SecuredProjectFeatures.EditFeatures))
          {
            AddEditFeatureForm featureForm = new AddEditFeatureForm((int)_selectedItem["ItemId"]);
            featureForm.CurrentUser = _currentUser;
            if(featureForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
              RefreshData();
              RefreshControls();
            }
          }
          else
          {
            MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
              _rm.GetString("permissionDenied"));
          }
        }
        else
        {
          AddEditTaskForm taskForm = new AddEditTaskForm((int)_selectedItem["ItemId"]);
          taskForm.CurrentUser = _currentUser;
          if(taskForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
          {
            RefreshData();
            RefreshControls();
          }
        }
      }
    }

    private void DeleteItem()
    {
      if(_selectedItem != null)
      {
        if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Defect)
        {
          if(_currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.DeleteDefects))
          {
            if(MessageBox.Show(String.Format(_rm.GetString("confirmDeleteMessage"), _selectedItem["ItemId"].ToString()), _rm.GetString("confirmDelete"),
              MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
              Defects defects = new Defects();
              defects.Delete((int)_selectedItem["ItemId"]);
              RefreshData();
              RefreshControls();
            }
          }
          else
          {
            MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
              _rm.GetString("permissionDenied"));
          }
        }
        else if((Items.ItemTypes) _selectedItem["ItemType"] == Items.ItemTypes.Feature)
        {
          if(_currentUser.Permissions.HasProjectFeatureAccess(_currentUser.Settings.AddInSettings.SelectedProjectId, SecuredProjectFeatures.DeleteFeatures))
          {
            if(MessageBox.Show(String.Format(_rm.GetString("confirmDeleteMessage"), _selectedItem["ItemId"].ToString()), _rm.GetString("confirmDelete"),
              MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
              Features features = new Features();
              features.Delete((int)_selectedItem["ItemId"]);
              RefreshData();
              RefreshControls();
            }
          }
          else
          {
            MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
              _rm.GetString("permissionDenied"));
          }
        }
        else
        {
          if(MessageBox.Show(String.Format(_rm.GetString("confirmDeleteMessage"), _selectedItem["ItemId"].ToString()), _rm.GetString("confirmDelete"),
            MessageBoxButtons.YesNo) == DialogResult.Yes)
          {
            Tasks tasks = new Tasks();
            tasks.Delete((int)_selectedItem["ItemId"]);
            RefreshData();
            RefreshControls();
          }
        }
      }
    }

    /// <summary>
    /// Applies a workflow step to a defect. A modal step opens the full edit form preset to the
    /// step, and that form saves the change. Other forced edits prompt for one HTML field.
    /// Cancelling that prompt abandons the whole step, so nothing is saved.
    /// </summary>
    private void PerformDefectWorkflowActions(int defectId, WorkflowStep wfStep)
    {
      Defects defects = new Defects();
      Defect def = defects.GetByDefectId(defectId);

      if(def != null)
      {
        if(wfStep.ForceEdit && wfStep.EditType == ForceEditTypes.Modal)
        {
          if(_currentUser.Permissions.HasProjectFeatureAccess((int)_selectedItem["ProjectId"], SecuredProjectFeatures.EditDefects))
          {
            AddEditDefectForm defectForm = new AddEditDefectForm(def.DefectId, wfStep.WorkflowStepId);
            defectForm.CurrentUser = _currentUser;
            if(defectForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
              RefreshData();
              RefreshControls();
            }
          }
          else
          {
            MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
              _rm.GetString("permissionDenied"));
          }
        }
        else
        {
          if(wfStep.ForceEdit)
          {
            SingleInputHTMLForm inputForm = new SingleInputHTMLForm();
            inputForm.CurrentUser = _currentUser;
            switch(wfStep.EditType)
            {
              case ForceEditTypes.Description:
                inputForm.Title = _rm.GetString("defectDescription");
                inputForm.HeaderLabel = String.Format(_rm.GetString("editDefectDescription"), def.DefectId);
                inputForm.DefaultHtml = def.Description;
                if(inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                  def.Description = inputForm.ReturnValue;
                }
                else
                {
                  return;
                }
                break;
              case ForceEditTypes.Notes:
                inputForm.Title = _rm.GetString("defectNotes");
                inputForm.HeaderLabel = String.Format(_rm.GetString("editDefectNotes"), def.DefectId);
                inputForm.DefaultHtml = def.Notes;
                if(inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                  def.Notes = inputForm.ReturnValue;
                }
                else
                {
                  return;
                }
                break;
              case ForceEditTypes.ReproduceSteps:
                inputForm.Title = _rm.GetString("defectReproduceSteps");
                inputForm.HeaderLabel = String.Format(_rm.GetString("editDefectReproduceSteps"), def.DefectId);
                inputForm.DefaultHtml = def.ReplicationProcedures;
                if(inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                  def.ReplicationProcedures = inputForm.ReturnValue;
                }
                else
                {
                  return;
                }
                break;
              case ForceEditTypes.Resolution:
                inputForm.Title = _rm.GetString("defectResolution");
                inputForm.HeaderLabel = String.Format(_rm.GetString("editDefectResolution"), def.DefectId);
                inputForm.DefaultHtml = def.Resolution;
                if(inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
                {
                  def.Resolution = inputForm.ReturnValue;
                }
                else
                {
                  return;
                }
                break;
            }
          }

          // The step's settings are applied only where its Set flags are on, and other fields keep
          // their values. For example, a step with only SetStatus changes the status and the step
          // id.
          def.WorkflowStepId = wfStep.WorkflowStepId;
          if(wfStep.SetStatus)
          {
            def.StatusTypeId = wfStep.StatusTypeId;
          }
          if(wfStep.SetPercentComplete)
          {
            def.PercentComplete = (byte)wfStep.PercentComplete;
          }
          if(wfStep.SetCompletionDate)
          {
            switch(wfStep.CompletionDate)
            {
              case CompletionDateTypes.ClearDate:
                def.DateFixed = OnTimeConstants.MinValidDate;
                break;
              case CompletionDateTypes.SetDate: 
                def.DateFixed = DateTime.Now;
                break;
            }
          }
          if(wfStep.ReassignItem)
          {
            // A ReassignUserId of -1 means "assign to the current user". Their id is taken from
            // the thread principal's name, as in LoadControl.
            if(wfStep.ReassignUserId == -1)
            {
              def.AssignedToId = Int32.Parse(System.Threading.Thread.CurrentPrincipal.Identity.Name);
            }
            else
            {
              def.AssignedToId = wfStep.ReassignUserId;
            }
          }

          try
          {
            // RecordNotUpdatedException is shown as a "record changed" message. No refresh happens
            // in that case, so the list keeps its current rows.
            defects.UpdateDefect(def, AuditSources.VSNetUpdate, false);
            RefreshData();
            RefreshControls();
          }
          catch(RecordNotUpdatedException)
          {
            MessageBox.Show(_rm.GetString("recordChangedMessage"),
              _rm.GetString("recordChanged"));
          }
        }
      }
    }

    /// <summary>
    /// The feature counterpart of PerformDefectWorkflowActions. Features only offer Description and
    /// Notes as forced single-field edits.
    /// </summary>
    private void PerformFeatureWorkflowActions(int featureId, WorkflowStep wfStep)
    {
      Features features = new Features();
      Feature ftr = features.GetByFeatureId(featureId);

      if(ftr != null)
      {
        if(wfStep.ForceEdit && wfStep.EditType == ForceEditTypes.Modal)
        {
          if(_currentUser.Permissions.HasProjectFeatureAccess((int)_selectedItem["ProjectId"], SecuredProjectFeatures.EditFeatures))
          {
            AddEditFeatureForm featureForm = new AddEditFeatureForm(ftr.FeatureId, wfStep.WorkflowStepId);
            featureForm.CurrentUser = _currentUser;
            if(featureForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
              RefreshData();
              RefreshControls();
            }
          }
          else
          {
            MessageBox.Show(_rm.GetString("permissionDeniedMessage"),
              _rm.GetString("permissionDenied"));
          }
        }
        else
        {
          if(wfStep.ForceEdit)
          {
            SingleInputHTMLForm inputForm = new SingleInputHTMLForm();
            inputForm.CurrentUser = _currentUser;
            switch(wfStep.EditType)
            {
              case ForceEditTypes.Description:
                inputForm.Title = _rm.GetString("featureDescription");
                inputForm.HeaderLabel = String.Format(_rm.GetString("editFeatureDescription"), ftr.FeatureId);
                inputForm.DefaultHtml = ftr.Description;
                if(inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                  ftr.Description = inputForm.ReturnValue;
                }
                else
                {
                  return;
                }
                break;
              case ForceEditTypes.Notes:
                inputForm.Title = _rm.GetString("featureNotes");
                inputForm.HeaderLabel = String.Format(_rm.GetString("editFeatureNotes"), ftr.FeatureId);
                inputForm.DefaultHtml = ftr.Notes;
                if(inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                  ftr.Notes = inputForm.ReturnValue;
                }
                else
                {
                  return;
                }
                break;
            }
          }

          ftr.WorkflowStepId = wfStep.WorkflowStepId;
          if(wfStep.SetStatus)
          {
            ftr.StatusTypeId = wfStep.StatusTypeId;
          }
          if(wfStep.SetPercentComplete)
          {
            ftr.PercentComplete = (byte)wfStep.PercentComplete;
          }
          if(wfStep.SetCompletionDate)
          {
            switch(wfStep.CompletionDate)
            {
              case CompletionDateTypes.ClearDate:
                ftr.CompletionDate = OnTimeConstants.MinValidDate;
                break;
              case CompletionDateTypes.SetDate: 
                ftr.CompletionDate = DateTime.Now;
                break;
            }
          }
          if(wfStep.ReassignItem)
          {
            if(wfStep.ReassignUserId == -1)
            {
              ftr.AssignedToId = Int32.Parse(System.Threading.Thread.CurrentPrincipal.Identity.Name);
            }
            else
            {
              ftr.AssignedToId = wfStep.ReassignUserId;
            }
          }

          try
          {
            features.UpdateFeature(ftr, AuditSources.VSNetUpdate, false);
            RefreshData();
            RefreshControls();
          }
          catch(RecordNotUpdatedException)
          {
            MessageBox.Show(_rm.GetString("recordChangedMessage"),
              _rm.GetString("recordChanged"));
          }
        }
      }
    }

    private void toolBar_ButtonClick(object sender, TD.SandBar.ToolBarItemEventArgs e)
    {
      if(_currentUser != null)
      {
        GetGridSettings();
      }

      // After a database change, all caches and per-user state are dropped and threads and
      // datasets are disposed before loading again, because the old data came from the previous
      // connection.
      if(e.Item == manageDbButtonItem)
      {
        if(ManageDatabase())
        {
          Cache.ResetAll();
          GlobalSettings.ResetCache();
          _currentUser = null;
          _selectedItem = null;
          _selectedItemId = 0;
          MembersDispose();
          LoadControl();
        }
      }
      else if(e.Item == helpDropDownMenuItem)
      {
        helpDropDownMenuItem.Show();
      }
      else if(_currentUser != null)
      {
        if(e.Item == refreshButtonItem)
        {
          // Refresh clears the shared data cache first, so the reload reads from the database.
          Cache.ResetAll();
          RefreshData();
          RefreshControls();
        }
        else if(e.Item == workflowDropDownMenuItem)
        {
          workflowDropDownMenuItem.Show();
        }
        else if(e.Item == filtersDropDownMenuItem)
        {
          filtersDropDownMenuItem.Show();
        }
        else if(e.Item == addTaskButtonItem)
        {
          AddTask();
        }
        else if(e.Item == addDefectButtonItem)
        {
          AddDefect();
        }
        else if(e.Item == addFeatureButtonItem)
        {
          AddFeature();
        }
        else if(e.Item == deleteButtonItem)
        {
          DeleteItem();
        }
        else if(e.Item == editButtonItem)
        {
          EditItem();
        }
        else if(e.Item == searchButtonItem)
        {
          _currentUser.Settings.AddInSettings.SearchString = searchComboBoxItem.ComboBox.Text;
          FillSearch();
          FillItems();
        }
        else if(e.Item == clearSearchButtonItem)
        {
          _currentUser.Settings.AddInSettings.SearchString = "";
          FillSearch();
          FillItems();
        }
        else if(e.Item == manageProjectsButtonItem)
        {
          _currentUser.Settings.AddInSettings.ShowManageProjects = !_currentUser.Settings.AddInSettings.ShowManageProjects;
          RefreshSplitter();
        }
        else if(e.Item == usersButtonItem)
        {
          ManageUsers();
        }
        else if(e.Item == columnsButtonItem)
        {
          GetGridSettings();
          EditGridSettingsForm gridForm = new EditGridSettingsForm();
          gridForm.Settings = _gridSettings;
          if(gridForm.ShowDialog() == DialogResult.OK)
          {
            _currentUser.Settings.AddInSettings.ItemGridSettings = _gridSettings.GetSettings();
            PrepareGridColumns();
            FillItems();
          }
        }
        else if(e.Item == toggleQuickAddButtonItem)
        {
          _currentUser.Settings.AddInSettings.ShowQuickAdd = !_currentUser.Settings.AddInSettings.ShowQuickAdd;
          RefreshQuickAdd();
        }
        else if(e.Item == toggleCompletedTuttonItem)
        {
          // Completed tasks are filtered at load time as well as in the Select string, so toggling
          // needs a full reload.
          _currentUser.Settings.AddInSettings.ShowCompletedTasks = !_currentUser.Settings.AddInSettings.ShowCompletedTasks;
          RefreshShowCompleted();
          RefreshData();
          RefreshControls();
        }
      }
    }

    private void userGuideMenuButtonItem_Activate(object sender, System.EventArgs e)
    {
      try
      {
        if(File.Exists(Utils.GetWinAppPath() + OnTimeConstants.HelpFileVsNetUserGuide))
        {
          System.Diagnostics.Process.Start(Utils.GetWinAppPath() + OnTimeConstants.HelpFileVsNetUserGuide);
        }
      }
      catch{}
    }

    private void adminGuideMenuButtonItem_Activate(object sender, System.EventArgs e)
    {
      try
      {
        if(File.Exists(Utils.GetWinAppPath() + OnTimeConstants.HelpFileAdministratorGuide))
        {
          System.Diagnostics.Process.Start(Utils.GetWinAppPath() + OnTimeConstants.HelpFileAdministratorGuide);
        }
      }
      catch{}
    }

    private void aboutMenuButtonItem_Activate(object sender, System.EventArgs e)
    {
      About about = new About();
      about.ShowDialog();
    }

    /// <summary>
    /// The whole toolbar shares one tooltip, which is changed to the text of the item under the
    /// mouse. It is only set when the text differs, which avoids resetting the tooltip on every
    /// move.
    /// </summary>
    private void toolBar_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      foreach(ToolbarItemBase tb in toolBar.Items)
      {
        Rectangle r = tb.ButtonBounds;
        if(r.Contains(e.X, e.Y) && toolTip.GetToolTip(toolBar) != tb.ToolTipText)
        {
          toolTip.SetToolTip(toolBar, tb.ToolTipText);
        }
      }
    }

    private void projectsToolBar_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      foreach(ToolbarItemBase tb in projectsToolBar.Items)
      {
        Rectangle r = tb.ButtonBounds;
        if(r.Contains(e.X, e.Y) && toolTip.GetToolTip(projectsToolBar) != tb.ToolTipText)
        {
          toolTip.SetToolTip(projectsToolBar, tb.ToolTipText);
        }
      }
    }

    private void addinSplitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
    {
      if(_currentUser != null)
      {
        _currentUser.Settings.AddInSettings.ManageProjectsWidth = projectsGroupBox.Width;
      }
    }

    /// <summary>
    /// The prompt text acts as a placeholder. It is cleared on entry and put back when the box is
    /// left empty.
    /// </summary>
    private void taskNameTextBox_Enter(object sender, System.EventArgs e)
    {
      if(taskNameTextBox.Text == _rm.GetString("enterTask"))
      {
        taskNameTextBox.Text = "";
      }
    }

    private void taskNameTextBox_Leave(object sender, System.EventArgs e)
    {
      if(taskNameTextBox.Text == "")
      {
        taskNameTextBox.Text = _rm.GetString("enterTask");
        taskNameTextBox.SelectAll();
      }
    }

    private void taskNameTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
      {
        QuickAdd();
      }
    }

    private void categoryComboBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
      {
        QuickAdd();
      }
    }

    private void dueDateDateTimePicker_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
      {
        QuickAdd();
      }
    }

    /// <summary>
    /// Adds a private task for the current user in the selected project from the quick-add row. If
    /// the category text matches no list entry exactly, a new category owned by the user is
    /// created. An empty text leaves the category id at 0.
    /// </summary>
    private void QuickAdd()
    {
      Task task = new Task();
      task.AssignedToId = _currentUser.UserId;
      task.ProjectId = _currentUser.Settings.AddInSettings.SelectedProjectId;
      task.Name = taskNameTextBox.Text;
      task.TaskNumber = "";
      task.StartDate = DateTime.Now;
      if(dueDateDateTimePicker.Checked)
      {
        task.DueDate = dueDateDateTimePicker.Value;
      }
      else
      {
        task.DueDate = OnTimeConstants.MinValidDate;
      }
      task.CompletionDate = OnTimeConstants.MinValidDate;

      if(categoryComboBox.SelectedIndex >= 0)
      {
        task.CategoryTypeId = categoryComboBox.GetSelectedItemValue();
      }
      else
      {
        int catId = 0;
        string catText = categoryComboBox.Text;
        if(catText != "")
        {
          int resultIdx = categoryComboBox.FindStringExact(catText);
          if(resultIdx >= 0)
          {
            categoryComboBox.SelectedIndex = resultIdx;
            catId = categoryComboBox.GetSelectedItemValue();
          }
          else
          {
            CategoryTypes categoryTypes = new CategoryTypes();
            CategoryType category = new CategoryType();
            category.Name = catText;
            category.OwnerId = _currentUser.UserId;
            catId = categoryTypes.AddCategoryType(category);
            LoadCategories();
            categoryComboBox.SelectItemByValue(catId);
          }
        }
        task.CategoryTypeId = catId;
      }

      task.IsCompleted = false;
      task.IsPublic = false;

      Tasks tasks = new Tasks();
      tasks.AddTask(task);
      // TaskNumber can only be set after AddTask, because that is when TaskId is assigned. The
      // task is then saved a second time with its number.
      task.TaskNumber = task.TaskId.ToString();
      tasks.UpdateTask(task, true, false, null, false);

      ClearNewTask();
      RefreshData();
      RefreshControls();
    }

    private void ClearNewTask()
    {
      taskNameTextBox.Text = _rm.GetString("enterTask");
      taskNameTextBox.SelectAll();
      dueDateDateTimePicker.Checked = false;
    }

    #endregion

    #region IVsWindowPane Members

    /// <summary>
    /// Keeps the host's service provider and returns S_OK.
    /// </summary>
    int IVsWindowPane.SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider)
    {
      this.vsServiceProvider = serviceProvider;
      return 0;
    }

    /// <summary>
    /// Returns S_FALSE so the host handles every keystroke itself.
    /// </summary>
    int IVsWindowPane.TranslateAccelerator(MSG[] lpmsg)
    {
      return 1;
    }

    int IVsWindowPane.SaveViewState(Microsoft.VisualStudio.OLE.Interop.IStream pStream)
    {
      return 0;
    }

    int IVsWindowPane.LoadViewState(Microsoft.VisualStudio.OLE.Interop.IStream pStream)
    {
      return 0;
    }

    /// <summary>
    /// Reports a default size of 150 by 150 when the host passes a slot for it.
    /// </summary>
    int IVsWindowPane.GetDefaultSize(SIZE[] size)
    {
      if (size.Length >= 1)
      {
        size[0].cx = 150;
        size[0].cy = 150;            
      }

      return 0;
    }

    /// <summary>
    /// The host supplies the parent window. This control's own handle is reparented into it and
    /// returned as the pane.
    /// </summary>
    int IVsWindowPane.CreatePaneWindow(System.IntPtr hwndParent, int x, int y, int cx, int cy, out System.IntPtr hwnd)
    {
      Microsoft.VisualStudio.VSIP.NativeMethods.SetParent(this.Handle, hwndParent);
      hwnd = this.Handle;
      this.Size = new Size(cx - x, cy - y);
      return 0;
    }

    /// <summary>
    /// Settings are saved before threads and data are disposed, because saving reads the live grid
    /// and user state.
    /// </summary>
    int IVsWindowPane.ClosePane()
    {
      this.SaveSettings();
		  MembersDispose();

      return 0;
    }

    #endregion

    #region IVsWindowPane Properties

    public IVsWindowFrame Frame
    {
      get
      {
        return windowFrame;
      }
      set
      {
        windowFrame = value;
      }
    }

    #endregion

 }
}
