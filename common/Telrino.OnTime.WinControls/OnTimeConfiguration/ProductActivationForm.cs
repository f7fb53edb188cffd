// The activation dialog works as a licence stand-in: no key format can be had here, so every key
// entered is refused and nothing is written into the settings (see README, stubs).
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Telrino.Common.Utilities;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;

namespace Telrino.OnTimeConfiguration {
	/// <summary>
	/// Takes an activation key for one product. A key that activates the product would be kept
	/// in the settings, which the caller saves after OK; every key is refused, so the dialog only
	/// ends with Cancel.
	/// </summary>
	public class ProductActivationForm : System.Windows.Forms.Form {

		#region Private Members

		private System.Windows.Forms.Label productLabel;
		private System.Windows.Forms.Label keyLabel;
		private System.Windows.Forms.TextBox keyTextBox;
		private System.Windows.Forms.Button activateButton;
		private System.Windows.Forms.Button cancelButton;

		private System.ComponentModel.Container components = null;
		private ResourceManager _rm;
		private AppSettings _settings;
		private ValidProducts _product;

		#endregion

		#region Constructor / Destructor

		public ProductActivationForm() {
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
		/// The settings an accepted key would be kept in.
		/// </summary>
		public AppSettings Settings {
			set { _settings = value; }
		}

		public ValidProducts ProductToActivate {
			set {
				_product = value;
				productLabel.Text = String.Format( _rm.GetString( "activation_Product" ), _rm.GetString( "product_" + value ) );
			}
		}

		#endregion

		#region Designer Generated Code

		private void InitializeComponent() {
			this.productLabel = new System.Windows.Forms.Label();
			this.keyLabel = new System.Windows.Forms.Label();
			this.keyTextBox = new System.Windows.Forms.TextBox();
			this.activateButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// productLabel
			// 
			this.productLabel.Location = new System.Drawing.Point(12, 12);
			this.productLabel.Name = "productLabel";
			this.productLabel.Size = new System.Drawing.Size(320, 16);
			this.productLabel.Text = "";
			// 
			// keyLabel
			// 
			this.keyLabel.Location = new System.Drawing.Point(12, 39);
			this.keyLabel.Name = "keyLabel";
			this.keyLabel.Size = new System.Drawing.Size(100, 16);
			this.keyLabel.Text = "res_activation_Key";
			// 
			// keyTextBox
			// 
			this.keyTextBox.Location = new System.Drawing.Point(116, 36);
			this.keyTextBox.Name = "keyTextBox";
			this.keyTextBox.Size = new System.Drawing.Size(216, 20);
			this.keyTextBox.TabIndex = 0;
			this.keyTextBox.Text = "";
			// 
			// activateButton
			// 
			this.activateButton.Location = new System.Drawing.Point(176, 70);
			this.activateButton.Name = "activateButton";
			this.activateButton.Size = new System.Drawing.Size(75, 23);
			this.activateButton.TabIndex = 1;
			this.activateButton.Text = "res_activation_Activate";
			this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(257, 70);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "res_activation_Cancel";
			// 
			// ProductActivationForm
			// 
			this.AcceptButton = this.activateButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(344, 105);
			this.Controls.Add(this.productLabel);
			this.Controls.Add(this.keyLabel);
			this.Controls.Add(this.keyTextBox);
			this.Controls.Add(this.activateButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProductActivationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "res_activation_Title";
			this.ResumeLayout(false);
		}

		#endregion

		#region Control Events

		private void activateButton_Click( object sender, System.EventArgs e ) {
			if( Activate( keyTextBox.Text ) ) {
				this.DialogResult = DialogResult.OK;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Checks the key for the product. As a licence stand-in it refuses every key: it says so
		/// and returns false, leaving the settings unchanged.
		/// </summary>
		internal bool Activate( string key ) {
			MessageBox.Show( String.Format( _rm.GetString( "activation_Invalid" ), _rm.GetString( "product_" + _product ) ), _rm.GetString( "activation_Title" ) );
			return false;
		}

		#endregion
	}
}
