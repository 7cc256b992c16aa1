/*
 * Holds a charge level as a percentage, starting full at 100.
 */
using UnityEngine;

public class Battery : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public float percent = 100;
	#endregion
	#endregion
}
