namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Kinds of saved filters; the values are the codes stored in filters.filtertype. The lower-case
	/// names are the same values under the spelling part of the code uses.
	/// </summary>
	public enum FilterTypes {
		Defect = 1,
		Feature = 2,
		Task = 3,
		CustomerPortalFeatures = 4,
		defect = Defect
	}

	/// <summary>
	/// Record types of the fields table (fields.recordtype).
	/// </summary>
	public enum FieldRecordTypes {
		Defect = 1,
		Feature = 2,
		Task = 3,
		defect = Defect
	}

	/// <summary>
	/// Record types a workflow step belongs to (workflowsteps.workflowsteptype).
	/// </summary>
	public enum WorkflowStepTypes {
		Defect = 1,
		Feature = 2
	}

	/// <summary>
	/// What a workflow step makes the user edit before it runs.
	/// </summary>
	public enum ForceEditTypes {
		None = 0,
		Modal = 1,
		Description = 2,
		Notes = 3,
		ReproduceSteps = 4,
		Resolution = 5
	}

	/// <summary>
	/// What a workflow step does with the item's completion date.
	/// </summary>
	public enum CompletionDateTypes {
		NoChange = 0,
		ClearDate = 1,
		SetDate = 2
	}

	/// <summary>
	/// Status of a customer contact (customercontacts.status): self-registered contacts start as New.
	/// </summary>
	public enum CustomerContactStatus {
		New = 0,
		Approved = 1,
		Rejected = 2
	}

	/// <summary>
	/// The customer status filter of the admin site; value for value the same as CustomerContactStatus.
	/// </summary>
	public enum CustomerPortalStatus {
		New = (int)CustomerContactStatus.New,
		Approved = (int)CustomerContactStatus.Approved,
		Rejected = (int)CustomerContactStatus.Rejected
	}
}
