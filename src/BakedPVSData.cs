/*
 * Stores baked camera sample positions and a parallel array of per-sample visibility bit masks.
 */
using UnityEngine;

public class BakedPVSData : MonoBehaviour
{
	public Vector3[] m_visibilitySamplePositions;

	public int[] m_visibilityFlags;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
