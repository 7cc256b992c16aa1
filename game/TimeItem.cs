/*
 * Holds a SpriteText reference, set through this component's public field.
 */
using UnityEngine;

public class TimeItem : MonoBehaviour {
	
	public SpriteText text;
}
