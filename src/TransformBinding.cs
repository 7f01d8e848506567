using UnityEngine;


// When in editor mode, update our position
[ExecuteInEditMode]
// This takes the position of a game object designated as a Transform and applies them to our gameObject
public class TransformBinding : MonoBehaviour
{
	// Update is called once per frame
	void Update()
	{
		// Runs in edit mode as well. The offset is in world space and does not rotate with the
		// target.
		if (m_transformToBindTo != null)
		{
			if (m_bindPosition)
			{
				transform.position = m_transformToBindTo.position + m_positionOffset;
			}
			if (m_bindRotation)
			{
				// Rotation is copied exactly, with no offset.
				transform.rotation = m_transformToBindTo.rotation;
			}
		}
	}

	// draw gizmos that are pickable in the scene view so user can determine the affect 
	void OnDrawGizmos()
	{
		if (m_transformToBindTo != null)
		{
			// Half-transparent cube at this object. A nonzero offset adds a cube at the target and
			// a line to it.
			Color cc = Color.yellow;
			cc.a = 0.5f;
			Gizmos.color = cc;
			Gizmos.DrawCube(transform.position, new Vector3(0.2f, 0.2f, 0.2f));


			// if there's an offset, draw the two positions
			if(m_positionOffset.sqrMagnitude > 0.0f)
			{
				Gizmos.DrawCube(m_transformToBindTo.position, new Vector3(0.2f, 0.2f, 0.2f));
				Gizmos.DrawLine(m_transformToBindTo.position, transform.position);
			}

		}
	}

	public Transform m_transformToBindTo;

	public bool m_bindPosition = true;
	public Vector3 m_positionOffset = Vector3.zero;

	public bool m_bindRotation = true;
}
