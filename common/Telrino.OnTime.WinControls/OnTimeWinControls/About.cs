/*
 * Shows a fixed product name and the version of the assembly that holds this form, formatted into
 * the about_Version text. OK is both the accept and the cancel button, so Enter and Esc both close
 * the dialog with OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Telrino.Common.Utilities;

namespace Telrino.OnTimeWinControls {
	/// <summary>
	/// Names the program and its version.
	/// </summary>
	public class About : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.Label productLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Button okButton;
		private System.ComponentModel.Container components = null;

		#endregion

		#region Constructor / Destructor

		public About() {
			InitializeComponent();
			Utils.LocalizeControls( this, DialogResources.Manager, "res_" );
			// The version comes from the assembly containing About, not from the running
			// executable.
			Assembly program = typeof(About).Assembly;
			versionLabel.Text = String.Format( DialogResources.Manager.GetString( "about_Version" ), Utils.GetAssemblyVersion( program ) );
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.productLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// productLabel
			// 
			this.productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.productLabel.Location = new System.Drawing.Point(12, 12);
			this.productLabel.Name = "productLabel";
			this.productLabel.Size = new System.Drawing.Size(300, 22);
			this.productLabel.Text = "res_about_Product";
			// 
			// versionLabel
			// 
			this.versionLabel.Location = new System.Drawing.Point(12, 40);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(300, 18);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(237, 70);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "res_dialog_OK";
			// 
			// About
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(324, 105);
			this.Controls.Add(this.productLabel);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "res_about_Title";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
