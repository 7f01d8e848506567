/*
 * Draws a cube gizmo with side m_size in m_color at this object's position in the scene view.
 */
using UnityEngine;

public class TransformMarker : MonoBehaviour
{
	void OnDrawGizmos()
	{
		Gizmos.color = m_color;
		Gizmos.DrawCube(transform.position, new Vector3(m_size, m_size, m_size));
	}

	public Color m_color = Color.white;
	public float m_size = 0.25f;
}
