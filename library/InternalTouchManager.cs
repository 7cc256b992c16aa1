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
		Touch FoundTouch;
		bool bFound = FindTouch(TouchID, out FoundTouch);
		Phase = (TouchPhaseEnum)FoundTouch.phase;
		return bFound;
	}
	
	public static bool GetTouchPosition(int TouchID, out Vector2 Position)
	{
		Touch FoundTouch;
		bool bFound = FindTouch(TouchID, out FoundTouch);
		Position = FoundTouch.position;
		return bFound;
	}
	
	private static bool FindTouch(int TouchID, out Touch FoundTouch)
	{
		foreach(Touch CurTouch in Input.touches)
		{
			if(CurTouch.fingerId == TouchID)
			{
				FoundTouch = CurTouch;
				return true;
			}
		}
		FoundTouch = new Touch();
		return false;
	}
}
