namespace Telrino.OnTime.DataLayer {
	/// <summary>
	/// Rights that hold per project. The numbers are stored in userprojectpermissions.feature.
	/// </summary>
	public enum SecuredProjectFeatures {
		ViewDefects = 1,
		AddDefects = 2,
		EditDefects = 3,
		DeleteDefects = 4,
		RunWorkflow = 5,
		ViewFeatures = 6,
		AddFeatures = 7,
		EditFeatures = 8,
		DeleteFeatures = 9,
		RunFeatureWorkflow = 10,
		AddProject = 11,
		EditProject = 12,
		DeleteProject = 13
	}
}
