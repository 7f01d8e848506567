/*
 * Draws a yellow editor box at the object's position, sized by localScale. It is faint (alpha 0.2)
 * at all times and more opaque (0.6) when selected.
 */
using UnityEngine;

public class AreaLightProbe : MonoBehaviour {

	void OnDrawGizmosSelected()
	{
		Color drawColor = Color.yellow;
		drawColor.a = 0.6f;
		Gizmos.color = drawColor;
		Gizmos.DrawCube( transform.position, transform.localScale );
	}
	void OnDrawGizmos()
	{
		Color drawColor = Color.yellow;
		drawColor.a = 0.2f;
		Gizmos.color = drawColor;
		Gizmos.DrawCube( transform.position, transform.localScale );
	}
}
