/*
 * When a collider named exactly "PunchCard" enters this trigger, it is dropped from its drag, the
 * score screen is shown, and the punch sound plays.
 */
using UnityEngine;

public class PunchClock : MonoBehaviour  
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public GameObject scoreScreen;

    public AudioClip punchClip;
	#endregion
	
	#region PUBLIC VARIABLES
	#endregion
	
	#region PRIVATE VARIABLES
	#endregion
	#endregion

    void OnTriggerEnter(Collider other)
    {
        if (other.name == "PunchCard")
        {
            other.GetComponent<Draggable>().Drop();
            scoreScreen.SetActive(true);
            audio.PlayOneShot(punchClip);
        }
    }
	
	#region HELPER FUNCTIONS
	#endregion
}
