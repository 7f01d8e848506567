/*
 * Runs the in-level HUD: the wave kill counter and wave-start banner, the playpoint gem readout,
 * off-screen orb indicators, the pause panel, fightbox health, and the restart and
 * exit-to-treehouse actions. Wave progress and orb counts are kept in static fields. Other systems
 * can therefore report through static calls such as WaveStart, WaveEnd, SetWaveTotal and LiveOrb
 * without holding a reference. Each Update then reads that shared state, redraws the matching
 * widgets, and in some cases resets it. Start resets the static wave counters, so any SetWaveTotal
 * or WaveStart call made before Start runs is overwritten.
 */
using ArabicSupport;
using UnityEngine;
using UnityEngine.UI;

public class HUDSettings : MonoBehaviour
{
	/// <summary>
	/// WaveStart hands the banner off to Update through this state, and Update sends both WaveStart
	/// and WaveComplete back to Active.
	/// </summary>
	private enum State
	{
		Idle,
		Active,
		WaveComplete,
		WaveStart
	}

	/// <summary>
	/// Seconds of game time that the gem keeps its purple sprite and outline after a playpoint
	/// refresh.
	/// </summary>
	public float m_GemPurpleTime = 0.3f;

	public GameObject m_EnemyWavesHUD;

	public GameObject m_MainHUD;

	public Image m_WaveDigitLeft;

	public Image m_WaveDigitRight;

	public Image m_WaveTotalLeft;

	public Image m_WaveTotalRight;

	public Image m_GemImage;

	public Sprite m_PurpleGemSprite;

	public GameObject m_PurpleGemAnim;

	public WaveStartHUD m_WaveStart;

	public bool m_bShowWaves;

	public Camera m_GauntletCamera;

	public Text m_GemText;

	public Image m_LeftGemAvailableImage;

	public Image m_RightGemAvailableImage;

	public FightboxHUD m_FightboxHUD;

	public GameObject m_TreehouseUnlockedButton;

	public UnlockMessage m_TreehouseUnlockMessage;

	public LevelStartEnd m_LevelStartEnd;

	public GameObject m_Pause;

	/// <summary>
	/// Static, so it outlives this component across the scene reload that Restart starts; -1 means
	/// there is no phase, and wave numbering and the banner skip it.
	/// </summary>
	private static int m_CurrentPhase;

	public static LevelLoad.KnownScenes m_PrevScene = LevelLoad.KnownScenes.None;

	private static AttackWave m_CurrentWave;

	/// <summary>
	/// The last non-negative phase set, which Restart uses as the phase to start from.
	/// </summary>
	private static int m_ValidPhase;

	public Text m_WaveText;

	private Animator m_WaveStartAnimator;

	/// <summary>
	/// Number of waves started in the current phase; SetWaveTotal and Start reset it to 0.
	/// </summary>
	private static int m_nWave;

	private static int m_nWaveTotal;

	private Sprite m_DefaultGemSprite;

	private static HUDSettings m_instance;

	private Text m_LeftGemText;

	private Text m_RightGemText;

	private Outline m_GemOutline;

	/// <summary>
	/// Clip pool for PlayRandomClip when the restart and treehouse buttons are pressed.
	/// </summary>
	private string[] strSFXIDs = new string[8] { "gauntlet_press_1", "gauntlet_press_2", "gauntlet_press_3", "gauntlet_press_4", "gauntlet_press_5", "gauntlet_press_6", "gauntlet_press_7", "gauntlet_press_8" };

	private static int m_nNumEnemiesThisWave;

	/// <summary>
	/// WaveStart sets this to -1 so that the next live count read in Update differs from it and the
	/// counter is redrawn.
	/// </summary>
	private static int m_nNumLiveEnemies;

	private static State m_State;

	private static int m_TotalEnemiesKilled;

	/// <summary>
	/// Records whether the main HUD was visible when Disable ran, so Enable restores that state
	/// instead of always showing it.
	/// </summary>
	private bool m_bWasEnabled = true;

	public bool m_bShowGemIndicators = true;

	/// <summary>
	/// Counts down in Update; while it is positive the gem stays purple.
	/// </summary>
	[HideInInspector]
	public float m_fGemTimer;

	private Color m_BlueOutline = new Color(0.30588236f, 0.7294118f, 0.972549f, 0.5f);

	private Color m_PurpleOutline = new Color(0.8235294f, 0.30588236f, 0.972549f, 0.5f);

	/// <summary>
	/// Playpoint threshold for the next unlock notice; 0 switches the check off.
	/// </summary>
	private int m_playpointsForNextUnlock;

	private bool m_notificationShown;

	private int m_BadGuySpawnCount;

	private int m_CollectedOrbTotal;

	/// <summary>
	/// Game time since the last WaveStart; the first wave's banner waits until this passes 2.3.
	/// </summary>
	private float m_timer;

	/// <summary>
	/// Filled by LiveOrb between frames and cleared by Update once the indicators have shown the
	/// value.
	/// </summary>
	private static int m_LeftOrbCount;

	private static int m_RightOrbCount;

	/// <summary>
	/// Found with FindObjectOfType on first use and cached; OnDestroy clears the cache so the next
	/// access searches again.
	/// </summary>
	public static HUDSettings Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<HUDSettings>();
			}
			return m_instance;
		}
	}

	public static int CurrentPhase
	{
		get
		{
			return m_CurrentPhase;
		}
		set
		{
			m_CurrentPhase = value;
			if (m_CurrentPhase > -1)
			{
				m_ValidPhase = m_CurrentPhase;
			}
		}
	}

	/// <summary>
	/// Takes effect only in ArenaCrashSite. In any other scene the flag is forced false and the
	/// images are left as they are.
	/// </summary>
	public bool ShowGemIndicators
	{
		set
		{
			if (LevelLoad.CurrentLevel == LevelLoad.KnownScenes.ArenaCrashSite)
			{
				m_bShowGemIndicators = value;
				m_LeftGemAvailableImage.gameObject.SetActive(m_bShowGemIndicators);
				m_RightGemAvailableImage.gameObject.SetActive(m_bShowGemIndicators);
			}
			else
			{
				m_bShowGemIndicators = false;
			}
		}
	}

	public static int TotalBadGuysKilled
	{
		get
		{
			return m_TotalEnemiesKilled;
		}
	}

	public void Enable()
	{
		m_MainHUD.gameObject.SetActive(m_bWasEnabled);
		ShowGemIndicators = true;
	}

	/// <summary>
	/// Stores the main HUD's visibility before hiding it, so Enable can put back exactly the state
	/// it had.
	/// </summary>
	public void Disable()
	{
		m_bWasEnabled = m_MainHUD.gameObject.activeSelf;
		m_MainHUD.gameObject.SetActive(false);
		m_TreehouseUnlockedButton.SetActive(false);
		ShowGemIndicators = false;
	}

	private void InitialiseUnlockNotification()
	{
		m_playpointsForNextUnlock = ProgressUI.GetPlaypointsForNextUnlock(SaveData.GetInt("LastUnlockNotifiedPlaypoints"));
	}

	/// <summary>
	/// Shows at most once per component, because nothing resets m_notificationShown. For example,
	/// with a threshold of 100 and playpoints reaching 120, it saves 120, forces the next phase
	/// unlocked, takes the next threshold from 120, and shows the treehouse button while hiding the
	/// wave banner.
	/// </summary>
	private void CheckForUnlockNotification()
	{
		if (LevelLoad.CurrentLevel != LevelLoad.KnownScenes.ArenaCrashSite || m_playpointsForNextUnlock == 0 || m_notificationShown || !(m_TreehouseUnlockedButton != null) || !IsActive() || !(CharacterIntroductions.Instance != null) || !CharacterIntroductions.Instance.IsIdle)
		{
			return;
		}
		int numPlaypoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;
		if (numPlaypoints >= m_playpointsForNextUnlock)
		{
			SaveData.SetInt("LastUnlockNotifiedPlaypoints", numPlaypoints);
			SectionBase currentSection = TheGame.Instance.level.currentSection;
			currentSection.ForceUnlockNextPhase();
			m_playpointsForNextUnlock = ProgressUI.GetPlaypointsForNextUnlock(numPlaypoints);
			m_TreehouseUnlockedButton.SetActive(true);
			m_TreehouseUnlockMessage.Show();
			m_WaveStart.gameObject.SetActive(false);
			m_notificationShown = true;
		}
	}

	public void InitPlaypoints()
	{
		int numPlaypoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;
		if (m_GemImage != null && m_GemText != null)
		{
			m_GemText.text = numPlaypoints.ToString();
			m_GemOutline = m_GemText.gameObject.GetComponent<Outline>();
		}
	}

	/// <summary>
	/// Turns the gem purple for m_GemPurpleTime with the new total, then checks whether the total
	/// has crossed the unlock threshold.
	/// </summary>
	public void RefreshPlayPoints()
	{
		int numPlaypoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;
		if (m_GemImage != null && m_GemText != null)
		{
			m_fGemTimer = m_GemPurpleTime;
			if ((bool)m_GemOutline)
			{
				m_GemOutline.effectColor = m_PurpleOutline;
			}
			m_GemText.text = numPlaypoints.ToString();
			m_GemImage.sprite = m_PurpleGemSprite;
			m_PurpleGemAnim.SetActive(true);
		}
		CheckForUnlockNotification();
	}

	public static void OnAddPlaypoints()
	{
		Instance.RefreshPlayPoints();
	}

	public static void AddToKilledTotal()
	{
		m_TotalEnemiesKilled++;
	}

	public int GetBadGuySpawnCount()
	{
		return m_BadGuySpawnCount;
	}

	public void OnBadGuySpawn()
	{
		m_BadGuySpawnCount++;
	}

	public void OnOrbCollected(int nValue)
	{
		m_CollectedOrbTotal += nValue;
	}

	public int GetCollectedOrbTotal()
	{
		return m_CollectedOrbTotal;
	}

	/// <summary>
	/// Wave HUD widgets are used only when all three references are set; otherwise m_bShowWaves
	/// stays false and the wave code in Update does nothing.
	/// </summary>
	private void Start()
	{
		if (LevelLoad.CurrentLevel == LevelLoad.KnownScenes.ArenaCrashSite)
		{
			m_bShowWaves = true;
		}
		if ((bool)m_Pause && (LevelLoad.CurrentLevel == LevelLoad.KnownScenes.ArenaCrashSite || LevelLoad.CurrentLevel == LevelLoad.KnownScenes.MainRail1))
		{
			Animator component = m_Pause.GetComponent<Animator>();
			if ((bool)component)
			{
				component.enabled = true;
			}
		}
		if (m_EnemyWavesHUD != null && m_WaveText != null && m_WaveStart != null)
		{
			m_EnemyWavesHUD.SetActive(m_bShowWaves);
			m_WaveText.gameObject.SetActive(m_bShowWaves);
			m_WaveStartAnimator = m_WaveStart.GetComponent<Animator>();
		}
		else
		{
			m_bShowWaves = false;
		}
		m_CurrentWave = null;
		m_State = State.Active;
		m_nWave = 0;
		m_nWaveTotal = 0;
		m_TotalEnemiesKilled = 0;
		if ((bool)m_GemImage)
		{
			// The sprite is saved here so that Update can restore it once the purple period ends.
			m_DefaultGemSprite = m_GemImage.sprite;
		}
		if (m_GemText != null)
		{
			int numPlaypoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;
			m_GemText.text = numPlaypoints.ToString();
		}
		m_RightOrbCount = 0;
		m_LeftOrbCount = 0;
		InitialiseUnlockNotification();
		if (m_LeftGemAvailableImage != null)
		{
			m_LeftGemText = m_LeftGemAvailableImage.gameObject.GetComponentInChildren<Text>(true);
		}
		if (m_RightGemAvailableImage != null)
		{
			m_RightGemText = m_RightGemAvailableImage.gameObject.GetComponentInChildren<Text>(true);
		}
	}

	private void UpdateDisplay()
	{
		// Shows killed over total; for example, 8 enemies with 3 still alive gives "5/8".
		m_WaveText.text = m_nNumEnemiesThisWave - m_nNumLiveEnemies + "/" + m_nNumEnemiesThisWave;
	}

	private void Update()
	{
		m_timer += TimingManager.gameDeltaTime;
		// The sprite is only restored on the frame the timer crosses zero, so after that the
		// purple state is never reapplied here.
		if (m_fGemTimer > 0f)
		{
			m_fGemTimer -= TimingManager.gameDeltaTime;
			if (m_fGemTimer <= 0f)
			{
				if ((bool)m_GemOutline)
				{
					m_GemOutline.effectColor = m_BlueOutline;
				}
				m_GemImage.sprite = m_DefaultGemSprite;
			}
		}
		switch (m_State)
		{
		case State.Active:
			// Redraws only when the live count changes, not on every frame.
			if (m_bShowWaves && m_CurrentWave != null)
			{
				int num = m_CurrentWave.NumLiveBadguys();
				if (m_nNumLiveEnemies != num)
				{
					m_nNumLiveEnemies = num;
					UpdateDisplay();
				}
			}
			break;
		case State.WaveComplete:
			m_State = State.Active;
			break;
		case State.WaveStart:
			if (m_bShowWaves && m_CurrentWave != null && m_CurrentPhase != -1)
			{
				bool flag = false;
				MissileCameraManager missileCameraManager = TheGame.Instance.hero.GetHeroProjectileCombatController().missileCameraManager;
				if (missileCameraManager != null)
				{
					flag = missileCameraManager.IsTracking();
				}
				// The first wave waits for 2.3 s of game time, later waves show at once, and any
				// wave waits while the missile camera is tracking. Until then the state stays
				// WaveStart and the check runs again next frame.
				if ((m_nWave > 1 || m_timer > 2.3f) && !flag)
				{
					m_WaveStartAnimator.Play("WaveCompleteShow");
					m_WaveStart.gameObject.SetActive(true);
					m_WaveStartAnimator.playbackTime = 0f;
					// Pads each number with a leading "0": wave 2 of 5 reads "02/05".
					m_WaveStart.m_WaveText.text = "0" + m_nWave + "/0" + m_nWaveTotal;
					Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_delay");
					m_State = State.Active;
				}
			}
			else
			{
				m_State = State.Active;
			}
			break;
		}
		// Off-screen orb counts are drawn and then zeroed, so each frame shows only orbs reported
		// since the previous Update. Pausing (timeScale 0) hides both indicators.
		if (m_bShowGemIndicators && LevelLoad.CurrentLevel == LevelLoad.KnownScenes.ArenaCrashSite && TimingManager.timeScale != 0f)
		{
			m_LeftGemAvailableImage.gameObject.SetActive(m_LeftOrbCount > 0);
			m_RightGemAvailableImage.gameObject.SetActive(m_RightOrbCount > 0);
			m_LeftGemText.text = m_LeftOrbCount.ToString();
			m_RightGemText.text = m_RightOrbCount.ToString();
			m_LeftOrbCount = 0;
			m_RightOrbCount = 0;
		}
		else
		{
			if (m_LeftGemAvailableImage != null)
			{
				m_LeftGemAvailableImage.gameObject.SetActive(value: false);
			}
			if ((bool)m_RightGemAvailableImage)
			{
				m_RightGemAvailableImage.gameObject.SetActive(value: false);
			}
		}
	}

	public bool IsActive()
	{
		return m_State == State.Active;
	}

	/// <summary>
	/// In phase 5 of ArenaCrashSite the wave HUD is switched off and the state is left alone.
	/// Otherwise the wave is stored for Update to track.
	/// </summary>
	public static void WaveStart(AttackWave wave)
	{
		if (LevelLoad.CurrentLevel == LevelLoad.KnownScenes.ArenaCrashSite && m_CurrentPhase == 5 && (bool)m_instance)
		{
			m_instance.m_bShowWaves = false;
			m_instance.m_EnemyWavesHUD.SetActive(value: false);
			m_instance.m_WaveText.gameObject.SetActive(value: false);
		}
		else
		{
			m_CurrentWave = wave;
			if (wave != null)
			{
				m_nNumEnemiesThisWave = wave.m_badGuyPrefabs.Length;
			}
			else
			{
				m_nNumEnemiesThisWave = 0;
			}
			m_nNumLiveEnemies = -1;
			Instance.m_timer = 0f;
			if (m_CurrentPhase > -1)
			{
				if ((bool)CharacterIntroductions.Instance && m_CurrentWave != null)
				{
					// Called before the increment, so it receives a zero-based wave index; the
					// first wave of a phase passes 0 and then m_nWave becomes 1.
					CharacterIntroductions.Instance.CheckEnemyType(m_CurrentPhase, m_nWave, m_CurrentWave.m_initialDelay);
				}
				m_nWave++;
			}
			m_State = State.WaveStart;
		}
	}

	/// <summary>
	/// Call at the start of a phase, before its waves, because it resets the wave counter that
	/// WaveStart increments.
	/// </summary>
	public static void SetWaveTotal(int nTotal)
	{
		m_nWave = 0;
		m_nWaveTotal = nTotal;
	}

	/// <summary>
	/// Clearing the wave stops the Active branch of Update from polling live enemies.
	/// </summary>
	public static void WaveEnd()
	{
		m_nNumLiveEnemies = 0;
		m_CurrentWave = null;
	}

	public void RestartPhase()
	{
		if (m_GauntletCamera != null)
		{
			m_GauntletCamera.gameObject.SetActive(value: false);
		}
		Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
		Restart();
	}

	public void GotoTreehouse()
	{
		if (m_GauntletCamera != null)
		{
			m_GauntletCamera.gameObject.SetActive(value: false);
		}
		Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
		ExitToTreehouse();
	}

	/// <summary>
	/// Reloads the current scene starting at the last valid phase, applying the level's playpoints
	/// before the fade. The HUD is deactivated so it stops updating during the transition.
	/// </summary>
	public static void Restart()
	{
		GameGlobals.Get().m_StartPhase = m_ValidPhase;
		TheGame.Instance.level.currentSection.nextUnityScene = LevelLoad.CurrentLevel;
		TheGame.Instance.hero.ApplyLevelPlaypoints();
		CameraManager.Instance.m_fadeWhilstPaused = true;
		TheGame.Instance.level.currentSection.FadeAndLoadUnityScene();
		if ((bool)Instance)
		{
			Instance.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Saves the current level in m_PrevScene before loading the treehouse.
	/// </summary>
	public static void ExitToTreehouse()
	{
		m_PrevScene = LevelLoad.CurrentLevel;
		TheGame.Instance.level.currentSection.nextUnityScene = LevelLoad.KnownScenes.Treehouse;
		CameraManager.Instance.m_fadeWhilstPaused = true;
		TheGame.Instance.level.currentSection.FadeAndLoadUnityScene();
		TheGame.Instance.hero.ApplyLevelPlaypoints();
		if ((bool)Instance)
		{
			Instance.gameObject.SetActive(value: false);
		}
	}

	public bool IsPauseActive()
	{
		if ((bool)m_Pause)
		{
			return m_Pause.activeSelf;
		}
		return false;
	}

	public void HidePause()
	{
		if ((bool)m_Pause)
		{
			m_Pause.SetActive(value: false);
		}
	}

	public void ShowPause()
	{
		if ((bool)m_Pause)
		{
			m_Pause.SetActive(value: true);
		}
	}

	/// <summary>
	/// Counts only points whose screen x lies outside the screen; visible points are ignored. A
	/// point behind the camera projects mirrored, so its side is swapped. For example, a point
	/// behind the camera with x &lt; 0 counts as right.
	/// </summary>
	public static void LiveOrb(Vector3 vWorldPosition)
	{
		Vector3 vFromCamToObj = vWorldPosition - Camera.main.transform.position;
		float num = Vector3.Dot(vFromCamToObj, Camera.main.transform.forward);
		bool flag = num < 0f;
		Vector3 vector = Camera.main.WorldToScreenPoint(vWorldPosition);
		if (vector.x < 0f)
		{
			if (flag)
			{
				m_RightOrbCount++;
			}
			else
			{
				m_LeftOrbCount++;
			}
		}
		else if (vector.x > (float)Screen.width)
		{
			if (flag)
			{
				m_LeftOrbCount++;
			}
			else
			{
				m_RightOrbCount++;
			}
		}
	}

	/// <summary>
	/// Clears the static references so a later scene does not use a destroyed component or a stale
	/// wave.
	/// </summary>
	private void OnDestroy()
	{
		m_instance = null;
		m_CurrentWave = null;
	}

	public static void ShowFightboxHUD()
	{
		if ((bool)Instance && (bool)Instance.m_FightboxHUD)
		{
			Instance.m_FightboxHUD.Show();
		}
	}

	public static void HideFightboxHUD(bool bWon)
	{
		if ((bool)Instance && (bool)Instance.m_FightboxHUD)
		{
			Instance.m_FightboxHUD.Hide(bWon);
		}
	}

	public static void SetFightboxHealth(float fHero, float fEnemy)
	{
		if ((bool)Instance && (bool)Instance.m_FightboxHUD)
		{
			Instance.m_FightboxHUD.SetHeroHealth(fHero);
			Instance.m_FightboxHUD.SetEnemyHealth(fEnemy);
		}
	}

	/// <summary>
	/// Shows the zero-based phase as one-based, so phase 0 displays 1. The sound plays even when
	/// there is no instance.
	/// </summary>
	public static void ShowStart(int nPhase)
	{
		if (m_instance != null)
		{
			m_instance.m_LevelStartEnd.ShowLevelStart(nPhase + 1);
		}
		Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_delay");
	}

	public static void CancelStart()
	{
		if (m_instance != null)
		{
			m_instance.m_LevelStartEnd.HideAll();
		}
	}
}
