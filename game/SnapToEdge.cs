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

    // The world is in pixels with the screen centred on the origin
    public void Snap()
    {
        float halfWidth = Screen.width / 2.0f;
        float distance = bRelative ? distanceFromEdge * Screen.width : distanceFromEdge;
        float x = transform.position.x < 0 ? distance - halfWidth : halfWidth - distance;

        transform.position = new Vector3(x, transform.position.y, transform.position.z);
    }
	
	#region HELPER FUNCTIONS
	#endregion
}
