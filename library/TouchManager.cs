/*
 * Turns raw touch phases and pixel positions, read each frame from InternalTouchManager, into
 * drag, tap, directional swipe and pinch callbacks. Callers get the single instance, choose touch
 * IDs to track, register callbacks with their thresholds, then call Update once a frame. Update
 * keeps a TouchMonitor per tracked ID with start point, current point and press time in
 * screen-relative units, checks pinches on pairs first, then fires drags for touches still down
 * and taps and swipes for touches that ended. Thresholds are stored squared so they compare
 * directly against sqrMagnitude.
 */
using UnityEngine;
using System.Collections;

public class TouchManager 
{
	/// <summary>
	/// The private constructor means GetInstance is the only way to get an instance.
	/// </summary>
	private TouchManager(){}
	
	private static TouchManager Instance = null;
	/// <summary>
	/// Creates the instance lazily on the first call and returns that same object on every later
	/// call.
	/// </summary>
	public static TouchManager GetInstance()
	{
		if(Instance == null)
			Instance = new TouchManager();
		
		return Instance;
	}
	
	////////////////////////////
	///Touch tracking variables
	private ArrayList TrackingMonitors;
	/// <summary>
	/// Per-touch state carried between frames; TouchDownTime of -1 marks a touch with no press
	/// recorded yet, so the next frame it is read sets a fresh start point and time.
	/// </summary>
	private class TouchMonitor
	{
		public TouchMonitor(int InTouchID)
		{
			TouchID = InTouchID;
		}
		
		public Vector2 StartTouch;
		public Vector2 CurrentTouch;
		public float TouchDownTime = -1.0f;
		
		public TouchPhaseEnum CurrentPhase;
		public TouchPhaseEnum LastPhase;
		
		public int TouchID;
	}
	
	public void TrackAllTouches()
	{
		// Registers touch IDs 0 to 9; indices past 9 are not tracked unless added with
		// SetTouchIDToTrack.
		for(int i = 0; i < 10; ++i)
		{
			SetTouchIDToTrack(i);
		}
	}
	
	/// <summary>
	/// Adds a monitor for the ID only if none exists yet, so repeated calls keep one monitor per
	/// ID.
	/// </summary>
	public void SetTouchIDToTrack(int TouchID)
	{
		bool AlreadyExists = false;
		if(TrackingMonitors == null)
			TrackingMonitors = new ArrayList();
		
		foreach(TouchMonitor CurMonitor in TrackingMonitors)
		{
			if(CurMonitor.TouchID == TouchID)
			{
				AlreadyExists = true;
				break;
			}
		}
		
		if(AlreadyExists == false)
			TrackingMonitors.Add(new TouchMonitor(TouchID));
	}
	
	/// <summary>
	/// Does nothing if no ID was ever tracked or the ID is absent.
	/// </summary>
	public void RemoveTouchIDToTrack(int TouchID)
	{
		if(TrackingMonitors == null)
			return;
		
		for(int i = 0; i < TrackingMonitors.Count; ++i)
		{
			if(((TouchMonitor)TrackingMonitors[i]).TouchID == TouchID)
			{
				TrackingMonitors.RemoveAt(i);
			}
		}
	}
	
	////////////////////////////
	///Drag Variables
	private struct DragMonitor
	{
		public DragMonitor(DragDelta InMonitorFunction, float InMinDeltaMagnitude)
		{
			MonitorFunction = InMonitorFunction;
			// Squares the threshold once here, e.g. 0.1 becomes 0.01, so Update can test
			// Delta.sqrMagnitude without a square root.
			MinSqDeltaMagnitude = InMinDeltaMagnitude * InMinDeltaMagnitude;
		}

		public DragDelta MonitorFunction;
		public float MinSqDeltaMagnitude;
	}
	
	/// <summary>
	/// SwipeStart and SwipeDelta are in screen-relative units, as produced by ActualToRelative.
	/// </summary>
	public delegate void DragDelta(Vector2 SwipeStart, Vector2 SwipeDelta, int TouchID);
	
	private ArrayList DragMonitors;
	public void AddDragMonitor(DragDelta MonitorFunction, float MinDeltaMagnitude = 0.0f)
	{
		if(DragMonitors == null)
			DragMonitors = new ArrayList();
		
		DragMonitors.Add(new DragMonitor(MonitorFunction, MinDeltaMagnitude));
	}
	
	////////////////////////////
	///Tap Variables
	private struct TapMonitor
	{
		public TapMonitor(TapEvent InMonitorFunction, float InMaxDeltaMagnitude, Vector2 InUpperLeft, Vector2 InLowerRight, float InMinTapTime, float InMaxTapTime)
		{
			MonitorFunction = InMonitorFunction;
			MaxDeltaMagnitudeSq = InMaxDeltaMagnitude * InMaxDeltaMagnitude;
			UpperLeft = InUpperLeft;
			LowerRight = InLowerRight;
			MinTapTime = InMinTapTime;
			MaxTapTime = InMaxTapTime;
		}
		
		public TapEvent MonitorFunction;
		public float MaxDeltaMagnitudeSq;
		public Vector2 UpperLeft;
		public Vector2 LowerRight;
		public float MinTapTime;
		public float MaxTapTime;
	}
	
	public delegate void TapEvent(Vector2 TapLocation, float TapTime, int TouchID);
	
	private ArrayList TapMonitors;
	/// <summary>
	/// Area bounds and distances are fractions of the screen, so the defaults cover the whole
	/// screen; a touch that moves at most 0.05 (0.0025 squared) counts as a tap.
	/// </summary>
	public void AddTapMonitor(TapEvent MonitorFunction, float MaxDeltaMagnitude = 0.05f, float Top = 0.0f, float Left = 0.0f, float Bottom = 1.0f, float Right = 1.0f, float MinTapTime = 0.0f, float MaxTapTime = 1e9f)
	{
		if(TapMonitors == null)
			TapMonitors = new ArrayList();
		
		// Top and Left are packed into one vector and Bottom and Right into another, in the layout
		// IsInArea reads.
		TapMonitors.Add(new TapMonitor(MonitorFunction, MaxDeltaMagnitude, new Vector2(Top, Left), new Vector2(Bottom, Right), MinTapTime, MaxTapTime));
	}
	
	////////////////////////////
	///Directional Swipe Variables
	private struct DirSwipeMonitor
	{
		public DirSwipeMonitor(DirSwipeEvent InMonitorFunction, bool InSwipeLeft, bool InSwipeRight, bool InSwipeUp, bool InSwipeDown, float InMinDeltaMagnitude, Vector2 InUpperLeft, Vector2 InLowerRight, float InMinSwipeTime, float InMaxSwipeTime)
		{
			MonitorFunction = InMonitorFunction;
			SwipeLeft = InSwipeLeft;
			SwipeRight = InSwipeRight;
			SwipeUp = InSwipeUp;
			SwipeDown = InSwipeDown;
			MinDeltaMagnitudeSq = InMinDeltaMagnitude * InMinDeltaMagnitude;
			UpperLeft = InUpperLeft;
			LowerRight = InLowerRight;
			MinSwipeTime = InMinSwipeTime;
			MaxSwipeTime = InMaxSwipeTime;
		}
		
		public DirSwipeEvent MonitorFunction;
		public bool SwipeLeft;
		public bool SwipeRight; 
		public bool SwipeUp;
		public bool SwipeDown;
		public float MinDeltaMagnitudeSq;
		public Vector2 UpperLeft;
		public Vector2 LowerRight;
		public float MinSwipeTime;
		public float MaxSwipeTime;
	}
	
	public delegate void DirSwipeEvent(SwipeDirection Direction, Vector2 SwipeStart, float SwipeTime, int TouchID);
	
	private ArrayList DirSwipeMonitors;
	/// <summary>
	/// The default 0.06 minimum distance exceeds the tap default of 0.05, so with both defaults a
	/// single release cannot count as both a tap and a swipe.
	/// </summary>
	public void AddDirSwipeMonitor(DirSwipeEvent MonitorFunction, bool InSwipeLeft = true, bool InSwipeRight = true, bool InSwipeUp = true, bool InSwipeDown = true, float MinDeltaMagnitude = 0.06f, float Top = 0.0f, float Left = 0.0f, float Bottom = 1.0f, float Right = 1.0f, float MinSwipeTime = 0.0f, float MaxSwipeTime = 1e9f)
	{
		if(DirSwipeMonitors == null)
			DirSwipeMonitors = new ArrayList();
		
		DirSwipeMonitors.Add(new DirSwipeMonitor(MonitorFunction, InSwipeLeft, InSwipeRight, InSwipeUp, InSwipeDown, MinDeltaMagnitude, new Vector2(Top, Left), new Vector2(Bottom, Right), MinSwipeTime, MaxSwipeTime));
	}
	
	public enum SwipeDirection
	{
		Left,
		Right,
		Up,
		Down
	}

	public static SwipeDirection GetSwipeDirectionForDelta(Vector2 Delta)
	{
		// After normalizing, at least one component has magnitude of about 0.707 or more, so one
		// of the four tests fires; horizontal tests come first, so (-0.3, 0.4) normalizes to
		// (-0.6, 0.8) and returns Left.
		Delta.Normalize();
		if(Delta.x < -0.5f)
			return SwipeDirection.Left;
		
		if(Delta.x > 0.5f)
			return SwipeDirection.Right;
		
		if(Delta.y < -0.5f)
			return SwipeDirection.Up;
		
		if(Delta.y > 0.5f)
			return SwipeDirection.Down;
		
		// Reached for a zero delta, which Normalize leaves at zero.
		return SwipeDirection.Down;
	}

	/////////////////////
	/// Pinch Variables
	private struct PinchMonitor
	{
		public PinchMonitor(PinchEvent InMonitorFunction, bool InPinchIn, bool InPinchOut, float InMinOpenDeltaMagnitude, float InMaxClosedDeltaMagnitude, Vector2 InUpperLeft, Vector2 InLowerRight, float InMinPinchTime, float InMaxPinchTime)
		{
			MonitorFunction = InMonitorFunction;
			PinchIn = InPinchIn;
			PinchOut = InPinchOut;
			// An In pinch needs fingers at least this far apart at the start; an Out pinch needs
			// it at the end.
			MinDeltaOpenMagnitudeSq = InMinOpenDeltaMagnitude*InMinOpenDeltaMagnitude;
			// An In pinch must end at or below this distance; an Out pinch must start at or below
			// it.
			MaxDeltaClosedMagnitudeSq = InMaxClosedDeltaMagnitude*InMaxClosedDeltaMagnitude;
			UpperLeft = InUpperLeft;
			LowerRight = InLowerRight;
			MinPinchTime = InMinPinchTime;
			MaxPinchTime = InMaxPinchTime;
		}
		
		public PinchEvent MonitorFunction;
		public bool PinchIn;
		public bool PinchOut;
		public float MinDeltaOpenMagnitudeSq;
		public float MaxDeltaClosedMagnitudeSq;
		public Vector2 UpperLeft;
		public Vector2 LowerRight;
		public float MinPinchTime;
		public float MaxPinchTime;
	}

	public enum PinchType
	{
		In,
		Out
	}

	public delegate void PinchEvent(PinchType Type, Vector4 PinchFinger1, Vector4 PinchFinger2, float PinchTime, int Finger1TouchID, int Finger2TouchID);

	private ArrayList PinchMonitors;
	/// <summary>
	/// With the defaults, fingers 0.65 or more apart closing to 0.5 or less is an In pinch, and the
	/// reverse is Out, within 20 seconds.
	/// </summary>
	public void AddPinchMonitor(PinchEvent MonitorFunction, bool InPinchIn = true, bool InPinchOut = true, float MinOpenDeltaMagnitude = 0.65f, float MaxClosedDeltaMagnitude = 0.5f, float Top = 0.0f, float Left = 0.0f, float Bottom = 1.0f, float Right = 1.0f, float MinPinchTime = 0.0f, float MaxPinchTime = 20.0f)
	{
		if(PinchMonitors == null)
			PinchMonitors = new ArrayList();
		
		PinchMonitors.Add(new PinchMonitor(MonitorFunction, InPinchIn, InPinchOut, MinOpenDeltaMagnitude, MaxClosedDeltaMagnitude, new Vector2(Top, Left), new Vector2(Bottom, Right), MinPinchTime, MaxPinchTime));
	}

	////////////////////////////
	///Main loop: reads each tracked touch and calls the monitors its gesture satisfies. Call once a frame.
	public void Update()
	{
		if(TrackingMonitors == null)
			return;
		
		ArrayList DownMonitors = new ArrayList();
		foreach(TouchMonitor CurMonitor in TrackingMonitors)
		{
			TouchPhaseEnum Phase;
			Vector2 Position;
			// LastPhase is saved before the new read so it holds the previous frame's phase.
			CurMonitor.LastPhase = CurMonitor.CurrentPhase;
			if(!InternalTouchManager.GetTouchPhase(CurMonitor.TouchID, out Phase) || !InternalTouchManager.GetTouchPosition(CurMonitor.TouchID, out Position))
			{
				// A touch that is gone without ending makes no gesture.
				CurMonitor.CurrentPhase = TouchPhaseEnum.CANCELED;
				CurMonitor.TouchDownTime = -1.0f;
				continue;
			}
			
			CurMonitor.CurrentPhase = Phase;
			CurMonitor.CurrentTouch = ActualToRelative(Position);
			// The TouchDownTime test also starts a touch whose BEGAN frame was never seen, so a
			// touch first read mid-move still gets a start point.
			if(Phase == TouchPhaseEnum.BEGAN || CurMonitor.TouchDownTime < 0.0f)
			{
				CurMonitor.StartTouch = CurMonitor.CurrentTouch;
				CurMonitor.TouchDownTime = Time.time;
			}
			// Only touches read this frame reach the pinch, tap, swipe and drag checks.
			DownMonitors.Add(CurMonitor);
		}
		
		// Pinches run before the loop below because that loop resets TouchDownTime on ended
		// touches, which CheckPinches needs for the pinch duration.
		CheckPinches(DownMonitors);
		foreach(TouchMonitor CurMonitor in DownMonitors)
		{
			Vector2 Delta = CurMonitor.CurrentTouch - CurMonitor.StartTouch;
			float TouchTime = Time.time - CurMonitor.TouchDownTime;
			if(CurMonitor.CurrentPhase == TouchPhaseEnum.ENDED)
			{
				CheckTaps(CurMonitor, Delta, TouchTime);
				CheckSwipes(CurMonitor, Delta, TouchTime);
			}
			else if(CurMonitor.CurrentPhase != TouchPhaseEnum.CANCELED && DragMonitors != null)
			{
				// Drags fire on every frame the touch stays down and is far enough from its start,
				// not only on frames it moves.
				foreach(DragMonitor CurDrag in DragMonitors)
				{
					if(Delta.sqrMagnitude >= CurDrag.MinSqDeltaMagnitude)
						CurDrag.MonitorFunction(CurMonitor.StartTouch, Delta, CurMonitor.TouchID);
				}
			}
			
			// Resetting here makes the next press of this ID record a new start point and time.
			if(CurMonitor.CurrentPhase == TouchPhaseEnum.ENDED || CurMonitor.CurrentPhase == TouchPhaseEnum.CANCELED)
				CurMonitor.TouchDownTime = -1.0f;
		}
	}
	
	private void CheckTaps(TouchMonitor CurMonitor, Vector2 Delta, float TouchTime)
	{
		if(TapMonitors == null)
			return;
		
		foreach(TapMonitor CurTap in TapMonitors)
		{
			// Tap distance is measured from where the touch began, and the area test uses the
			// start point, while the callback receives the release point.
			if(Delta.sqrMagnitude <= CurTap.MaxDeltaMagnitudeSq && TouchTime >= CurTap.MinTapTime && TouchTime <= CurTap.MaxTapTime
				&& IsInArea(CurMonitor.StartTouch, CurTap.UpperLeft, CurTap.LowerRight))
				CurTap.MonitorFunction(CurMonitor.CurrentTouch, TouchTime, CurMonitor.TouchID);
		}
	}
	
	private void CheckSwipes(TouchMonitor CurMonitor, Vector2 Delta, float TouchTime)
	{
		if(DirSwipeMonitors == null)
			return;
		
		SwipeDirection Direction = GetSwipeDirectionForDelta(Delta);
		foreach(DirSwipeMonitor CurSwipe in DirSwipeMonitors)
		{
			// A swipe fires only for monitors that enabled the direction from
			// GetSwipeDirectionForDelta.
			bool bAllowed = (Direction == SwipeDirection.Left && CurSwipe.SwipeLeft) || (Direction == SwipeDirection.Right && CurSwipe.SwipeRight)
				|| (Direction == SwipeDirection.Up && CurSwipe.SwipeUp) || (Direction == SwipeDirection.Down && CurSwipe.SwipeDown);
			if(bAllowed && Delta.sqrMagnitude >= CurSwipe.MinDeltaMagnitudeSq && TouchTime >= CurSwipe.MinSwipeTime && TouchTime <= CurSwipe.MaxSwipeTime
				&& IsInArea(CurMonitor.StartTouch, CurSwipe.UpperLeft, CurSwipe.LowerRight))
				CurSwipe.MonitorFunction(Direction, CurMonitor.StartTouch, TouchTime, CurMonitor.TouchID);
		}
	}
	
	// A pair of touches is judged once, in the frame the first of them ends.
	private void CheckPinches(ArrayList DownMonitors)
	{
		if(PinchMonitors == null)
			return;
		
		for(int i = 0; i < DownMonitors.Count; ++i)
		{
			for(int j = i + 1; j < DownMonitors.Count; ++j)
			{
				TouchMonitor First = (TouchMonitor)DownMonitors[i];
				TouchMonitor Second = (TouchMonitor)DownMonitors[j];
				// Pairs where neither touch has ended are skipped.
				if(First.CurrentPhase != TouchPhaseEnum.ENDED && Second.CurrentPhase != TouchPhaseEnum.ENDED)
					continue;
				
				float StartSq = (First.StartTouch - Second.StartTouch).sqrMagnitude;
				float EndSq = (First.CurrentTouch - Second.CurrentTouch).sqrMagnitude;
				// Duration counts from the later of the two presses, when both fingers were first
				// down.
				float PinchTime = Time.time - Mathf.Max(First.TouchDownTime, Second.TouchDownTime);
				// Each finger is packed as start x, start y, current x, current y.
				Vector4 Finger1 = new Vector4(First.StartTouch.x, First.StartTouch.y, First.CurrentTouch.x, First.CurrentTouch.y);
				Vector4 Finger2 = new Vector4(Second.StartTouch.x, Second.StartTouch.y, Second.CurrentTouch.x, Second.CurrentTouch.y);
				foreach(PinchMonitor CurPinch in PinchMonitors)
				{
					if(PinchTime < CurPinch.MinPinchTime || PinchTime > CurPinch.MaxPinchTime
						|| !IsInArea(First.StartTouch, CurPinch.UpperLeft, CurPinch.LowerRight) || !IsInArea(Second.StartTouch, CurPinch.UpperLeft, CurPinch.LowerRight))
						continue;
					
					// If a monitor's open threshold is not above its closed one, both tests can
					// hold, and In wins because it is tested first.
					if(CurPinch.PinchIn && StartSq >= CurPinch.MinDeltaOpenMagnitudeSq && EndSq <= CurPinch.MaxDeltaClosedMagnitudeSq)
						CurPinch.MonitorFunction(PinchType.In, Finger1, Finger2, PinchTime, First.TouchID, Second.TouchID);
					else if(CurPinch.PinchOut && StartSq <= CurPinch.MaxDeltaClosedMagnitudeSq && EndSq >= CurPinch.MinDeltaOpenMagnitudeSq)
						CurPinch.MonitorFunction(PinchType.Out, Finger1, Finger2, PinchTime, First.TouchID, Second.TouchID);
				}
			}
		}
	}
	
	// Areas are packed with x holding Top or Bottom and y holding Left or Right.
	private static bool IsInArea(Vector2 Point, Vector2 UpperLeft, Vector2 LowerRight)
	{
		// Point.y is compared with Top and Bottom, and Point.x with Left and Right; bounds are
		// inclusive.
		return Point.y >= UpperLeft.x && Point.y <= LowerRight.x && Point.x >= UpperLeft.y && Point.x <= LowerRight.y;
	}

	// helpers
	public static Vector2 ActualToRelative(Vector2 Actual)
	{
		// Divides pixels by screen size, so (540, 960) on a 1080 by 1920 screen becomes (0.5,
		// 0.5).
		return new Vector2(Actual.x / Screen.width, Actual.y / Screen.height);
	}
	public static Vector2 RelativeToActual(Vector2 Relative)
	{
		// Inverse of ActualToRelative, turning screen fractions back into pixels for the current
		// screen size.
		return new Vector2(Relative.x * Screen.width, Relative.y * Screen.height);
	}
}
