using UnityEngine;

//The 2D helpers work in relative [0-1] screen coordinates; the world is in pixels with the screen centred on the origin
public class Utils2D
{
	//Makes a named object holding the named component, placed at a screen position (in pixels) and sized in pixels
	public static MonoBehaviour CreatePlane(string ComponentTypeName, Vector2 ScreenPosition, float Depth, Vector2 Size, string Name)
	{
		GameObject NewObject = new GameObject(Name);
		MonoBehaviour NewPlane = (MonoBehaviour)NewObject.AddComponent(System.Type.GetType(ComponentTypeName));
		NewObject.transform.position = ConvertTo3DWithDepth(TouchManager.ActualToRelative(ScreenPosition), Depth);
		NewObject.transform.localScale = new Vector3(Size.x, Size.y, 1);
		return NewPlane;
	}
	
	//Bounds are encoded as (x,y,Width,Height)
	public static bool BoundsContainsPoint(Vector4 Bounds, Vector2 Point, bool bInclusive)
	{
		if(bInclusive)
			return Point.x >= Bounds.x && Point.x <= Bounds.x + Bounds.z && Point.y >= Bounds.y && Point.y <= Bounds.y + Bounds.w;
		
		return Point.x > Bounds.x && Point.x < Bounds.x + Bounds.z && Point.y > Bounds.y && Point.y < Bounds.y + Bounds.w;
	}
	
	public static Vector3 ConvertTo3DWithDepth(Vector2 RelativePoint, float Depth)
	{
		return new Vector3((RelativePoint.x - 0.5f) * Screen.width, (RelativePoint.y - 0.5f) * Screen.height, Depth);
	}
}
