using UnityEngine;

/// <summary>
/// Ground wind effect that comes and envelops the player when they evade.
/// </summary>
public class EvadeEffects : MonoBehaviour
{
	/// <summary>
	/// Total effect duration.
	/// </summary>
	public float m_duration = 0.15f;

	/// <summary>
	/// The initial scale of the ground wind.
	/// </summary>
	public float m_startScale = 0.25f;

	/// <summary>
	/// The final scale of the ground wind when animation has finished playing.
	/// </summary>
	public float m_endScale = 3.5f;

	private float m_timer = 0f;

	void OnEnable()
	{
		// Reset so re-enabling replays the effect.
		m_timer = 0f;
	}

	void Update()
	{
		m_timer += TimingManager.gameDeltaTime;

		// Clamping makes the last frame draw exactly the end scale. m_duration must be positive,
		// or the ratio is 0/0.
		if (m_timer >= m_duration)
		{	
			m_timer = m_duration;
			gameObject.SetActive(false);
		}

		float scale = Mathf.Lerp(m_startScale, m_endScale, m_timer / m_duration);
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
