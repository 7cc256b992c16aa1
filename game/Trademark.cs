/*
 * One trademark: its word, its owning company, and optional platform and genre arrays;
 * TrademarkInfo.CheckViolation treats a null array as no restriction.
 */
using UnityEngine;

[System.Serializable]
public class Trademark
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public string word;
    public string company;
    public ePlatform[] platforms;
    public string[] genres;
	#endregion
	
	#region PUBLIC VARIABLES
	#endregion
	
	#region PROTECTED VARIABLES
	#endregion
	
	#region PRIVATE VARIABLES
	#endregion
	#endregion
	
	#region MONOBEHAVIOR FUNCTIONS
	#endregion
	
	#region HELPER FUNCTIONS
	#endregion
}
