/*
 * Plays random voice clips from an enemy at random intervals while it is neither dead nor frozen.
 * Awake seeds a countdown between the min and max gaps, and Start may fire one line at once.
 * Update counts down in game time and calls Jabber when the countdown runs out. Jabber enforces a
 * three-second gap, rerolls the countdown and avoids the clips most recently played by any
 * instance, using a shared static history.
 */
using UnityEngine;
using System.Collections.Generic;

public class BadGuyJabbering : MonoBehaviour
{
	public string[] m_soundClipIds;
	public float m_volume = 1.0f;

	public float m_probabiltyAtStart = 0.7f;

	public float m_minTimeBetweenJabbers = 4.0f;
	public float m_maxTimeBetweenJabbers = 10.0f;

	private float m_timer;
	/// <summary>
	/// Starts at MaxValue so the first Jabber, including one from Start, passes the three-second
	/// gap check.
	/// </summary>
	private float m_timeSinceLast = float.MaxValue;

	private BadGuy m_badGuy;

	private static List<string> ms_jabberHistory = new List<string>(6);

	void Awake()
	{
		m_badGuy = GetComponent<BadGuy>();
		m_timer = Random.Range(m_minTimeBetweenJabbers, m_maxTimeBetweenJabbers);
	}

	void Start()
	{
		if (Random.Range(0.0f, 1.0f) < m_probabiltyAtStart)
		{
			Jabber();
		}
	}

	void Update()
	{
		if (m_badGuy.IsDead() || m_badGuy.IsFrozen())
		{
			return;
		}

		m_timer -= TimingManager.gameDeltaTime;
		m_timeSinceLast += TimingManager.gameDeltaTime;

		if (m_timer <= 0.0f)
		{
			Jabber();
		}
	}

	public void Jabber()
	{
		// If the countdown hit zero but this check blocks (possible only when
		// m_minTimeBetweenJabbers is below 3), the timer stays non-positive and Update retries
		// every frame until the gap has passed.
		if (m_timeSinceLast < 3.0f)
		{
			return;
		}

		m_timeSinceLast = 0.0f;
		// The countdown is rerolled before the clip check, so an empty clip list still keeps the
		// timing going.
		m_timer = Random.Range(m_minTimeBetweenJabbers, m_maxTimeBetweenJabbers);

		//////////////////////////////////////////////////////////////

		if (m_soundClipIds.Length == 0)
			return;

		string strClip = m_soundClipIds[Random.Range(0, m_soundClipIds.Length)];

		int cc = 0;
		// Rerolls at most three times when the pick is among the recent clips, so with few clips a
		// repeat can still play.
		while (ms_jabberHistory.Contains(strClip) && cc < 3)
		{
			cc++;
			strClip = m_soundClipIds[Random.Range(0, m_soundClipIds.Length)];
		}

		ms_jabberHistory.Add (strClip);
		// Keeps only the newest three ids; the list is static, so every enemy shares it.
		while (ms_jabberHistory.Count > 3)
		{
			ms_jabberHistory.RemoveAt(0);
		}

		Singleton<SoundEffectManager>.Instance.PlayClip(strClip, m_volume, false, transform, true);
	}
}
