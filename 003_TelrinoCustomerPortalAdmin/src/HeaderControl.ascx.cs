namespace Telrino.CustomerPortalAdmin {
    #region Namespace Dependencies
    using System;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    #endregion

    /// <summary>
    /// Header user control that only wires up an empty Load handler.
    /// </summary>
    public abstract class HeaderControl : BaseControl {

        #region Event Handlers
        #region Page_Load
        private void Page_Load( object sender, System.EventArgs e ) {
        }
        #endregion

        #region OnInit
        /// <summary>
        /// InitializeComponent must run before base.OnInit so that the Load handler is attached
        /// before the page raises Load.
        /// </summary>
        override protected void OnInit( System.EventArgs e )
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();			
            base.OnInit(e);
            
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {    
            this.Load += new System.EventHandler( this.Page_Load );
        }
        #endregion
        #endregion

    }
}
