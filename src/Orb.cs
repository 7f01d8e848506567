/*
 * Drives one pooled gem orb through a phase machine, advanced by a half-speed game clock. In an
 * arena, a new orb glides to a point above its floor target and waits. Otherwise it flies straight
 * to a screen-space target. While moving, waiting or decaying, it is collected when the hero comes
 * near, and that starts the flight to the bar. On arrival it deactivates itself, adds its value to
 * the hero's play points and plays a score sound. Deactivation is what frees it for the pool, so
 * CreateOrb resets phase, age and every effect object on each reuse.
 */
using UnityEngine;

public class Orb : MonoBehaviour
{
    private enum OrbPhase
    {
        MoveToPosition,
        Waiting,
        MoveToBar,
        Decaying,
    }

	private OrbPhase m_phase;

	public ParticleSystem	m_collectFXPrefab;
	public ParticleSystem	m_decayFXPrefab;

    public ParticleSystem m_gemPrefab;
    public ParticleSystem m_glowPrefab;

    private int m_value;

    public float m_screenZ = 1f;

	public float	m_moveTime = 3f;
	public float	m_waitTime = 3f;
    public float    m_decayTime = 1f;

	// motion variables
	private float	m_age;
	private Vector3 m_initialPosition;
	private Vector3 m_finalPosition;
	/// <summary>
	/// Maps linear progress from 0 to 1 onto eased progress from 0 to 1. Both move phases use it.
	/// </summary>
	private AnimationCurve	m_moveToCurve = AnimationCurve.EaseInOut( 0f, 0f, 1f, 1f );
    private TrailRenderer[] m_trailRenderers;
    private bool m_isBonus;

    public bool isBonus {
        get { return m_isBonus; }
        set { m_isBonus = value; }
    }

    /// <summary>
    /// Setting each trail's time to zero and then back to its old value drops the points already
    /// laid down but keeps the configured trail length.
    /// </summary>
    public void ResetTrails() {
        foreach (TrailRenderer trail in m_trailRenderers) {
            float time = trail.time;
            trail.time = 0;
            trail.time = time;
        }
    }

    void Awake()
    {
        // The true argument includes inactive children, so trails under disabled effect objects
        // are found too.
        m_trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>(true);
    }

	void Update() 
    {
        // Halving the delta makes m_age run at half game speed, so the default m_moveTime of 3
        // takes 6 game seconds.
        const float speed = 0.5f;
        m_age += TimingManager.gameDeltaTime * speed;
		
        const float height = 0.5f;

		switch ( m_phase )
		{
			case OrbPhase.MoveToPosition:
				{
					Vector3 workingFinal;
                    // Clamping age to m_moveTime keeps a frame that overshoots from passing the
                    // target.
                    float fraction = Mathf.Min(m_age, m_moveTime) / m_moveTime;
					fraction = m_moveToCurve.Evaluate( fraction );
					
					workingFinal = new Vector3( m_finalPosition.x, m_finalPosition.y + height, m_finalPosition.z );
					transform.position = Vector3.Lerp( m_initialPosition, workingFinal, fraction );
					if ( m_age >= m_moveTime )
					{
						m_phase = OrbPhase.Waiting;
						// The leftover age carries into the wait phase rather than being zeroed,
						// so the phase timing does not depend on frame length.
						m_age -= m_moveTime;
					}
                    PickUp();
				}
				break;

			case OrbPhase.Waiting:
                transform.position = new Vector3(m_finalPosition.x, m_finalPosition.y + height, m_finalPosition.z);

			    // In a tutorial with gems set not to expire, the orb waits until it is picked up.
			    bool welvalioTutorial = Singleton<TheGame>.Instance.inTutorial &&
			                       Singleton<TheGame>.Instance.gemsDontExpire;

            	if (m_age >= m_waitTime && !welvalioTutorial) {
            	    m_phase = OrbPhase.Decaying;
            	    m_age -= m_waitTime;

					if( m_decayFXPrefab )
					{
						m_decayFXPrefab.gameObject.SetActive( true );
					}

                    if (m_gemPrefab)
                    {
                        m_gemPrefab.gameObject.SetActive(false);
                    }

                    if (m_glowPrefab) {
                        m_glowPrefab.gameObject.SetActive(false);
                    }
            	}

                PickUp();
				break;

            case OrbPhase.Decaying:
                transform.position = new Vector3(m_finalPosition.x, m_finalPosition.y + height, m_finalPosition.z);
                // After m_decayTime of orb age, the orb deactivates uncollected and returns to the
                // pool without adding its value.
                if (m_age >= m_decayTime) {
                    gameObject.SetActive(false);
                }
                PickUp();
                break;

			case OrbPhase.MoveToBar:
				
				MoveToBar();
                break;
        }
	}

    private void LateUpdate()
    {
        HUDSettings.LiveOrb(transform.position);
    }

    /// <summary>
    /// Distance is measured on the horizontal plane only. A squared distance under 0.5 means within
    /// about 0.71 units. Update does not call this during MoveToBar, so an orb that is already
    /// flying is not collected again.
    /// </summary>
    public void PickUp() {
        HeroControlScript hero = Singleton<TheGame>.Instance.hero;

        Vector3 diff = hero.transform.position - transform.position;
        diff.y = 0;
        float mag_sq = diff.sqrMagnitude;
        if (mag_sq < 0.5f) {
            if (m_isBonus) {
                Singleton<SoundEffectManager>.Instance.PlayClip("Bonus_Gem_Collect", 1.0f, false, transform, true);
            } else {
                Singleton<SoundEffectManager>.Instance.PlayClip("gem_collect", 1.0f, false, transform, true);
            }

            if (m_collectFXPrefab)
            {
                m_collectFXPrefab.gameObject.SetActive(true);
            }

            BeginMoveToBar();
        }
    }

    /// <summary>
    /// From here on, both positions hold screen coordinates: pixels in x and y, depth in z.
    /// OrbManager's normalised point is scaled by the camera size. For example, (0.1, 0.9) on a
    /// 1920x1080 camera gives (192, 972).
    /// </summary>
    private void BeginMoveToBar()
    {
        Camera cam = Singleton<CameraManager>.Instance.theCamera;
        m_age = 0f;
        m_phase = OrbPhase.MoveToBar;


        float screenY = cam.pixelHeight * Singleton<OrbManager>.Instance.m_finalScreenNormalised.y;
        float screenX = cam.pixelWidth * Singleton<OrbManager>.Instance.m_finalScreenNormalised.x;
        m_finalPosition = new Vector3(screenX, screenY, m_screenZ);
        m_initialPosition = cam.WorldToScreenPoint(transform.position);
    }

    private void MoveToBar()
    {
        Camera cam = Singleton<CameraManager>.Instance.theCamera;
        // The flight lasts one unit of m_age, which is two game seconds. Converting back to world
        // space each frame keeps the orb on its screen path while the camera moves.
        float fraction = Mathf.Clamp01(m_age);
		fraction = m_moveToCurve.Evaluate( fraction );
        Vector3 screenpos = Vector3.Lerp(m_initialPosition, m_finalPosition, fraction);
        transform.position = cam.ScreenToWorldPoint(screenpos);

        if (m_age >= 1f)
        {
            // reset trails so they don't render when re-activated.
            ResetTrails();
            gameObject.SetActive(false);
            Singleton<TheGame>.Instance.hero.AddPlayPoints(m_value);
            if (m_isBonus) {
                Singleton<SoundEffectManager>.Instance.PlayClip("Bonus_Gem_Score", 1.0f, false, transform, true);
            } else {
                Singleton<SoundEffectManager>.Instance.PlayClip("gem_score", 1.0f, false);
            }
        }
    }

	// Create ourselves (no we are in pool)
	public Orb CreateOrb( Vector3 origin, Vector3 finalPosition, int value, bool isArena ) 
	{
        // Pooled instances keep the state of their last use, so everything is reset here. When
        // isArena is false, the floor phases are skipped and m_finalPosition is replaced by the
        // bar target.
        m_value = value;
		m_phase = OrbPhase.MoveToPosition;
		transform.position = origin;
		m_initialPosition = origin;
		m_finalPosition = finalPosition;
		gameObject.SetActive( true );
		m_age = 0f;

		if( m_collectFXPrefab )
			m_collectFXPrefab.gameObject.SetActive( false );

		if( m_decayFXPrefab )
			m_decayFXPrefab.gameObject.SetActive( false );

        if (m_gemPrefab)
			m_gemPrefab.gameObject.SetActive( true );

        if (m_glowPrefab)
            m_glowPrefab.gameObject.SetActive(true);
        
        if (!isArena)
        {
            BeginMoveToBar();
        }

		return this;
	}
}
