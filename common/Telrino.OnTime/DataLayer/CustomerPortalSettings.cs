using System;
using System.Collections;
using System.Collections.Generic;

namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// One field a portal list offers: whether it is chosen, its position and, for the add lists, the
	/// value a new record gets ("0" for no list value, "True"/"False" for a check box, or text).
	/// </summary>
	public class FieldTemplate {
		private int _fieldId = 0;
		private bool _selected = false;
		private int _displayOrder = 0;
		private string _defaultValue = "";

		public int FieldId {
			get { return _fieldId; }
			set { _fieldId = value; }
		}

		public bool Selected {
			get { return _selected; }
			set { _selected = value; }
		}

		public int DisplayOrder {
			get { return _displayOrder; }
			set { _displayOrder = value; }
		}

		/// <summary>
		/// Never null: "" when no default is given.
		/// </summary>
		public string DefaultValue {
			get { return _defaultValue; }
			set { _defaultValue = value == null ? "" : value; }
		}
	}

	/// <summary>
	/// The six field lists of the portal. The view and edit lists hold the chosen fields in display
	/// order; the add lists hold every offered field, chosen or not, with its default value.
	/// </summary>
	public class AccessibleFields {
		private List<FieldTemplate> _viewDefectFields = new List<FieldTemplate>();
		private List<FieldTemplate> _editDefectFields = new List<FieldTemplate>();
		private List<FieldTemplate> _viewFeatureFields = new List<FieldTemplate>();
		private List<FieldTemplate> _editFeatureFields = new List<FieldTemplate>();
		private ArrayList _addDefectFields = new ArrayList();
		private ArrayList _addFeatureFields = new ArrayList();

		public List<FieldTemplate> ViewDefectFields {
			get { return _viewDefectFields; }
		}

		public List<FieldTemplate> EditDefectFields {
			get { return _editDefectFields; }
		}

		public List<FieldTemplate> ViewFeatureFields {
			get { return _viewFeatureFields; }
		}

		public List<FieldTemplate> EditFeatureFields {
			get { return _editFeatureFields; }
		}

		/// <summary>
		/// An ArrayList of FieldTemplate; null is kept as an empty list.
		/// </summary>
		public ArrayList AddDefectFields {
			get { return _addDefectFields; }
			set { _addDefectFields = value == null ? new ArrayList() : value; }
		}

		/// <summary>
		/// An ArrayList of FieldTemplate; null is kept as an empty list.
		/// </summary>
		public ArrayList AddFeatureFields {
			get { return _addFeatureFields; }
			set { _addFeatureFields = value == null ? new ArrayList() : value; }
		}

		/// <summary>
		/// The list stored under this name in customerportalfields.listname.
		/// </summary>
		internal IList GetList( string name ) {
			switch( name ) {
				case "ViewDefectFields": return _viewDefectFields;
				case "AddDefectFields": return _addDefectFields;
				case "EditDefectFields": return _editDefectFields;
				case "ViewFeatureFields": return _viewFeatureFields;
				case "AddFeatureFields": return _addFeatureFields;
				case "EditFeatureFields": return _editFeatureFields;
				default: return null;
			}
		}

		internal static readonly string[] ListNames = new string[] { "ViewDefectFields", "AddDefectFields", "EditDefectFields", "ViewFeatureFields", "AddFeatureFields", "EditFeatureFields" };
	}

	/// <summary>
	/// The settings of the customer portal (one set per installation), kept by
	/// CustomerPortalSettingsHandler. Attachment and edit settings are bit masks: attachments
	/// 1 view, 2 add to own, 4 add to public; edits 1 own, 2 public, 4 sign-in required.
	/// </summary>
	public class CustomerPortalSettings {
		private AccessibleFields _accessibleFields = new AccessibleFields();

		public CustomerPortalSettings() {
			AllowViewDefects = false;
			RequireViewDefectsAuthentication = false;
			AllowAddDefects = false;
			RequireAddDefectsAuthentication = false;
			AllowViewFeatures = false;
			RequireViewFeaturesAuthentication = false;
			AllowAddFeatures = false;
			RequireAddFeaturesAuthentication = false;
			AllowSelfRegistration = false;
			RequireRegistrationApproval = false;
			SendApprovalEmail = false;
			NotificationEmailSubject = "";
			NotificationEmailMessage = "";
			FromEmailAddress = "";
			CustomerPortalBaseUrl = "";
			RegistrationApprovalEmailSubject = "";
			RegistrationApprovalEmailMessage = "";
			ForgotPasswordEmailSubject = "";
			ForgotPasswordEmailMessage = "";
		}

		#region Defects
		public bool AllowViewDefects { get; set; }
		public bool RequireViewDefectsAuthentication { get; set; }
		public bool AllowAddDefects { get; set; }
		public bool RequireAddDefectsAuthentication { get; set; }
		/// <summary>0 = no filter.</summary>
		public int ViewDefectsFilterId { get; set; }
		/// <summary>0 = all projects.</summary>
		public int AddDefectsParentProjectId { get; set; }
		public int DefectAttachmentSettings { get; set; }
		public int DefectEditSettings { get; set; }
		#endregion

		#region Features
		public bool AllowViewFeatures { get; set; }
		public bool RequireViewFeaturesAuthentication { get; set; }
		public bool AllowAddFeatures { get; set; }
		public bool RequireAddFeaturesAuthentication { get; set; }
		public int ViewFeaturesFilterId { get; set; }
		public int AddFeaturesParentProjectId { get; set; }
		public int FeatureAttachmentSettings { get; set; }
		public int FeatureEditSettings { get; set; }
		#endregion

		#region General
		public bool AllowSelfRegistration { get; set; }
		public bool RequireRegistrationApproval { get; set; }
		public bool SendApprovalEmail { get; set; }
		public string NotificationEmailSubject { get; set; }
		public string NotificationEmailMessage { get; set; }
		public string FromEmailAddress { get; set; }
		public string CustomerPortalBaseUrl { get; set; }
		public string RegistrationApprovalEmailSubject { get; set; }
		/// <summary>[email] and [password] are replaced with the contact's.</summary>
		public string RegistrationApprovalEmailMessage { get; set; }
		public string ForgotPasswordEmailSubject { get; set; }
		public string ForgotPasswordEmailMessage { get; set; }
		#endregion

		public AccessibleFields AccessibleFields {
			get { return _accessibleFields; }
		}
	}
}
