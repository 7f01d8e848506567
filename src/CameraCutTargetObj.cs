/*
 * Holds per-object cutaway timings, in seconds, read by the cutaway camera.
 */
using UnityEngine;

public class CameraCutTargetObj : MonoBehaviour
{
	public CutawayCameraBase m_cutawayCamera;
	public float m_cutawayDuration = 6.0f;
	public float m_makeVisibleTime = 1.5f;
	public float m_activateHighlightTime = 2.5f;

}
