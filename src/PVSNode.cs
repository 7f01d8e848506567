/*
 * Holds a serialized renderer list hidden from the inspector; PVSManager locates nodes through
 * this component.
 */
using UnityEngine;

public class PVSNode : MonoBehaviour
{
	[SerializeField]
	[HideInInspector]
	public Renderer[] m_staticRenderers;
}
