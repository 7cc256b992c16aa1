using UnityEngine;

/// <summary>
/// Something on the desk the player can pick up and drag; dropped where it belongs, it's used up.
/// </summary>
public class Draggable : MonoBehaviour 
{
	public void Drop()
	{
		Destroy(gameObject);
	}
}
