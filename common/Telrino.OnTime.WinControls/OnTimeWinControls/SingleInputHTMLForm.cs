/*
 * Shows a fixed-size dialog with a header line over a multi-line text box. A caller sets Title,
 * HeaderLabel and DefaultHtml before showing it and, when it returns OK, reads ReturnValue, the
 * box's text as it stands. OK and Cancel close it through their DialogResult, and Escape acts as
 * Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// Asks for one HTML text (e.g. a defect's notes for a workflow step): the text is edited as
	/// it is stored, and OK hands it back in ReturnValue.
	/// </summary>
	public class SingleInputHTMLForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.Label headerLabel;
		private System.Windows.Forms.TextBox htmlTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		private User _currentUser = null;

		#endregion

		#region Constructor / Destructor

		public SingleInputHTMLForm() {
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
		/// The user editing.
		/// </summary>
		public User CurrentUser {
			get { return _currentUser; }
			set { _currentUser = value; }
		}

		/// <summary>
		/// The dialog's title.
		/// </summary>
		public string Title {
			get { return this.Text; }
			set { this.Text = value; }
		}

		/// <summary>
		/// The line above the text.
		/// </summary>
		public string HeaderLabel {
			get { return headerLabel.Text; }
			set { headerLabel.Text = value; }
		}

		/// <summary>
		/// The text the dialog starts with.
		/// </summary>
		public string DefaultHtml {
			// A null start text is stored as empty.
			set { htmlTextBox.Text = value == null ? "" : value; }
		}

		/// <summary>
		/// The text as edited.
		/// </summary>
		public string ReturnValue {
			// The text is handed back as typed, with no check that it is valid HTML.
			get { return htmlTextBox.Text; }
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.headerLabel = new System.Windows.Forms.Label();
			this.htmlTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// headerLabel
			// 
			this.headerLabel.Location = new System.Drawing.Point(12, 9);
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(460, 18);
			// 
			// htmlTextBox
			// 
			this.htmlTextBox.Location = new System.Drawing.Point(12, 30);
			this.htmlTextBox.Multiline = true;
			this.htmlTextBox.Name = "htmlTextBox";
			this.htmlTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.htmlTextBox.Size = new System.Drawing.Size(460, 200);
			this.htmlTextBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(316, 240);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "res_dialog_OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(397, 240);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "res_dialog_Cancel";
			// 
			// SingleInputHTMLForm
			// 
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(484, 275);
			this.Controls.Add(this.headerLabel);
			this.Controls.Add(this.htmlTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SingleInputHTMLForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
