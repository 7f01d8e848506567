/*
 * Detects the frame on which this object falls through the height y = 20. On that frame it shakes
 * the camera, stops sounds tracking this transform, and plays one random clip from m_sfxClips. A
 * crossing only counts when the previous frame was above 20 and the current one is at or below it.
 */
using UnityEngine;

public class MeteorImpact : MonoBehaviour
{
	public string[] m_sfxClips;
	private Vector3 m_lastPos;
	
	void Start()
	{
		// Starting at y = -1 means the first Update can never trigger; an object spawned above 20
		// must first spend one frame there.
		m_lastPos = new Vector3(0, -1, 0);
	}

	void Update()
	{
		if (m_lastPos.y > 20)
		{
			if (transform.position.y <= 20)
			{
				if (CameraShake.Get() != null)
				{
					CameraShake.Get().TriggerShake(1.5f, transform.position, true, 2250f);
				}
				
				Singleton<SoundEffectManager>.Instance.StopClipsTrackingTransform(transform, 0);
				Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_sfxClips, 1.0f, false, transform, false);
			}
		}
		// Updated every frame, so each downward crossing triggers once per descent.
		m_lastPos = transform.position;

	}
}
