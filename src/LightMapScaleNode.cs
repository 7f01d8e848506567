/*
 * Marker component carrying a light map scale factor that defaults to 1.
 */
using UnityEngine;

public class LightMapScaleNode : MonoBehaviour
{
	public float m_lightMapScale = 1f;
}
