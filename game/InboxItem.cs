/*
 * Scene references for one inbox row: its button, texts and fade sprite.
 */
using UnityEngine;

public class InboxItem : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public MessageButton button;
	public TextMesh title;
	public TextMesh iconText;
	public TextMesh from;
	public PackedSprite fade;
	#endregion
	#endregion
}
