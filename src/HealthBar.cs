/*
 * Shows the hero's health as up to 20 segment images. Start derives the number of segments from
 * initial health and scales the background to that width. Update then enables, on every frame, one
 * segment per m_HealthRatio points of current health. With a ratio of 6, 60 health lights 10
 * segments, and fractions are truncated.
 */
using ArabicSupport;
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
	private const int MaxSegments = 20;

	public Image m_Background;

	public Image[] m_Segments;

	private CharacterHealth m_HeroHealth;

	public float m_HealthRatio = 6f;

	private int m_nNumSegments = MaxSegments;

	private void EvaluateHealth()
	{
		// Truncates toward zero; 59 health at ratio 6 gives 9 segments. Values above 20 still
		// light all 20.
		m_nNumSegments = (int)(m_HeroHealth.health / m_HealthRatio);
		for (int i = 0; i < MaxSegments; i++)
		{
			if (i < m_nNumSegments)
			{
				m_Segments[i].enabled = true;
			}
			else
			{
				m_Segments[i].enabled = false;
			}
		}
	}

	private void InitHealtBar()
	{
		if (m_HeroHealth != null)
		{
			float width = m_Segments[0].rectTransform.rect.width;
			Rect rect = m_Background.rectTransform.rect;
			if (LevelLoad.CurrentLevel != LevelLoad.KnownScenes.BossRail1)
			{
				// Shrinks the right anchor in proportion to initial segments; anchors 0 to 1 with
				// 10 of 20 segments gives anchorMax.x 0.5. BossRail1 keeps the full width.
				float num = m_Background.rectTransform.anchorMin.x + (m_Background.rectTransform.anchorMax.x - m_Background.rectTransform.anchorMin.x) * ((float)m_nNumSegments / MaxSegments);
				m_Background.rectTransform.anchorMax = new Vector2(num, m_Background.rectTransform.anchorMax.y);
			}
			EvaluateHealth();
		}
	}

	private void Start()
	{
		m_HeroHealth = TheGame.Instance.hero.GetComponent<CharacterHealth>();
		Starship.Assert(m_HeroHealth != null, "Failed to get Hero health script?");
		Starship.Assert(m_Segments.Length == MaxSegments, "Health bar doesn't have 20 segments?");
		// Set from initial health before InitHealtBar so the background is sized to the starting
		// segment count.
		m_nNumSegments = (int)(m_HeroHealth.m_initialHealth / m_HealthRatio);
		InitHealtBar();
	}

	private void Update()
	{
		EvaluateHealth();
	}
}
