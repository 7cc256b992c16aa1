/*
 * Moves the phone between its resting pose and the centre of view. GrabPhone only acts while the
 * battery is above zero. MovePhone tweens the phone in, waits for the tweens, then calls
 * Phone.TurnOn. Phone.TurnOff calls ClosePhone, which tweens back to the pose saved in Awake.
 */
using UnityEngine;
using System.Collections;

public class PhoneButton : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public float grabTime;
    public GameObject screen;

    public AudioClip phoneStart;
    public AudioClip phoneClose;
	#endregion
	
	#region PUBLIC VARIABLES
	#endregion
	
	#region PRIVATE VARIABLES
	/// <summary>
	/// Resting pose captured in Awake; ClosePhone tweens back to these values.
	/// </summary>
	private Vector3 startPos;
    private float startZRot;
	private Vector3 startScale;
	#endregion
	#endregion
	
	// Use this for initialization
	void Awake () 
    {
        startPos = transform.position;
        startZRot = transform.eulerAngles.z;
		startScale = transform.localScale;
	}

    public void GrabPhone()
    {
        if (GameManager.Inst.battery.percent > 0)
        {
            GameManager.Inst.CrossFadeMusic(true);

            StartCoroutine(MovePhone());
        }
    }

    public IEnumerator MovePhone()
    {
        // The collider stays off while the phone is out, so it can't be grabbed again; ClosePhone
        // turns it back on.
        collider.enabled = false;
        audio.PlayOneShot(phoneStart);

        transform.position = new Vector3(transform.position.x, transform.position.y, -100);

        iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0, 0, -110), "time", grabTime));
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * .85f, "delay", 1.0f, "time", grabTime));
        iTween.RotateTo(gameObject, iTween.Hash("z", 0.0f, "time", grabTime));
        iTween.ColorTo(screen, iTween.Hash("color", Color.white, "delay", .5f, "time", .5f));

        // The scale tween finishes last, at its 1 s delay plus grabTime, so TurnOn waits that
        // long.
        yield return new WaitForSeconds(1.0f + grabTime);

        Phone.Inst.TurnOn();
    }

    public void ClosePhone()
    {
        collider.enabled = true;
        audio.PlayOneShot(phoneClose);

		GameManager.Inst.CrossFadeMusic (false);

		// Scale and screen fade start at once, while the move and rotation wait 1 s.
		iTween.MoveTo (gameObject, iTween.Hash("position", startPos, "delay", 1.0f, "time", grabTime));
		iTween.ScaleTo (gameObject, iTween.Hash("scale", startScale, "time", grabTime));
        iTween.RotateTo(gameObject, iTween.Hash("z", startZRot, "delay", 1.0f, "time", grabTime));
        iTween.ColorTo(screen, iTween.Hash("color", Color.clear, "time", .5f));
	}
	
	#region HELPER FUNCTIONS
	#endregion
}
