using UnityEngine;

public enum TouchPhaseEnum
{
	BEGAN,
	MOVED,
	STATIONARY,
	ENDED,
	CANCELED
}

//Reads the platform's touches from the engine's input, by touch ID, in screen pixels
public class InternalTouchManager
{
	//Returns false for an ID that isn't down this frame
	public static bool GetTouchPhase(int TouchID, out TouchPhaseEnum Phase)
	{
		Phase = TouchPhaseEnum.CANCELED;
		foreach(Touch CurTouch in Input.touches)
		{
			if(CurTouch.fingerId == TouchID)
			{
				Phase = (TouchPhaseEnum)(int)CurTouch.phase;
				return true;
			}
		}
		return false;
	}
	
	public static bool GetTouchPosition(int TouchID, out Vector2 Position)
	{
		Position = new Vector2(0, 0);
		foreach(Touch CurTouch in Input.touches)
		{
			if(CurTouch.fingerId == TouchID)
			{
				Position = CurTouch.position;
				return true;
			}
		}
		return false;
	}
}
