/*
 * Shows the database's schema version beside the version the program needs and, on request, runs
 * the database's own upgrade. The caller sets Database before showing the form. Load then reads
 * the version, and any failure there, including an unset Database, shows the reason and disables
 * Upgrade. A click on Upgrade runs Upgrade, and only its success ends the dialog with Yes. A
 * failure leaves the message on screen and the dialog open, so the user can try again or cancel.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;

namespace Telrino.OnTimeConfiguration {
	/// <summary>
	/// Brings the given database from its version to the current one (a database without the
	/// schema is version 0). It shows both versions, runs the upgrade when asked, and returns
	/// Yes once the database is current; Cancel leaves it as it was.
	/// </summary>
	public class UpgradeDbWizard : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button upgradeButton;
		private System.Windows.Forms.Button cancelButton;

		private System.ComponentModel.Container components = null;
		private ResourceManager _rm;
		private OnTimeDatabase _database;

		#endregion

		#region Constructor / Destructor

		public UpgradeDbWizard() {
			InitializeComponent();
			_rm = ConfigurationResources.Manager;
			Utils.LocalizeControls( this, _rm, "res_" );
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
		/// The database to upgrade.
		/// </summary>
		public OnTimeDatabase Database {
			set { _database = value; }
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.messageLabel = new System.Windows.Forms.Label();
			this.upgradeButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(344, 72);
			this.messageLabel.Text = "";
			// 
			// upgradeButton
			// 
			this.upgradeButton.Location = new System.Drawing.Point(200, 92);
			this.upgradeButton.Name = "upgradeButton";
			this.upgradeButton.Size = new System.Drawing.Size(75, 23);
			this.upgradeButton.TabIndex = 0;
			this.upgradeButton.Text = "res_upgrade_Upgrade";
			this.upgradeButton.Click += new System.EventHandler(this.upgradeButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(281, 92);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "res_upgrade_Cancel";
			// 
			// UpgradeDbWizard
			// 
			this.AcceptButton = this.upgradeButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(368, 127);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.upgradeButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpgradeDbWizard";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "res_upgrade_Title";
			this.Load += new System.EventHandler(this.UpgradeDbWizard_Load);
			this.ResumeLayout(false);
		}

		#endregion

		#region Control Events

		private void UpgradeDbWizard_Load( object sender, System.EventArgs e ) {
			try {
				// The intro text is formatted with the database's version first and the required
				// version second.
				messageLabel.Text = String.Format( _rm.GetString( "upgrade_Intro" ), _database.GetDatabaseVersion(), OnTimeConstants.CurrentDBVersion );
			}
			catch( Exception ex ) {
				messageLabel.Text = String.Format( _rm.GetString( "upgrade_UnknownVersion" ), ex.Message );
				upgradeButton.Enabled = false;
			}
		}

		private void upgradeButton_Click( object sender, System.EventArgs e ) {
			if( Upgrade() ) {
				// Setting DialogResult closes the modal dialog; a failed upgrade leaves it open.
				this.DialogResult = DialogResult.Yes;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs the upgrade; on failure the reason is shown and false returned.
		/// </summary>
		internal bool Upgrade() {
			Cursor = Cursors.WaitCursor;
			try {
				_database.UpgradeDatabase();
				return true;
			}
			catch( Exception ex ) {
				messageLabel.Text = String.Format( _rm.GetString( "upgrade_Error" ), ex.Message );
				return false;
			}
			finally {
				// Runs after either return, so the cursor is restored on success and on failure
				// alike.
				Cursor = Cursors.Default;
			}
		}

		#endregion
	}
}
