using UnityEngine;

/// <summary>
/// The hero's shield: after a hit the shield goes up for a short window in which the hero takes no
/// damage and enemy projectiles that reach it are destroyed. Tutorials can force the hero
/// invulnerable without raising the shield.
/// </summary>
public class HeroShield : MonoBehaviour
{
	public float m_shieldDuration = 2f;
	public float m_shieldRadius = 1.5f;
	// Shown while the shield is up; its position is the shield's centre.
	public GameObject m_shieldObject;

	private float m_shieldTimeLeft;
	private bool m_forcedInvulnerable;

	public bool invulnerable { get { return m_forcedInvulnerable || IsShieldActive(); } }

	void Start()
	{
		ShowShield(false);
	}

	void Update()
	{
		if (m_shieldTimeLeft > 0f)
		{
			m_shieldTimeLeft -= TimingManager.gameDeltaTime;
			if (m_shieldTimeLeft <= 0f)
			{
				EndShield();
			}
		}
	}

	public bool IsShieldActive()
	{
		return m_shieldTimeLeft > 0f;
	}

	public bool DoesHitShield(Transform projectile)
	{
		if (!IsShieldActive())
		{
			return false;
		}

		// Around the hero when no shield object places it.
		Vector3 centre = (m_shieldObject != null) ? m_shieldObject.transform.position : transform.position;
		return (projectile.position - centre).sqrMagnitude <= m_shieldRadius * m_shieldRadius;
	}

	public void BeginInvulnerable()
	{
		m_shieldTimeLeft = m_shieldDuration;
		ShowShield(true);
	}

	public void EndInvulnerable()
	{
		m_forcedInvulnerable = false;
		EndShield();
	}

	public void ForceInvulnerable()
	{
		m_forcedInvulnerable = true;
	}

	public void EndShield()
	{
		m_shieldTimeLeft = 0f;
		ShowShield(false);
	}

	private void ShowShield(bool show)
	{
		if (m_shieldObject != null)
		{
			m_shieldObject.SetActive(show);
		}
	}
}
