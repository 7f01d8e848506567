/*
 * Plays whoosh sounds when the flying hero sweeps past scenery. Each frame Update casts two rays
 * angled 75 degrees left and right of the current velocity and tracks each side's distance from
 * the camera to the hit. When that distance drops by more than 4 units in one frame, Update calls
 * Whoosh. Whoosh picks the near or far clip set and avoids the three clips most recently used by
 * any instance. It then moves one helper object to the hit point and plays the clip there at a
 * speed-scaled volume.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroFlightWhooshes : MonoBehaviour
{
	public float m_volume = 1.0f;

	public float m_nearDistance = 4.0f;
	public float m_maxDistance = 12.0f;

	private float m_proximityLeft = float.MaxValue;
	private float m_proximityRight = float.MaxValue;

	public string[] m_closeSoundClipIds;
	public string[] m_farSoundClipIds;

	private VelocityTracker m_velocity = null;

	private GameObject m_whooshTransform = null;

	private static List<string> ms_whooshHistory = new List<string>(6);

	void Awake()
	{
		m_velocity = GetComponentInChildren<VelocityTracker>();

		// One helper object per component, parented under the runtime root rather than the hero,
		// is reused as the playback position for every whoosh.
		m_whooshTransform = new GameObject("WhooshTransform");
		m_whooshTransform.transform.parent = RuntimeObjects.GetRootObject().transform;

		m_rotLeft = Quaternion.Euler(0.0f, -75.0f, 0.0f);
		m_rotRight = Quaternion.Euler(0.0f, 75.0f, 0.0f);
	}

	private float m_timeSinceWooshLeft = 0.0f;
	private float m_timeSinceWooshRight = 0.0f;

	private Quaternion m_rotLeft;
	private Quaternion m_rotRight;

	void Update()
	{
		m_timeSinceWooshLeft += TimingManager.gameDeltaTime;
		m_timeSinceWooshRight += TimingManager.gameDeltaTime;

		float v = m_velocity.velocity.magnitude;

		// Below this speed the rays are skipped, so both proximities keep their last values.
		if (v < 0.1f)
		{
			return;
		}

		// Speed maps to volume linearly: 25 or less gives 0 (Whoosh then plays nothing), 50 gives
		// 0.5, and 75 or more gives 1.
		float volume = Mathf.Clamp01((v - 25.0f)/50.0f); 

		Vector3 dirN = m_velocity.velocity.normalized;

		Ray rayLeft = new Ray(transform.position, m_rotLeft * dirN);
		Ray rayRight = new Ray(transform.position, m_rotRight * dirN);

		RaycastHit raycastHit = new RaycastHit();
		
		int mask = LayerStateMasks.GetMask(LayerStateMasks.Mask.ObjectPicking);

		if (Physics.Raycast(rayLeft, out raycastHit, m_maxDistance, mask))
		{
			// Distance is measured from the camera to the hit point, not from the hero.
			Vector3 d = raycastHit.point - Camera.main.transform.position;
			float dist = d.magnitude;

			// Positive when the hit is nearer than last frame. After a miss the previous value is
			// MaxValue, so the first hit counts as a huge approach.
			float amountCloser = m_proximityLeft - dist;

			if (amountCloser > 4.0f)
			{
				// amountCloser is above 4 here, so the divisor is positive. Example: 5 closer
				// gives 0.6/0.5 = 1.2 s; 10 closer gives 0.6/3 = 0.2 s; any larger approach is
				// clamped to the 0.2 s floor.
				float interval = Mathf.Max(0.2f, 0.6f / ((amountCloser-4.0f)*0.5f));

				if (m_timeSinceWooshLeft > interval)
				{
					m_timeSinceWooshLeft = 0.0f;
					Whoosh(raycastHit.point, volume, dist < m_nearDistance);
				}
			}
			
			m_proximityLeft = dist;
		}
		else
		{
			// Resetting to MaxValue makes the next hit on this side count as a large approach.
			m_proximityLeft = float.MaxValue;
		}
		
		if (Physics.Raycast(rayRight, out raycastHit, m_maxDistance, mask))
		{
			Vector3 d = raycastHit.point - Camera.main.transform.position;
			float dist = d.magnitude;

			float amountCloser = m_proximityRight - dist;

			if (amountCloser > 4.0f)
			{
				float interval = Mathf.Max(0.2f, 0.6f / ((amountCloser-4.0f)*0.5f));

				if (m_timeSinceWooshRight > interval)
				{
					m_timeSinceWooshRight = 0.0f;
					Whoosh(raycastHit.point, volume, dist < m_nearDistance);
				}
			}
			
			m_proximityRight = dist;
		}
		else
		{
			m_proximityRight = float.MaxValue;
		}
	}

	public void Whoosh(Vector3 pos, float volume, bool near)
	{
		if (volume <= 0.0f)
		{
			return;
		}

		string[] clips = near ? m_closeSoundClipIds : m_farSoundClipIds;

		if (clips.Length == 0)
			return;

		string strClip = clips[Random.Range(0, clips.Length)];

		int cc = 0;
		// At most three rerolls, so a recently used clip can still repeat when the set is small.
		while (ms_whooshHistory.Contains(strClip) && cc < 3)
		{
			cc++;
			strClip = clips[Random.Range(0, clips.Length)];
		}

		ms_whooshHistory.Add (strClip);
		while (ms_whooshHistory.Count > 3)
		{
			ms_whooshHistory.RemoveAt(0);
		}

		m_whooshTransform.transform.position = pos;
		Singleton<SoundEffectManager>.Instance.PlayClip(strClip, m_volume * volume, false, m_whooshTransform.transform, false);
	}
}
