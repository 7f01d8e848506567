/*
 * Draws a translucent green editor gizmo for the chosen Shape at the object's world position: a
 * sphere with radius localScale.y, or a box sized by localScale.
 */
using UnityEngine;

[System.Serializable]
public enum AreaEnvShape
{
	Sphere,
	Box
}

public class AreaCubeMap : MonoBehaviour {

	public AreaEnvShape Shape;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnDrawGizmosSelected()
	{
		// When the object is selected, a 0.6-alpha copy is drawn on top of the 0.2-alpha shape
		// that OnDrawGizmos draws at all times, so the selected shape appears more opaque.
		Color drawColor = Color.green;
		drawColor.a = 0.6f;
		Gizmos.color = drawColor;

		if( Shape == AreaEnvShape.Sphere )
		{
			Gizmos.DrawSphere( transform.position, transform.localScale.y );
		}
		else
		if( Shape == AreaEnvShape.Box )
		{
			Gizmos.DrawCube( transform.position, transform.localScale );
		}
	}
	void OnDrawGizmos()
	{
		Color drawColor = Color.green;
		drawColor.a = 0.2f;
		Gizmos.color = drawColor;
		
		if( Shape == AreaEnvShape.Sphere )
		{
			Gizmos.DrawSphere( transform.position, transform.localScale.y );
		}
		else
		if( Shape == AreaEnvShape.Box )
		{
			Gizmos.DrawCube( transform.position, transform.localScale );
		}
	}
}
