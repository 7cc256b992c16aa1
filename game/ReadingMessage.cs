/*
 * Each time the message view is enabled, it lays out the sender text, a separator line and the
 * body from top to bottom and scales the background to fit. It then asks the scroll list to
 * reposition one frame later.
 */
using UnityEngine;
using System.Collections;

public class ReadingMessage : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public PackedSprite background;
    public SpriteText bodyText;
    public SpriteText fromText;
    public GameObject line;

    public float topBuffer;
    public float midBuffer;
    public float bottomBuffer;
    public float height;

    public UIScrollList scroll;
	#endregion
	
	#region PUBLIC VARIABLES
	#endregion
	
	#region PRIVATE VARIABLES

	#endregion
	#endregion
    void OnEnable()
    {
        StartCoroutine(Reposition());
    }

    IEnumerator Reposition()
	{ 
        // Text height = displayed lines × characterSize × lineSpacing.
        float fromHeight = fromText.GetDisplayLineCount() * fromText.characterSize * fromText.lineSpacing;
        float bodyHeight = bodyText.GetDisplayLineCount() * bodyText.characterSize * bodyText.lineSpacing;
        
        // Example: buffers 10 top, 10 mid and 10 bottom, from 20, body 100 give height 150 and top
        // 75. The sender text sits at 65, the line at 40 (75 - 10 - 20 - 5) and the body at 35.
        height = topBuffer + fromHeight + midBuffer + bodyHeight + bottomBuffer;
        background.transform.localScale = new Vector3(1, height, 1);

        // Using height / 2 as the top treats the background as centred on the local origin.
        float top = height / 2.0f;

        fromText.transform.localPosition = new Vector3(fromText.transform.localPosition.x,
                                                       top - topBuffer,
                                                       fromText.transform.localPosition.z);

        line.transform.localPosition = new Vector3(line.transform.localPosition.x,
                                                   top - topBuffer - fromHeight - (midBuffer / 2.0f),
                                                   line.transform.localPosition.z);

        bodyText.transform.localPosition = new Vector3(bodyText.transform.localPosition.x,
                                                       top - topBuffer - fromHeight - midBuffer,
                                                       bodyText.transform.localPosition.z);

        yield return null;

        // Runs a frame after the layout so the scroll list repositions with the new height.
        scroll.RepositionItems();
	}
	
	#region HELPER FUNCTIONS
	#endregion
}
