/*
 * Lays out the shared fields and runs a fixed order on Load. It fills the project list from what
 * CurrentUser may see, selects DefaultProjectId, then calls the subclass's LoadItem, which may
 * overwrite the fields and project with a stored item's. A false LoadItem reports the item missing
 * and ends the dialog with Cancel. OK demands a non-blank name and calls SaveItem; a
 * RecordNotUpdatedException keeps the dialog open, and other exceptions from SaveItem are not
 * caught here.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// The edit dialog the defect, feature and task dialogs share: name, project, description and
	/// notes. A subclass reads its item in LoadItem and stores it in SaveItem; OK stores and
	/// returns OK, a failed store keeps the dialog open.
	/// </summary>
	public class ItemEditForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.Label nameLabel;
		/// <summary>
		/// Protected so subclasses fill these in LoadItem and read them in SaveItem.
		/// </summary>
		protected System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.Label projectLabel;
		protected System.Windows.Forms.ComboBox projectComboBox;
		protected System.Windows.Forms.Label descriptionLabel;
		protected System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.Label notesLabel;
		protected System.Windows.Forms.TextBox notesTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		private User _currentUser = null;
		private int _defaultProjectId = 0;

		private class ProjectItem {
			public int ProjectId;
			public string Text;

			public override string ToString() {
				return Text;
			}
		}

		#endregion

		#region Constructor / Destructor

		public ItemEditForm() {
			InitializeComponent();
			Utils.LocalizeControls( this, DialogResources.Manager, "res_" );
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Properties

		/// <summary>
		/// The signed-in user; the projects offered are those the user sees.
		/// </summary>
		public User CurrentUser {
			get { return _currentUser; }
			set { _currentUser = value; }
		}

		/// <summary>
		/// The project a new item starts in (0 = none chosen).
		/// </summary>
		public int DefaultProjectId {
			get { return _defaultProjectId; }
			set { _defaultProjectId = value; }
		}

		/// <summary>
		/// The chosen project's id; 0 when none is chosen.
		/// </summary>
		protected int SelectedProjectId {
			get {
				ProjectItem item = projectComboBox.SelectedItem as ProjectItem;
				return item != null ? item.ProjectId : 0;
			}
			set {
				// Each match is selected in turn. An id with no entry leaves the selection as it
				// was, which after the list is cleared means none.
				foreach( ProjectItem item in projectComboBox.Items ) {
					if( item.ProjectId == value ) {
						projectComboBox.SelectedItem = item;
					}
				}
			}
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.nameLabel = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.projectLabel = new System.Windows.Forms.Label();
			this.projectComboBox = new System.Windows.Forms.ComboBox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			this.notesLabel = new System.Windows.Forms.Label();
			this.notesTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(12, 15);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(80, 16);
			this.nameLabel.Text = "res_item_Name";
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(96, 12);
			this.nameTextBox.MaxLength = 255;
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(380, 20);
			this.nameTextBox.TabIndex = 0;
			// 
			// projectLabel
			// 
			this.projectLabel.Location = new System.Drawing.Point(12, 41);
			this.projectLabel.Name = "projectLabel";
			this.projectLabel.Size = new System.Drawing.Size(80, 16);
			this.projectLabel.Text = "res_item_Project";
			// 
			// projectComboBox
			// 
			this.projectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.projectComboBox.Location = new System.Drawing.Point(96, 38);
			this.projectComboBox.Name = "projectComboBox";
			this.projectComboBox.Size = new System.Drawing.Size(380, 21);
			this.projectComboBox.TabIndex = 1;
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Location = new System.Drawing.Point(12, 68);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(80, 16);
			this.descriptionLabel.Text = "res_item_Description";
			// 
			// descriptionTextBox
			// 
			this.descriptionTextBox.Location = new System.Drawing.Point(96, 65);
			this.descriptionTextBox.Multiline = true;
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.descriptionTextBox.Size = new System.Drawing.Size(380, 90);
			this.descriptionTextBox.TabIndex = 2;
			// 
			// notesLabel
			// 
			this.notesLabel.Location = new System.Drawing.Point(12, 164);
			this.notesLabel.Name = "notesLabel";
			this.notesLabel.Size = new System.Drawing.Size(80, 16);
			this.notesLabel.Text = "res_item_Notes";
			// 
			// notesTextBox
			// 
			this.notesTextBox.Location = new System.Drawing.Point(96, 161);
			this.notesTextBox.Multiline = true;
			this.notesTextBox.Name = "notesTextBox";
			this.notesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.notesTextBox.Size = new System.Drawing.Size(380, 90);
			this.notesTextBox.TabIndex = 3;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(320, 262);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "res_dialog_OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(401, 262);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "res_dialog_Cancel";
			// 
			// ItemEditForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(490, 297);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.projectLabel);
			this.Controls.Add(this.projectComboBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.notesLabel);
			this.Controls.Add(this.notesTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ItemEditForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.ItemEditForm_Load);
			this.ResumeLayout(false);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Fills the fields of the item (or of a new one); false when the item is gone.
		/// </summary>
		protected virtual bool LoadItem() {
			return true;
		}

		/// <summary>
		/// Stores the fields.
		/// </summary>
		protected virtual void SaveItem() {
		}

		/// <summary>
		/// Loads the projects the user sees (top level first, sub-projects indented), then the item.
		/// </summary>
		private void ItemEditForm_Load( object sender, System.EventArgs e ) {
			projectComboBox.Items.Clear();
			// Without a user the list stays empty, and SelectedProjectId then reads 0.
			if( _currentUser != null ) {
				DataTable projects = new Projects().GetVisibleProjects( _currentUser.Permissions ).Tables[0];
				AddProjects( projects, 0, "" );
			}
			SelectedProjectId = _defaultProjectId;
			if( !LoadItem() ) {
				MessageBox.Show( this, DialogResources.Manager.GetString( "item_NotFound" ), this.Text );
				this.DialogResult = DialogResult.Cancel;
			}
		}

		private void AddProjects( DataTable projects, int parentId, string indent ) {
			// Takes the rows whose ParentId equals parentId, sorted by name, each followed at once
			// by its own children two spaces deeper; top-level rows are the ones with ParentId 0.
			// For a project A (id 5) with a child B, the list reads "A" then "  B".
			foreach( DataRow dr in projects.Select( "ParentId = " + parentId, "Name" ) ) {
				ProjectItem item = new ProjectItem();
				item.ProjectId = (int)dr["ProjectId"];
				item.Text = indent + dr["Name"].ToString();
				projectComboBox.Items.Add( item );
				AddProjects( projects, item.ProjectId, indent + "  " );
			}
		}

		private void okButton_Click( object sender, System.EventArgs e ) {
			// Trimming makes a name of spaces only count as blank, and the dialog stays open.
			if( nameTextBox.Text.Trim() == "" ) {
				MessageBox.Show( this, DialogResources.Manager.GetString( "item_NameRequired" ), this.Text );
				return;
			}
			try {
				SaveItem();
			}
			catch( RecordNotUpdatedException ) {
				MessageBox.Show( this, DialogResources.Manager.GetString( "item_Changed" ), this.Text );
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		#endregion
	}
}
