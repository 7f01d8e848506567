using UnityEngine;

/// <summary>
/// Hit points of the hero or a bad guy. Health starts at m_initialHealth and the character is dead
/// once it reaches zero.
/// </summary>
public class CharacterHealth : MonoBehaviour
{
	public float m_initialHealth = 100f;

	private float m_health;
	private bool m_isDead;
	private bool m_willDie;

	public float health { get { return m_health; } set { m_health = value; } }
	public bool isDead { get { return m_isDead; } set { m_isDead = value; } }
	// Set when a projectile on its way is certain to kill this character.
	public bool willDie { get { return m_willDie; } set { m_willDie = value; } }

	void Awake()
	{
		PhaseReset();
	}

	public void DoDamage(float damage)
	{
		if (m_isDead)
		{
			return;
		}

		m_health -= damage;
		if (m_health <= 0f)
		{
			m_health = 0f;
			m_isDead = true;
		}
	}

	public void KillMeQuick()
	{
		m_health = 0f;
		m_isDead = true;
	}

	// Health pickups refill up to the starting health.
	public void AddPoints(float points)
	{
		if (m_isDead)
		{
			return;
		}

		m_health = Mathf.Min(m_health + points, m_initialHealth);
	}

	// Back to full health at the start of a phase (and for a pooled enemy that is reused).
	public void PhaseReset()
	{
		m_health = m_initialHealth;
		m_isDead = false;
		m_willDie = false;
	}
}
