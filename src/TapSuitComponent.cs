/*
 * Links a tappable object to its suit component, which is assigned at runtime rather than
 * serialized.
 */
using UnityEngine;

public class TapSuitComponent : MonoBehaviour
{
	[System.NonSerialized]
	public ProgressItemSuitComponent	m_suitComponent;
}
