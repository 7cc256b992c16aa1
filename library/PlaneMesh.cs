using UnityEngine;

//A flat quad for 2D images, drawn with the material it is given
public class PlaneMesh : MonoBehaviour
{
	public Material PlaneMaterial;
	
	public void SetMaterial(Material NewMaterial)
	{
		PlaneMaterial = NewMaterial;
	}
}
