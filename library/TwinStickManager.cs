using UnityEngine;
using System.Collections;

public class TwinStickManager {
	//Utilizes the platform-depenndant touch handling to obtain touch positions and manage multi-touch conditions
	private TouchManager TwinStickTouch;
	
	//Stores the Joystick data
	private ArrayList Joysticks;
	
	/***Controller variables***/
	protected class Joystick{
		public Vector2 Position, BaseAnchor, CurrentAnchor; //Each of these are specified in relative [0-1] screen coordinates
		public int BeingTouchedBy; //This is the touch ID. We don't reference the finger itself since that can be platform-specific
		public float TouchPointRange, TouchPointDrift; //These are portions of the screen width
		public float TouchPointRadius, BackgroundRadius; //These are in pixels
		public float RetractCoefficient; //This is essentially a spring constant between the locations
		public MonoBehaviour TouchPointImage, BackgroundImage;
		public Vector4 TouchZone; //This is the touchable region for the joystick encoded as (x,y,Width,Height) where those are all relative [0-1] coordinates
	}
	private int NumJoysticks;
	public Material TouchPointMaterial, BackgroundMaterial;
	private bool bAllowAnchorMovement; //If true, then when dragging the joystick past the limit, the anchor will move along with the touch point instead of the joystick being constrained
	private bool bAllowTouchToMoveAnchor; //If true, then we can touch anywhere on screen to redefine the anchor even if it isn't the joysick's circle
	
	//These are for managing the UI scale, since that should be dependent on screen resolution
	private static float UIScreenDepth = 1.0f;
	public static float UIScreenScale = 1.0f;
	
	public TwinStickManager(bool bInAllowAnchorMovement, bool bInAllowTouchToMoveAnchor, Material InTouchPointMaterial, Material InBackgroundMaterial){
		SetAllowAnchorMovement(bInAllowAnchorMovement);
		SetAllowTouchToMoveAnchor(bInAllowTouchToMoveAnchor);
		TouchPointMaterial = InTouchPointMaterial;
		BackgroundMaterial = InBackgroundMaterial;
	}
	
	/***Setup***/
	//Initializes needed variables as well as the TouchManager
	public void Initialize(){
		//Note: This function is now publicly accesible. Its usage should be called once in Awake and afterwards only if needing to respond to parameter changes
		SetDefaults();

		TwinStickTouch = TouchManager.GetInstance();
		//Pre-allocate the memory needed for a given number of touches
		SetNumberOfJoysticks(NumJoysticks);
		InitializeJoysticks();
		InitializeTouchCallbacks();
	}
	
	public void SetAllowAnchorMovement(bool bInAllowAnchorMovement){
		bAllowAnchorMovement = bInAllowAnchorMovement;
	}
	
	public void SetAllowTouchToMoveAnchor(bool bInAllowTouchToMoveAnchor){
		bAllowTouchToMoveAnchor = bInAllowTouchToMoveAnchor;
	}
	
	//Sets variables that have a default value, should be called once in Initialize but is separate from InitializeJoysticks in case there is some need to reset things to default
	protected void SetDefaults(){
		// This value is read by SetNumberOfJoysticks in Initialize. The constructor does not set
		// it.
		NumJoysticks = 2; //This class is Twin-Stick, so it needs exactly two
	}
	
	//Prepares the joysticks initially before dynamic changes are made
	protected void InitializeJoysticks(){
		InitJoystick(0);
		InitJoystick(1);
	}
	
	protected void InitJoystick(int CurrentJoystickID){
		Joystick CurrentJoystick = new Joystick();
		// The joystick takes its ID's slot before ResetToBaseAnchor because that method indexes
		// Joysticks by ID. A stick already in the slot (Initialize called again) is replaced, images too.
		if(CurrentJoystickID < Joysticks.Count){
			Object.Destroy(((Joystick)Joysticks[CurrentJoystickID]).TouchPointImage.gameObject);
			Object.Destroy(((Joystick)Joysticks[CurrentJoystickID]).BackgroundImage.gameObject);
			Joysticks[CurrentJoystickID] = CurrentJoystick;
		}
		else{
			Joysticks.Add(CurrentJoystick);
		}
		CurrentJoystick.BeingTouchedBy = -1; //Not being tapped yet
		// ID 0 gives (0.2, 0.2) and ID 1 gives (0.8, 0.2).
		CurrentJoystick.BaseAnchor = new Vector2(0.2f + 0.6f * CurrentJoystickID, 0.2f); //Bottom corners inset by 20%
		ResetToBaseAnchor(CurrentJoystickID);
		CurrentJoystick.TouchPointRange = 0.025f; //2.5% of the screen's Width
		CurrentJoystick.TouchPointDrift = 0.045f; //Visually, the joystick is drawn at a constant radius regardless of resolution, but physically the anchor is just slightly beyond the touch point
		CurrentJoystick.TouchPointRadius = 20f; //In pixels, not percentage of screen, so this doesn't scale
		CurrentJoystick.BackgroundRadius = 40f; //In pixels, not percentage of screen, so this doesn't scale
		CurrentJoystick.RetractCoefficient = 3f;
		CurrentJoystick.TouchPointImage = Utils2D.CreatePlane("PlaneMesh", TouchManager.RelativeToActual(CurrentJoystick.Position), UIScreenDepth, new Vector2(CurrentJoystick.TouchPointRadius, CurrentJoystick.TouchPointRadius),"TouchPoint");
		((PlaneMesh)CurrentJoystick.TouchPointImage).SetMaterial(TouchPointMaterial);
		CurrentJoystick.BackgroundImage = Utils2D.CreatePlane("PlaneMesh", TouchManager.RelativeToActual(CurrentJoystick.BaseAnchor), UIScreenDepth, new Vector2(CurrentJoystick.BackgroundRadius, CurrentJoystick.BackgroundRadius),"Background");
		((PlaneMesh)CurrentJoystick.BackgroundImage).SetMaterial(BackgroundMaterial);
		// ID 0 gives (0, 0, 0.5, 1) and ID 1 gives (0.5, 0, 0.5, 1).
		CurrentJoystick.TouchZone = new Vector4(0.5f * CurrentJoystickID, 0f, 0.5f, 1f); //Each joystick owns its half of the screen
	}
	
	/***Touch Management***/
	public void InitializeTouchCallbacks(){
		TwinStickTouch.TrackAllTouches(); //Tracks all taps, so it can be used by either joysticks
		TwinStickTouch.AddDragMonitor(HandleDrag,0f); //Handles dragging in the event of the finger moving
	}
	
	//Handles dragging each joystick (so that they don't need to do so)
	private void HandleDrag(Vector2 SwipeStart, Vector2 SwipeDelta, int TouchID){
		Vector2 FingerPosition = SwipeStart + SwipeDelta;
		//Here we iterate through the possible joysticks
		foreach(Joystick CurrentJoystick in Joysticks){
			//If currently active, then drag it
			if((CurrentJoystick.BeingTouchedBy == TouchID) || ((FingerPosition - CurrentJoystick.Position).sqrMagnitude <= (CurrentJoystick.TouchPointRange * CurrentJoystick.TouchPointRange))){
				CurrentJoystick.Position = FingerPosition;
				CurrentJoystick.BeingTouchedBy = TouchID;
				//Check if our current position is too far from the anchor, if so then move the anchor
				Vector2 CurrentMagnitude = CurrentJoystick.CurrentAnchor - FingerPosition; //This would be getting the distance
				if(CurrentMagnitude.sqrMagnitude > (CurrentJoystick.TouchPointDrift*CurrentJoystick.TouchPointDrift)){
					// When anchor movement is off, the thumb is clamped onto the drift circle
					// around the fixed anchor instead.
					if(bAllowAnchorMovement){
						// The anchor is pulled along and kept exactly TouchPointDrift from the
						// finger, on the side where it already was.
						CurrentJoystick.CurrentAnchor = FingerPosition + (CurrentJoystick.CurrentAnchor - FingerPosition).normalized * CurrentJoystick.TouchPointDrift;
						//Note that currently the anchor will freeze and only move when the point is touched
					}
					//Otherwise the joystick can only drag the touch point up to the boundry from the anchor
					else{
						//If the finger has been dragged outside the threshold but anchor movement isn't allowed, then we need to drag the point along with it
						CurrentJoystick.Position = CurrentJoystick.CurrentAnchor - (CurrentJoystick.CurrentAnchor - FingerPosition).normalized * CurrentJoystick.TouchPointDrift;
					}
				}
			}
			//Otherwise, if touching to move the anchor is allowed and the touch is within the touchable zone, move the anchor there
			else if(bAllowTouchToMoveAnchor && (CurrentJoystick.BeingTouchedBy == -1) && (SwipeDelta.sqrMagnitude < .001f) && Utils2D.BoundsContainsPoint(CurrentJoystick.TouchZone,FingerPosition,true)){
				//So long as the current joystick isn't being interacted with (i.e. it's inactive), and the drag delta is approximately 0, then it's a tap, so is basically a complement to TouchDown
				//If that's the case, then regardless of whatever else is within the drag radius, reset the anchor and position to that ID
				CurrentJoystick.Position = FingerPosition;
				// BeingTouchedBy stays -1 here, so a tap only relocates the stick and
				// GetJoystickPosition still returns zero. The next drag from this spot is within
				// range and captures it.
				CurrentJoystick.CurrentAnchor = FingerPosition;
			}
		}
	}
	
	/***Setters***/
	public void SetNumberOfJoysticks(int NumberOfJoysticks){
		NumJoysticks = NumberOfJoysticks;
		// Existing sticks are kept up to the new count. Growing the count adds no entries, so the
		// extra slots must be filled by InitJoystick.
		ArrayList NewJoysticks = new ArrayList(NumberOfJoysticks);
		if(Joysticks != null){
			for(int i = 0; i < NumberOfJoysticks && i < Joysticks.Count; ++i){
				NewJoysticks.Add(Joysticks[i]);
			}
		}
		Joysticks = NewJoysticks;
	}
	
	/***Getters***/
	//Returns the analog stick position from [-1.0-1.0]
	public Vector2 GetJoystickPosition(int JoystickID){
		if(JoystickID < NumJoysticks){
			Joystick CurrentJoystick = (Joystick)Joysticks[JoystickID];
			if(CurrentJoystick.BeingTouchedBy != -1){
				float X = (CurrentJoystick.Position.x-CurrentJoystick.CurrentAnchor.x);
				float Y = (CurrentJoystick.Position.y-CurrentJoystick.CurrentAnchor.y);
				
				// Offsets are divided by 2 * TouchPointRange = 0.05. The drift limit of 0.045
				// therefore maps to 0.9, so the usual drag-limited output stays below 1.
				float XN = X/(2*CurrentJoystick.TouchPointRange);
				float YN = Y/(2*CurrentJoystick.TouchPointRange);
				return new Vector2(XN,YN);
			}
			
		}
		return new Vector2(0,0);
	}
	
	public Vector2 GetCurrentScreenSpaceAnchorPosition(int JoystickID){
		if(JoystickID < NumJoysticks){
			Joystick CurrentJoystick = (Joystick)Joysticks[JoystickID];
			return CurrentJoystick.CurrentAnchor;
		}
		return new Vector2(0,0);
	}
	
	//Resets the joystick, which should be done mostly as a transient
	public void ResetToBaseAnchor(int JoystickID){
		((Joystick)Joysticks[JoystickID]).CurrentAnchor = ((Joystick)Joysticks[JoystickID]).BaseAnchor;
		((Joystick)Joysticks[JoystickID]).Position = ((Joystick)Joysticks[JoystickID]).BaseAnchor;
	}
	
	private void CheckForNoLongerTouching(Joystick CurrentJoystick){
		//Checks to see if the finger has already been deleted
		int CurrID = CurrentJoystick.BeingTouchedBy;
		TouchPhaseEnum CurrPhase = TouchPhaseEnum.BEGAN;
		// A stick is released when the touch manager no longer knows the ID, or when its phase is
		// anything other than began, moved or stationary.
		if((CurrID != -1) && (!InternalTouchManager.GetTouchPhase(CurrID, out CurrPhase)
			|| ((CurrPhase != TouchPhaseEnum.BEGAN) && (CurrPhase != TouchPhaseEnum.MOVED) && (CurrPhase != TouchPhaseEnum.STATIONARY)))){
				CurrentJoystick.BeingTouchedBy = -1;
		}
	}
	
	/***Main Loop***/
	public void Update(){
		// The touch manager updates first so that the phases read by the release check are current
		// for this frame.
		TwinStickTouch.Update();
		foreach(Joystick CurrentJoystick in Joysticks){
			CheckForNoLongerTouching(CurrentJoystick);
			//If the joystick is unused, then we move it back towards it's anchor's direction
			if(CurrentJoystick.BeingTouchedBy==-1){
				// Exponential spring back toward the anchor: each frame closes deltaTime *
				// RetractCoefficient of the remaining gap, e.g. 1/60 s * 3 = 5% per frame. The
				// thumb overshoots the anchor once deltaTime * RetractCoefficient exceeds 1.
				CurrentJoystick.Position = CurrentJoystick.Position - ((CurrentJoystick.Position - CurrentJoystick.CurrentAnchor) * Time.deltaTime * CurrentJoystick.RetractCoefficient);
			}
		}
	}
	
	public void Draw(){
		//For each joystick, place the background image at the anchor and the touch point image at the current touch location
		foreach(Joystick CurrentJoystick in Joysticks){
			//Update the background image
			Vector2 BackgroundPosition = CurrentJoystick.CurrentAnchor;
			Vector2 TouchPointPosition = CurrentJoystick.Position;
			CurrentJoystick.BackgroundImage.transform.position = Utils2D.ConvertTo3DWithDepth(BackgroundPosition,UIScreenDepth);
			// UIScreenScale is static, so every manager's images share the same scale.
			CurrentJoystick.BackgroundImage.transform.localScale = new Vector3(UIScreenScale,UIScreenScale);
			
			//Let's do the foreground one (the part the player touches) now
			CurrentJoystick.TouchPointImage.transform.position = Utils2D.ConvertTo3DWithDepth(TouchPointPosition,UIScreenDepth);
			CurrentJoystick.TouchPointImage.transform.localScale = new Vector3(UIScreenScale,UIScreenScale);
		}
	}
}
