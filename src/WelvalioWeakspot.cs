/*
 * Once activated, the weak spot alternates on a timer between an inactive window and a vulnerable
 * one. Impacts count only while it is vulnerable. Each one subtracts m_damageAmount from the
 * remaining hits, flashes the material and can shorten the window. The impact that reaches zero
 * hides the renderer, spawns detonation effects, releases gems through OrbManager and deactivates
 * the spot. Every frame the material's cross-fade and colour ease toward targets set by the state.
 * A target HUD appears after a delay, follows the spot on screen, and hides at zero hits or hero
 * death.
 */
using UnityEngine;

public class WelvalioWeakspot : MonoBehaviour {
    public Renderer m_renderer;
    public GameObject m_detonateParticlesPrefab;
    public GameObject m_weakSpotHitEffectsPrefab;
    Material m_material;

    bool m_active;
    bool m_vulnerable;
    bool m_isDestroyed;

    CharacterHealth m_welvalioHealth;
    int m_numHitsRemaining = 1;
    int m_numHitsRequired = 1;
    int m_numGems = 1;

    float m_timeInactive = 1f;
    float m_timeActiveUnhit = 1f;
    float m_timeActiveHit = 1f;

    float m_timer = 1f;

    float m_materialFade;
    float m_targetMaterialFade;
    float m_targetMaterialPulse;
    Color m_materialColor;
    public Color m_targetMaterialColor = new Color(1f, 0f, 0f, 0f);

    /// <summary>
    /// Property IDs are resolved once in Awake, so the per-frame material setters skip string
    /// lookups.
    /// </summary>
    [System.NonSerialized] int Matparam_CrossFade;
    [System.NonSerialized] int Matparam_Colourize;

    public GameObject m_TargetHUD;
    public float m_TargetDelay;
    float m_fTargetHUD_Timer;
    bool m_bDisplayTargetHUD;
    public int m_damageAmount = 1;
    GameObject m_TargetHUDObject;
    WelvalioTargetHUD m_TargetHUDScript;
    Animator[] m_TargetAnimators = new Animator[3];

    bool m_firstImpact = true;
    string[] m_welvalioRoars = new string[]{"Brisario_-_Welvalio_Roar_01", "Brisario_-_Welvalio_Roar_02", "Brisario_-_Welvalio_Roar_03"};

    public bool isVulnerable 
        {get {return m_vulnerable;}}

    public bool isDestroyed
        {get {return m_isDestroyed;}}

    public int numHitsRemaining {
        get {
            return m_numHitsRemaining;
        }
    }

    void Awake() {
        Matparam_CrossFade = Shader.PropertyToID("_CrossFade");
        Matparam_Colourize = Shader.PropertyToID("_Colourize");

        m_welvalioHealth = GetComponentInParent<CharacterHealth>();
        if (m_renderer != null) {
            // Renderer.material gives this object its own material instance, which OnDestroy
            // destroys explicitly.
            m_material = m_renderer.material;
        }
        m_firstImpact = true;
        m_materialColor = m_targetMaterialColor;

        if (m_TargetHUD != null) {
            // The HUD instance lives under the runtime root rather than under this object, and it
            // stays hidden until a vulnerable window opens.
            m_TargetHUDObject = Instantiate(m_TargetHUD);
            m_TargetHUDObject.transform.SetParent(RuntimeObjects.GetRootObject().transform, false );
            m_TargetHUDObject.SetActive(false);
            m_TargetHUDScript = m_TargetHUDObject.GetComponent<WelvalioTargetHUD>();
            m_TargetAnimators[0] = m_TargetHUDScript.m_Corners.GetComponent<Animator>();
            m_TargetAnimators[1] = m_TargetHUDScript.m_InnerCircle.GetComponent<Animator>();
            m_TargetAnimators[2] = m_TargetHUDScript.m_Circle.GetComponent<Animator>();
        }
    }

    void OnDestroy() {
        if (m_material) {
            DestroyImmediate(m_material);
        }
    }

    void Update() {
        if (m_active) {
            m_timer -= TimingManager.gameDeltaTime;

            if ( m_timer <= 0f ) {
                // Entering the vulnerable window arms the HUD to appear after m_TargetDelay and
                // restarts its animations.
                if (m_vulnerable == false) {
                    m_vulnerable = true;
                    // Adding to the timer rather than assigning it carries the overshoot, so the
                    // next window is shortened by however far the timer went past zero.
                    m_timer += m_timeActiveUnhit;
                    m_bDisplayTargetHUD = true;
                    m_fTargetHUD_Timer = m_TargetDelay;

                    if (m_TargetHUDObject) {
                        foreach (Animator i in m_TargetAnimators) {
                            i.Play("Default");
                                            }
                    }
                } else {
                    m_vulnerable = false;
                    m_timer += m_timeInactive;

                    if (m_TargetHUDObject) {
                        foreach (Animator animator in m_TargetAnimators) {
                            animator.Play("Hide");
                        }
                    }
                }
            }

            // While vulnerable, the target fade is 0.275, pulsing once per game second by 22.5
            // percent, which is between about 0.213 and 0.337. Otherwise it is 0.
            m_targetMaterialFade = m_vulnerable ? 0.275f : 0f;
            m_targetMaterialPulse += TimingManager.gameDeltaTime;
            float pulse = Mathf.Cos(m_targetMaterialPulse * Mathf.PI * 2f);
            pulse = 1f + pulse * 0.225f;
            m_targetMaterialFade *= pulse;
        }

        if (m_bDisplayTargetHUD && m_fTargetHUD_Timer <= 0f) {
            m_bDisplayTargetHUD = false;

            if (m_TargetHUDObject) {
                m_TargetHUDObject.SetActive(true);
            }
        }
        m_fTargetHUD_Timer -= TimingManager.gameDeltaTime;

        // The spot's world position is projected to pixels so the HUD panel sits over it.
        Vector3 vScreenSpace = Camera.main.WorldToScreenPoint(transform.position);

        if (m_TargetHUDScript && m_TargetHUDScript.m_Panel) {
            m_TargetHUDScript.m_Panel.transform.position = vScreenSpace;
        }

        if (m_TargetHUDObject != null) {
            if (m_numHitsRemaining == 0 || Singleton<TheGame>.Instance.hero.GetHealth().health == 0.0f ) {
                m_TargetHUDObject.SetActive(false);
            }
        }

        // The easing is per frame: each frame closes 25 percent of the fade gap and 20 percent of
        // the colour gap, so a hit's white flash settles over several frames.
        m_materialFade = Mathf.Lerp(m_materialFade, Mathf.Clamp01(m_targetMaterialFade), 0.25f);
        m_materialColor = Color.Lerp(m_materialColor, m_targetMaterialColor, 0.2f);
        if (m_material != null) {
            m_material.SetFloat(Matparam_CrossFade, m_materialFade);
            m_material.SetColor(Matparam_Colourize, m_materialColor);
        }
    }

    /// <summary>
    /// Stores all settings for later use by the parameterless Activate and starts in the inactive
    /// window, so the first vulnerable window opens after timeInactive.
    /// </summary>
    public void Activate(float timeInactive, float timeActiveUnhit, float timeActiveHit, int numHitsRequired, int numGems, int damageAmount) {
        m_active = true;
        m_vulnerable = false;
        m_isDestroyed = false;
        m_timer = timeInactive;
        m_numHitsRemaining = numHitsRequired;

        m_timeInactive = timeInactive;
        m_timeActiveUnhit = timeActiveUnhit;
        m_timeActiveHit = timeActiveHit;
        m_numHitsRequired = numHitsRequired;

        m_numGems = numGems;
        m_damageAmount = damageAmount;
    }

    /// <summary>
    /// Leaves the HUD and the hit count as they are. The material eases back to no fade through
    /// Update.
    /// </summary>
    public void Deactivate() {
        m_active = false;
        m_vulnerable = false;
        m_targetMaterialFade = 0f;
        m_targetMaterialPulse = 0f;
    }

    /// <summary>
    /// Restarts the cycle with the stored timings, but does not restore m_numHitsRemaining.
    /// </summary>
    public void Activate() {
        m_active = true;
        m_vulnerable = false;
        m_isDestroyed = false;
        m_timer = m_timeInactive;
    }

    public void HandleProjectileImpact(ProjectileBase.ProjectileImpactData data) {
        if (!m_vulnerable || !m_active)
            return;

        // With m_damageAmount at 2 and 3 hits remaining, one impact leaves 1. The next leaves -1,
        // which is clamped to 0 below.
        m_numHitsRemaining -= m_damageAmount;

        m_targetMaterialPulse = 0f;
        m_materialFade = 0.4f;
        m_materialColor = new Color(1f, 1f, 1f, 0f);

        if (m_numHitsRemaining <= 0) {
            m_numHitsRemaining = 0;

            if (m_renderer) { m_renderer.gameObject.SetActive(false); }
            Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_welvalioRoars, 1f, false, transform, true);
            if (m_detonateParticlesPrefab) {
                GameObject effect = Instantiate(m_detonateParticlesPrefab.gameObject) as GameObject;
                effect.transform.position = base.transform.position;
                effect.transform.parent = transform.parent;
                effect.SetActive(true);
                Destroy(effect, 5f);
            }

            m_isDestroyed = true;

            if (m_numGems > 0) {
                // Gem release is spread over 2.5 seconds; 5 gems, for example, come out 0.5 s
                // apart. Passing the transform lets each later gem spawn at the spot's current
                // position.
                Singleton<OrbManager>.Instance.ReleaseTheOrbs(transform, m_numGems, 2.5f / m_numGems);
            }

            Deactivate(); 
        }
        else {
            // Only the first non-fatal impact since Awake roars. The fatal impact roars every
            // time.
            if (m_firstImpact) {
                Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_welvalioRoars, 1f, false, transform, true);
                m_firstImpact = false;
            }

            // The remaining vulnerable time is capped at m_timeActiveHit, so a hit can shorten the
            // window but never lengthen it.
            if (m_timer > m_timeActiveHit) {
                m_timer = m_timeActiveHit;
            }

            if (m_weakSpotHitEffectsPrefab) {
                GameObject effect = Instantiate(m_weakSpotHitEffectsPrefab.gameObject) as GameObject;
                effect.transform.position = base.transform.position;
                effect.transform.parent = transform.parent;
                effect.SetActive(true);
                Destroy(effect, 3f);
            }
        }
    }

}
