using UnityEngine;

public class SnapToEdge : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
    public bool bRelative;
	#endregion
	
	#region PUBLIC VARIABLES
	#endregion
	
	#region PRIVATE VARIABLES
    float distanceFromEdge;
	#endregion
	#endregion
	
	// Use this for initialization
	void Start () 
    {
        Snap();
	}

    public void Snap()
    {
    }
	
	#region HELPER FUNCTIONS
	#endregion
}
