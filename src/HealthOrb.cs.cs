/*
 * Drives one pooled health pickup from the spot where it spawns to a fixed point on screen, then
 * credits the hero. CreateOrb resets the visual children and records the start and end screen
 * points. Update then advances the age, and MoveToBar interpolates in screen space and converts
 * back to world space each frame. When the orb arrives it hides itself, which returns it to
 * HealthOrbManager's pool.
 */
using UnityEngine;

public class HealthOrb : MonoBehaviour
{
	float m_age = 0f;
	AnimationCurve m_moveToCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	Vector3 m_initialPosition;
	Vector3 m_finalPosition;
	public float m_screenZ = 1f;

	public ParticleSystem m_collectFXPrefab;
    public ParticleSystem m_decayFXPrefab;
	public ParticleSystem m_gemPrefab;
	public ParticleSystem m_glowPrefab;

	/// <summary>
	/// These are cached in Awake, including inactive children, so ResetTrails can reach every
	/// trail.
	/// </summary>
	TrailRenderer[] m_trailRenderers;

	public void ResetTrails()
	{
		foreach (TrailRenderer tr in m_trailRenderers)
		{
			// Zeroing the trail's time and then restoring it clears its existing points, so a
			// reused orb does not streak in from where it last was.
			float prevTime = tr.time;
			tr.time = 0f;
			tr.time = prevTime;
		}
	}

	void Awake()
	{
		m_trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>( true );
	}

	// Update is called once per frame
	void Update ()
	{
		// Age grows at half the game's time rate, so the flight lasts two seconds of game time.
		m_age += TimingManager.gameDeltaTime * 0.5f;
		MoveToBar();
	}

	void BeginMoveToBar()
	{
		Camera cam = Singleton<CameraManager>.Instance.theCamera;
		
		m_age = 0f;

		// The target is a fraction of the screen size. With the default (0.1, 0.9) on a 1000x800
		// view, it lands at (100, 720) pixels.
		float healthY = cam.pixelHeight * Singleton<HealthOrbManager>.Instance.m_finalScreenNormalised.y;
		float healthX = cam.pixelWidth * Singleton<HealthOrbManager>.Instance.m_finalScreenNormalised.x;
		m_finalPosition = new Vector3(healthX, healthY, m_screenZ);
		// This replaces the world-space origin that CreateOrb stored with its screen-space point,
		// which is what MoveToBar interpolates from.
		m_initialPosition = cam.WorldToScreenPoint(transform.position);
	}

	void MoveToBar()
	{
		Camera cam = Singleton<CameraManager>.Instance.theCamera;
		float t = Mathf.Clamp01(m_age);
		t = m_moveToCurve.Evaluate(t);
		Vector3 currentPosition = Vector3.Lerp(m_initialPosition, m_finalPosition, t);
		// The z value also blends from the orb's starting depth to m_screenZ, so the orb moves
		// toward the camera as it flies.
		transform.position = cam.ScreenToWorldPoint(currentPosition);

		if (m_age >= 1f)
		{
			ResetTrails();
			gameObject.SetActive(false);

			Singleton<TheGame>.Instance.hero.AddHealthPoints(6f);
			
			Singleton<SoundEffectManager>.Instance.PlayClip("gem_score", 1.0f, false, null, false);
		}
	}

	public HealthOrb CreateOrb(Vector3 origin)
	{
		transform.position = origin;
		m_initialPosition = origin;
		gameObject.SetActive(true);
		m_age = 0f;

		if(m_collectFXPrefab)
		{
			m_collectFXPrefab.gameObject.SetActive(false);
		}
        if(m_decayFXPrefab)
        {
            m_decayFXPrefab.gameObject.SetActive(false);
        }
		if(m_gemPrefab)
		{
			m_gemPrefab.gameObject.SetActive(true);
		}
		if(m_glowPrefab)
		{
			m_glowPrefab.gameObject.SetActive(true);
		}
		
		BeginMoveToBar();
		
		return this;
	}
}
