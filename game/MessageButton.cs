using UnityEngine;

/// <summary>
/// Opens message num of the inbox, or of the outbox when bOutbox, when its button is clicked.
/// </summary>
public class MessageButton : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public bool bOutbox;
	#endregion

	#region PUBLIC VARIABLES
	[HideInInspector]
	public int num;
	#endregion
	#endregion

	public void Open()
	{
		if (bOutbox)
			Phone.Inst.OpenOutboxMessage(num);
		else
			Phone.Inst.OpenInboxMessage(num);
	}
}
