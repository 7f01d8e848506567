/*
 * Runs a fight-box overlay. Show pauses timing, hides the pause button while remembering whether
 * it was visible, and on the first fight starts a tutorial with the HUD animator held off until
 * Update sees the tutorial close. StartFight then sets both health bars to full and shows the
 * begin-battle banner, and UnPause resumes timing and brings back the pause button if it had been
 * visible. Hide pauses again and shows the win or lose panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class FightboxHUD : MonoBehaviour
{
    private static FightboxHUD m_instance = null;
    public static FightboxHUD Instance
    {
        get
        {
            // The lookup is cached; OnDestroy clears the cache so a later call searches the scene
            // again.
            if (m_instance == null)
            {
                m_instance = GameObject.FindObjectOfType<FightboxHUD>();
            }
            return m_instance;
        }
    }

    public GameObject m_MainHUD;
    public Image m_HeroHealth;
    public Image m_EnemyHealth;
    public GameObject m_WinHUD;
    public GameObject m_LoseHUD;
    public GameObject m_BeginBattle;

    private float m_fHeight;
    private bool m_bInitialised;
    private bool m_WaitingForTutorial;
    /// <summary>
    /// Defaults to true so that calling UnPause before any Show still shows the pause button.
    /// </summary>
    private bool m_bPauseWasVisible = true;

    public void UnPause()
    {
        TimingManager.UnPause();
        if (m_bPauseWasVisible)
        {
            HUDSettings.Instance.ShowPause();
        }

        EnableHUDAnim(false);
        m_BeginBattle.SetActive(false);
    }

    void InitHealth()
    {
        if (m_HeroHealth && !m_bInitialised)
        {
            // Takes the hero bar's horizontal anchor span at full health as the full width for
            // both bars. It is read once, so it must run before any SetHeroHealth call narrows
            // that span.
            m_fHeight = m_HeroHealth.rectTransform.anchorMax.x - m_HeroHealth.rectTransform.anchorMin.x;
            m_bInitialised = true;
        }
    }

    void StartFight()
    {
        InitHealth();

        gameObject.SetActive(true);
        m_BeginBattle.SetActive(true);

        if(m_MainHUD)
        {
            m_MainHUD.SetActive(false);
        }
        SetEnemyHealth(1.0f);
        SetHeroHealth(1.0f);

        Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_delay", 1.0f, false, null, false);
    }

    void EnableHUDAnim(bool bEnabled)
    {
        Animator anim = GetComponent<Animator>();
        anim.enabled = bEnabled;
    }

    public void Show()
    {
        TimingManager.Pause();
        m_bPauseWasVisible = HUDSettings.Instance.IsPauseActive();
        HUDSettings.Instance.HidePause();

        // The key defaults to 1 when absent, so only the first fight sees the tutorial, because it
        // is set to 0 right after.
        int iFirstTime = SaveData.GetInt("HadFight", 1);

        bool bShowTutorial = (iFirstTime == 1) ? true : false;

        SaveData.SetInt("HadFight", 0);

        //Show the tutorial if required
        if (bShowTutorial) //This is the first time we've done a fight box fight - give the tutorial
        {
            TutorialMessage.Instance.m_TutorialSet = 1;
            TutorialMessage.Instance.StartTutorial(false);
            //Disable the animator so we don't start the fight box animation until after the tutorial
            Animator anim = GetComponent<Animator>();
            EnableHUDAnim(false);
            m_WaitingForTutorial = true;
            analyticsSend.SendEvent(analytics_events.arena_fightbox_found);
        }
        else
        {
            analyticsSend.SendEvent(analytics_events.arena_fightbox_revisit);
            EnableHUDAnim(true);
        }

        StartFight();
    }

    public void Hide(bool bWon)
    {

        gameObject.SetActive(false);
        if (m_MainHUD)
        {
            m_MainHUD.SetActive(true);
        }
        HUDSettings.Instance.HidePause();
        // Timing is paused again so the game stays still behind the result panel.
        TimingManager.Pause();

        if (bWon)
        {
            m_WinHUD.SetActive(true);
            analyticsSend.SendEvent(analytics_events.arena_fightbox_win);
        }
        else
        {
            m_LoseHUD.SetActive(true);
            analyticsSend.SendEvent(analytics_events.arena_fightbox_lose);
        }
    }


    public void SetHeroHealth(float fHealth)
    {
        InitHealth();

        var anchorMin = m_HeroHealth.rectTransform.anchorMin;
        // The right edge stays fixed and the left edge moves. For example, anchors 0.1 to 0.4 give
        // a width of 0.3, and a health of 0.5 sets anchorMin.x to 0.4 - 0.15 = 0.25.
        anchorMin.x = m_HeroHealth.rectTransform.anchorMax.x - m_fHeight * fHealth;
        m_HeroHealth.rectTransform.anchorMin = anchorMin;
    }

    public void SetEnemyHealth(float fHealth)
    {
        InitHealth();

        var anchorMax = m_EnemyHealth.rectTransform.anchorMax;
        // The left edge stays fixed and the right edge moves, using the hero bar's width.
        anchorMax.x = m_EnemyHealth.rectTransform.anchorMin.x + m_fHeight * fHealth;
        m_EnemyHealth.rectTransform.anchorMax = anchorMax;
    }

    void Update()
    {
        if(m_WaitingForTutorial)
        {
            // Checked every frame; while no tutorial instance exists, waiting continues.
            if (TutorialMessage.Instance && !TutorialMessage.Instance.IsActive)
            {
                EnableHUDAnim(true);
                m_WaitingForTutorial = false;
            }
        }
    }

    void OnDestroy()
    {
        m_instance = null;
    }
}
