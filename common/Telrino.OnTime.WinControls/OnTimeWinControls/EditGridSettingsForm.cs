/*
 * Lists the grid's column settings in sorted order in a checked list, each item holding the
 * ColumnSetting itself and its header text. Up and Down reorder items and keep their ticks. Only
 * OK runs ApplyChoice, which writes list positions and ticks straight into those same
 * ColumnSetting objects. Settings must be set, with a non-null value, before the dialog is shown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// Chooses the item grid's columns: a tick shows a column, Up and Down move it. OK writes the
	/// choice into Settings (visibility and display order) and returns OK; Cancel leaves Settings
	/// as it was.
	/// </summary>
	public class EditGridSettingsForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.CheckedListBox columnsListBox;
		private System.Windows.Forms.Button upButton;
		private System.Windows.Forms.Button downButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		private AddInItemGridSettings _settings = null;

		/// <summary>
		/// A list entry: the setting it edits, and the text that ToString hands the list box to
		/// display.
		/// </summary>
		private class ColumnItem {
			public ColumnSetting Setting;
			public string Text;

			public override string ToString() {
				return Text;
			}
		}

		#endregion

		#region Constructor / Destructor

		public EditGridSettingsForm() {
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
		/// The grid settings edited; the list shows their columns in display order.
		/// </summary>
		public AddInItemGridSettings Settings {
			get { return _settings; }
			set {
				_settings = value;
				// Sorting a copy leaves the order of value.ColumnSettings itself untouched.
				ArrayList sorted = new ArrayList( value.ColumnSettings );
				sorted.Sort();
				ResourceManager rm = DataTools.GetResourceManager();
				columnsListBox.Items.Clear();
				foreach( ColumnSetting cs in sorted ) {
					ColumnItem item = new ColumnItem();
					item.Setting = cs;
					// A resource header falls back to its key when the lookup returns null.
					item.Text = cs.HeaderNameIsResource ? ( rm.GetString( cs.HeaderName ) ?? cs.HeaderName ) : cs.HeaderName;
					columnsListBox.Items.Add( item, cs.IsVisible );
				}
			}
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.columnsListBox = new System.Windows.Forms.CheckedListBox();
			this.upButton = new System.Windows.Forms.Button();
			this.downButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// columnsListBox
			// 
			this.columnsListBox.CheckOnClick = true;
			this.columnsListBox.Location = new System.Drawing.Point(12, 12);
			this.columnsListBox.Name = "columnsListBox";
			this.columnsListBox.Size = new System.Drawing.Size(220, 274);
			this.columnsListBox.TabIndex = 0;
			// 
			// upButton
			// 
			this.upButton.Location = new System.Drawing.Point(240, 12);
			this.upButton.Name = "upButton";
			this.upButton.Size = new System.Drawing.Size(75, 23);
			this.upButton.TabIndex = 1;
			this.upButton.Text = "res_grid_Up";
			this.upButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// downButton
			// 
			this.downButton.Location = new System.Drawing.Point(240, 41);
			this.downButton.Name = "downButton";
			this.downButton.Size = new System.Drawing.Size(75, 23);
			this.downButton.TabIndex = 2;
			this.downButton.Text = "res_grid_Down";
			this.downButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(240, 234);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "res_dialog_OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(240, 263);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "res_dialog_Cancel";
			// 
			// EditGridSettingsForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(327, 298);
			this.Controls.Add(this.columnsListBox);
			this.Controls.Add(this.upButton);
			this.Controls.Add(this.downButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditGridSettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "res_grid_Title";
			this.ResumeLayout(false);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Moves the selected column by offset places.
		/// </summary>
		private void MoveSelected( int offset ) {
			int index = columnsListBox.SelectedIndex;
			int target = index + offset;
			if( index < 0 || target < 0 || target >= columnsListBox.Items.Count ) {
				return;
			}
			// The tick is read before removal because the removed item loses it; reselecting keeps
			// repeated clicks moving the same column. With three items and the middle one
			// selected, Down removes it at 1 and inserts it at 2, the end.
			object item = columnsListBox.Items[index];
			bool isChecked = columnsListBox.GetItemChecked( index );
			columnsListBox.Items.RemoveAt( index );
			columnsListBox.Items.Insert( target, item );
			columnsListBox.SetItemChecked( target, isChecked );
			columnsListBox.SelectedIndex = target;
		}

		private void upButton_Click( object sender, System.EventArgs e ) {
			MoveSelected( -1 );
		}

		private void downButton_Click( object sender, System.EventArgs e ) {
			MoveSelected( 1 );
		}

		/// <summary>
		/// The list's order becomes the display order, its ticks the visibility.
		/// </summary>
		internal void ApplyChoice() {
			for( int i = 0; i < columnsListBox.Items.Count; i++ ) {
				ColumnSetting cs = ( (ColumnItem)columnsListBox.Items[i] ).Setting;
				// Orders become 0 to n-1 with no gaps, whatever they were before, so a column
				// moved to the top gets 0.
				cs.DisplayOrder = i;
				cs.IsVisible = columnsListBox.GetItemChecked( i );
			}
		}

		private void okButton_Click( object sender, System.EventArgs e ) {
			ApplyChoice();
			// OK has no DialogResult of its own, so it is set here after the choice is applied.
			this.DialogResult = DialogResult.OK;
		}

		#endregion
	}
}
