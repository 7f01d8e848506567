/*
 * Runs the in-game tutorial: a paged help carousel built from prefabs loaded through Resources,
 * plus single-screen overlays shown when a suit item is completed or a tutorial type is triggered.
 * Opening either kind desaturates the tonemap, pauses TimingManager (remembering whether it was
 * already paused), hides the HUD and in most paths ducks music; HideHelp, EndTutorial and
 * HideGauntletHelp undo this. The carousel keeps up to three instantiated pages in m_Objects,
 * which NextPage and PrevPage set sliding and Update animates and rotates. Callers reach the
 * scene's instance through the lazily found static Instance, and the first-run flag is persisted
 * per scene through the ISaveData methods.
 */
using UnityEngine;
using Arabic_Support;

public class TutorialMessage : MonoBehaviour, ISaveData {

	[HideInInspector]
	public int m_TutorialSet = 0;

	/// <summary>
	/// Visible means the carousel is idle, NextPage and PrevPage mean a slide is animating, and
	/// UnlockedTutorial means a single overlay sits in slot 0.
	/// </summary>
	public enum State 
	{	
		Hidden 			= 0,
		Visible 		= 1,
		NextPage 		= 2,
		PrevPage        = 3,
		UnlockedTutorial = 4,
	};
	private State m_State = State.Hidden;

	private static TutorialMessage m_instance;

	/// <summary>
	/// Found with FindObjectOfType on first access and cached until OnDestroy clears it; returns
	/// null when no TutorialMessage exists in the scene.
	/// </summary>
	public static TutorialMessage Instance {
		get {
			if ( m_instance == null ) // find it lazily
				m_instance = FindObjectOfType<TutorialMessage>();
			
			return m_instance;
		}
		
	}
	
	/// <summary>
	/// True in every state except Hidden, including mid-slide and while an unlock overlay is up.
	/// </summary>
	public bool IsActive
	{ get { return m_State != State.Hidden; } }

	public ArenaCombat m_InitialTutorialSection;
	private int m_Page = 0;
	/// <summary>
	/// Three page slots. When the carousel is idle slot 0 is on screen, slot 1 sits one page width
	/// to its right and slot 2 two widths right. Overlays use slot 0 only.
	/// </summary>
	GameObject[] m_Objects = new GameObject[3];
	public GameObject m_HUD;
	private MyTonemap m_tonemap;
	/// <summary>
	/// 0 means the first-run tutorial has not been shown in this scene; written per scene by
	/// SaveSaveData.
	/// </summary>
	[SaveDataField(true, SaveDataType.SceneSpecific)]
	private int m_FirstRun = 0;

	private string[] strSFXIDs = new string[] {"gauntlet_press_1", "gauntlet_press_2", "gauntlet_press_3", "gauntlet_press_4", "gauntlet_press_5",
											   "gauntlet_press_6", "gauntlet_press_7", "gauntlet_press_8" };


	//Tutorial set now separated by pages
	public TutorialSet[] ResourceNames;
	/// <summary>
	/// Each value's number indexes m_TriggeredTutorials in LoadTutorial(TutorialType), so
	/// EndFightBox (5) needs at least six entries.
	/// </summary>
	public enum TutorialType
	{
		TapShoot		= 0,
		SwipeCollect	= 1,
		TapCatch		= 2,
		StartFightbox   = 3,
		WellDone        = 4,
		EndFightBox		= 5,
	}


	[System.Serializable]
	public struct TutorialSet
	{
		public string[]   Items;
	};
	/// <summary>
	/// Links a progress item's GameObject name to the overlay prefab shown once that item
	/// completes; m_Section, when set, is pushed onto the level as the overlay opens.
	/// </summary>
	[System.Serializable]
	public struct UnlockTutorial
	{
		public string SuitItem;
		public string ResourceName;
		public ArenaCombat m_Section;
	}
	
	public UnlockTutorial[] m_UnlockedItems;
	/// <summary>
	/// Prefab names for triggered tutorials, indexed by TutorialType value.
	/// </summary>
	public string[] m_TriggeredTutorials;

	/// <summary>
	/// True when a ProgressItemSuitComponent or ProgressItemMulti whose GameObject name equals
	/// strItemName is in the Completed state; an unknown name or an incomplete item gives false.
	/// </summary>
	bool IsComplete(string strItemName)
	{
		ProgressItemSuitComponent[] all = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();

		foreach(ProgressItemSuitComponent item in all)
		{
			if(item.progressState == ProgressItem.ProgressState.Completed)
			{
				if(item.gameObject.name == strItemName)
				{
					return true;
				}
			}
		}

		ProgressItemMulti[] multi = GameData.Get().GetAllProgressItems<ProgressItemMulti>();
		
		foreach(ProgressItemMulti item in multi)
		{
			if(item.progressState == ProgressItem.ProgressState.Completed)
			{
				if(item.gameObject.name == strItemName)
				{
					return true;
				}
			}
		}

		return false;
	}

	public bool FirstRun
	{
		get { return (m_FirstRun == 0); }
	}

	public GameObject m_GauntletMask;
	bool m_bGauntlet = false;

	/// <summary>
	/// Instantiates a single overlay prefab and returns null if Resources has none by that name, so
	/// callers must check. In gauntlet mode it goes under the mask, scaled by screen size over mask
	/// rect size: a 1920x1080 screen over a 960x540 mask gives scale 2,2. Anchors are then
	/// stretched so it fills its parent.
	/// </summary>
	GameObject LoadTutorial(string ResourceName)
	{
		GameObject resource = Resources.Load(ResourceName) as GameObject;
		GameObject go = null;

		if(resource != null)
		{
			go = Instantiate(resource, Vector3.zero, Quaternion.identity) as GameObject;

			if(m_bGauntlet)
			{
				go.transform.SetParent(m_GauntletMask.transform);
				RectTransform trans = (RectTransform)m_GauntletMask.transform;

				Vector3 scale = new Vector3(Screen.width/trans.rect.width, Screen.height/trans.rect.height);

				go.transform.localScale = scale;
			}
			else
			{
				go.transform.SetParent(transform);
			}
			
			go.transform.position = Vector3.zero;
			
			RectTransform trans2 = go.GetComponent<RectTransform>();
			trans2.anchoredPosition = Vector2.zero;
			trans2.sizeDelta = Vector2.zero;
			trans2.anchorMin = Vector2.zero;
			trans2.anchorMax = Vector2.one;

			go.SetActive(true);
		}
		return go;
	}

	/// <summary>
	/// Static so UnlockMessage can share the duck and restore pair; this is the volume RestoreMusic
	/// writes back.
	/// </summary>
	static float m_PrevMusicVolume = 1.0f;
	static bool m_musicDucked = false;

	public static bool musicDucked
	{
		get { return m_musicDucked; }
	}

	/// <summary>
	/// Stores the current music volume and drops it to 0.4, but leaves a muted volume of 0 at 0;
	/// RestoreMusic later writes the stored value back.
	/// </summary>
	public static void DuckMusic()
	{
		m_PrevMusicVolume = Singleton<MusicManager>.Instance.musicVolume;

		if(m_PrevMusicVolume != 0)
		{
			Singleton<MusicManager>.Instance.musicVolume = 0.4f;
		}

		m_musicDucked = true;
	}

	public static void RestoreMusic()
	{
		Singleton<MusicManager>.Instance.musicVolume = m_PrevMusicVolume;

		m_musicDucked = false;
	}
	/// <summary>
	/// Gauntlet mode shows the mask instead of ducking music and playing the delay clip; either way
	/// the current page set is then opened through ShowHelp.
	/// </summary>
	public void StartTutorial(bool bGauntlet = false)
	{
		m_bGauntlet = bGauntlet;
		
		Singleton<CameraManager>.Instance.m_fadeWhilstPaused = true;

		HUDSettings.Instance.m_LevelStartEnd.gameObject.SetActive(false);

		

		if(!bGauntlet)
		{
			DuckMusic();
			
			Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_delay");
		}
		else
		{
			m_GauntletMask.SetActive(true);
		}
		
		ShowHelp();
	}



	/// <summary>
	/// Caches the camera's tonemap, which the hide paths later dereference, then picks what to
	/// show. On MainRail1 with the current section's m_PhaseUnlock at 3 it reports the achievement
	/// and forces tutorial set 1 to run as a first run. On a first run the paged help opens;
	/// otherwise at most one unlock overlay is shown: the first m_UnlockedItems entry not yet
	/// flagged in SaveData whose suit item is complete.
	/// </summary>
	public void CheckStartTutorial()
	{
		m_tonemap = Singleton<CameraManager>.Instance.theCamera.GetComponent<MyTonemap>();
		
		if(LevelLoad.CurrentLevel == LevelLoad.KnownScenes.MainRail1 && Singleton<TheGame>.Instance.level.currentSection.m_PhaseUnlock == 3)
		{
			Achievements.ReportAchievement(Achievements.Achieved.CleanSkies, 100);
			
			m_FirstRun = 0;
			m_TutorialSet = 1;
		}
		
		if(m_FirstRun == 0)
		{
			m_FirstRun = 1;
			StartTutorial();
		}
		else
		{
			foreach(UnlockTutorial unlocked in m_UnlockedItems)
			{
				// The key "Tutorial" plus the resource name records that this overlay was shown;
				// it is set and saved before the prefab is loaded.
				if(SaveData.GetInt("Tutorial" + unlocked.ResourceName, 0) == 0)
				{
					if(IsComplete(unlocked.SuitItem))
					{
						SaveData.SetInt("Tutorial"+unlocked.ResourceName, 1);
						SaveData.Save();
						
						m_bGauntlet = false;
						m_Objects[0] = LoadTutorial(unlocked.ResourceName);
						
						if(m_Objects[0] != null)
						{
							HUDSettings.Instance.m_LevelStartEnd.gameObject.SetActive(false);
							m_State = State.UnlockedTutorial;
							m_bWasPaused = TimingManager.IsPaused;
							TimingManager.Pause();
							Singleton<CameraManager>.Instance.m_fadeWhilstPaused = true;
							SetSaturation();
							DuckMusic();
							Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_delay");					
							
							if(unlocked.m_Section)
							{
								Singleton<TheGame>.Instance.level.PushSection(unlocked.m_Section);
							}
							
							if(m_HUD)
							{
								m_HUD.SetActive(false);
							}
						}
						else
						{
							Starship.Log("Failed to load tutorial - " + unlocked.ResourceName);
						}
						// Stops after the first matching entry whether or not its prefab loaded.
						break;
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// The ducked flag is static and outlives the previous instance, so a fresh component starts
	/// from not ducked.
	/// </summary>
	void Awake()
	{
		m_musicDucked = false;
	}

	void Start()
	{

		Starship.Log("Tutorials Enabled..");
	}
	
	/// <summary>
	/// Shows the overlay for a triggered tutorial, closing any unlock overlay first. Returns true
	/// only when the prefab loaded; an enum value at or past m_TriggeredTutorials.Length logs and
	/// returns false, as does a missing prefab. The pause state is recorded before pausing so
	/// EndTutorial unpauses only if the game was not already paused.
	/// </summary>
	public bool LoadTutorial(TutorialType tutorial)
	{
		if(m_State == State.UnlockedTutorial)
		{
			EndTutorial();
		}
		
		Starship.Assert(m_State == State.Hidden, "Loading a new tutorial while tutorials are already active?");
		
		int value = (int)tutorial;
		if(value < m_TriggeredTutorials.Length)
		{
			m_bGauntlet = false;

			m_Objects[0] = LoadTutorial(m_TriggeredTutorials[value]);
			
			if(m_Objects[0]!= null)
			{
				m_State = State.UnlockedTutorial;
				m_bWasPaused = TimingManager.IsPaused;
				TimingManager.Pause();
				Singleton<CameraManager>.Instance.m_fadeWhilstPaused = true;
				SetSaturation();
				
				if(m_HUD)
				{
					m_HUD.SetActive(false);
				}
				DuckMusic();
				Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_delay");					
				gameObject.SetActive(true);
				return true;
			}

		}
		else
		{
			Starship.Log("Tutorial out of range? " + tutorial.ToString());
		}
		
		return false;
	}
	
	/// <summary>
	/// A page of the current set is locked when its prefab name matches, ignoring case, an unlock
	/// entry whose suit item is not complete. Pages past the end and pages with no unlock entry
	/// count as unlocked.
	/// </summary>
	public bool PageIsLocked(int nPage)
	{
		if(nPage < ResourceNames[m_TutorialSet].Items.Length)
		{
			string strName = ResourceNames[m_TutorialSet].Items[nPage];
			
			foreach(UnlockTutorial unlocked in m_UnlockedItems)
			{
				if(unlocked.ResourceName.Equals(strName, System.StringComparison.InvariantCultureIgnoreCase))
				{
					if(IsComplete(unlocked.SuitItem) == false)
					{
						return true;
					}
				}
			}

		}

		return false;
	}
	
	/// <summary>
	/// Ignored unless the carousel is idle. Stepping past the last page closes the help; otherwise
	/// a slide starts and Update finishes it by rotating slots. With 3 pages, pressing on page 2
	/// makes m_Page 3 and runs HideHelp; m_Page stays 3 until ShowHelp resets it.
	/// </summary>
	public void NextPage()
	{
		if(m_State == State.Visible)
		{
			m_Page++;
			if(m_Page >= ResourceNames[m_TutorialSet].Items.Length)
			{
				Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
				HideHelp();
			}
			else
			{
				Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
				
				// Landing on the last page outside gauntlet mode hides slot 2 for the slide;
				// PrevPage turns every filled slot back on.
				if(m_Page == ResourceNames[m_TutorialSet].Items.Length -1)
				{
					if(!m_bGauntlet)
					{
						if(m_Objects[2])
						{
							m_Objects[2].SetActive(false);
						}
					}
				}
				
				m_fTimer = 0;
				m_State = State.NextPage;
			}
		}
	}

	/// <summary>
	/// Seconds a slide takes; m_NextPageCurve maps the elapsed fraction 0 to 1 onto the fraction of
	/// a page width moved.
	/// </summary>
	public float m_NextPageMoveTime = 0.5f;
	public AnimationCurve m_NextPageCurve;

	/// <summary>
	/// Ignored unless idle; on page 0 it only puts m_Page back to 0. Otherwise slots rotate right,
	/// so the page held in slot 2 becomes slot 0 and the old slots 0 and 1 move to 1 and 2, then
	/// the page before the new current one replaces whatever moved into slot 2. Update then slides
	/// everything right into place.
	/// </summary>
	public void PrevPage()
	{
		if(m_State == State.Visible)
		{
			m_Page--;

			if(m_Page >= 0)
			{
				Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);

				
				// Re-enables slots, including one NextPage hid on reaching the last page.
				for(int i=0; i<3; i++)
				{
					if(m_Objects[i])
					{
						m_Objects[i].SetActive(true);
					}
				}
				
				m_fTimer = 0;
				m_State = State.PrevPage;
				
				
				
				GameObject temp = m_Objects[2];
				
				for(int i=2;i>=0; i--)
				{
					if(i == 0)
					{
						m_Objects[0] = temp;
					}
					else
					{
						m_Objects[i] = m_Objects[i-1];
					}
				}
				
				LoadPage(2, 2, m_Page-1);
			}
			else
			{
				m_Page = 0;
			}
		}

	}

	/// <summary>
	/// Gauntlet pages on screens wider than 1.35:1 are narrowed to a 4:3 width: at 1920x1080 the
	/// aspect is 1.778 and the result is 1.333/1.778 = 0.75. Non-gauntlet pages and narrower
	/// screens get 1.
	/// </summary>
	private float GetAspectCorrection()
	{
		if(m_bGauntlet)
		{
			float aspect = Screen.width/(float)Screen.height;
			if(aspect > 1.35f)
			{
				float baseAspect = 4/3f;
				
				return baseAspect/aspect;
			}
		}
		return 1;
	}

	/// <summary>
	/// Fraction of the corrected screen width trimmed from each page's width and spacing; 0.1 on a
	/// 1920-wide screen leaves 1728.
	/// </summary>
	public float m_fMargin = 0.1f;

	/// <summary>
	/// Instantiates page nPage of the current set into slot nObj, destroying whatever the slot
	/// held, and places it nOffset page widths right of the origin. A page outside the set leaves
	/// the slot untouched. Non-gauntlet at 1920 wide with margin 0.1 and nOffset 2 gives x = 3456.
	/// </summary>
	void LoadPage(int nOffset, int nObj, int nPage)
	{
		if(nPage < ResourceNames[m_TutorialSet].Items.Length && nPage >= 0)
		{
			GameObject resource;
			
			float aspectCorrection = GetAspectCorrection();
			
			float width = Screen.width*aspectCorrection;
			float imageSize = width - (width*m_fMargin);
			
			if(m_Objects[nObj] != null)
			{
				m_Objects[nObj].SetActive(false);
				Object.Destroy(m_Objects[nObj]);
				m_Objects[nObj] = null;
				Resources.UnloadUnusedAssets();
			}
			
			resource = Resources.Load(ResourceNames[m_TutorialSet].Items[nPage]) as GameObject;
			
			if(resource)
			{
				GameObject go = Instantiate(resource, Vector3.zero, Quaternion.identity) as GameObject;
				
				m_Objects[nObj] = go;
				RectTransform trans = go.GetComponent<RectTransform>();
				
				if(m_bGauntlet)
				{
					go.transform.parent = m_GauntletMask.transform;
				}
				else
				{
					go.transform.parent = transform;
				}
				
				trans.sizeDelta = Vector2.zero;
				
				
				go.transform.position = Vector3.zero;
				
				
				trans.anchoredPosition = Vector2.zero;	
				trans.anchorMin = Vector2.zero;
				trans.anchorMax = Vector2.one;
				
				Vector3 offset = go.transform.position;
				offset.x +=  imageSize*nOffset;
				go.transform.position = offset;
				
				
				if(m_bGauntlet)
				{
					RectTransform parentTrans = (RectTransform)m_GauntletMask.transform;
					
					Vector2 scale = new Vector2(Screen.width/parentTrans.rect.width, Screen.height/parentTrans.rect.height);
					
					scale.x *= aspectCorrection;
					
					// Widens the anchors so the page spans scale times the mask, centred: scale
					// (2,1) gives anchorMin (-0.5,0) and anchorMax (1.5,1).
					trans.anchorMin   = -(scale-Vector2.one)/2.0f;
					trans.anchorMax   = Vector2.one + ((scale-Vector2.one)/2.0f);
					
					TutorialNextPageButton button = go.GetComponent<TutorialNextPageButton>();
					button.GauntletVersion();
					
					// Because of the else-if, page 0 only loses Previous; later pages lose Next on
					// the last page or when the next page is locked.
					if(nPage == 0)
					{
						button.m_Previous.SetActive(false);
					}
					else if(nPage == ResourceNames[m_TutorialSet].Items.Length-1 || PageIsLocked(nPage+1))
					{
						button.m_Next.SetActive(false);
					}
				}
				
				go.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Closes a single overlay and does nothing in any other state. Restores saturation and music,
	/// unpauses only if the game was not paused when the overlay opened, and shows the HUD again
	/// unless the current section's m_PhaseUnlock is -1. m_tonemap must already be cached by
	/// CheckStartTutorial.
	/// </summary>
	public void EndTutorial()
	{
		if(m_State == State.UnlockedTutorial)
		{
			if(m_Objects[0])
			{
				Object.Destroy(m_Objects[0]);
				m_Objects[0] = null;
				Resources.UnloadUnusedAssets();
				
			}
			m_tonemap.Saturation = m_tonemap.originalSaturation;

			Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);

			if(!m_bWasPaused)
			{
				TimingManager.UnPause();
			}
			
			Singleton<CameraManager>.Instance.m_fadeWhilstPaused = false;
			RestoreMusic();

			m_State = State.Hidden;
			
			if(m_HUD && Singleton<TheGame>.Instance.level.currentSection.m_PhaseUnlock != -1)
			{
				m_HUD.SetActive(true);
			}
			
			if(m_GauntletMask)
			{
				m_GauntletMask.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Closes the paged help from the idle state only, destroying every slot, then undoes the
	/// pause, saturation, camera fade and music changes as EndTutorial does.
	/// </summary>
	public void HideHelp()
	{
		if(m_State == State.Visible)
		{
			Unload();
			
			m_tonemap.Saturation = m_tonemap.originalSaturation;
			
			if(!m_bWasPaused)
			{
				TimingManager.UnPause();
			}
			
			m_State = State.Hidden;
			
			if(m_HUD && Singleton<TheGame>.Instance.level.currentSection.m_PhaseUnlock != -1)
			{
				m_HUD.SetActive(true);
			}
			
			Singleton<CameraManager>.Instance.m_fadeWhilstPaused = false;
			RestoreMusic();
			
			if(m_GauntletMask)
			{
				m_GauntletMask.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Unlike HideHelp this runs from any state and only destroys the pages, resets the state and
	/// restores the HUD and mask; saturation, pause, camera fade and music are left as they are.
	/// </summary>
	public void HideGauntletHelp()
	{
		Unload();
		m_State = State.Hidden;
			
		if(m_HUD && Singleton<TheGame>.Instance.level.currentSection.m_PhaseUnlock != -1)
		{
			m_HUD.SetActive(true);
		}
			
		if(m_GauntletMask)
		{
			m_GauntletMask.SetActive(false);
		}
	}
	
	/// <summary>
	/// Skipped when no tonemap has been cached.
	/// </summary>
	void SetSaturation()
	{
		if(m_tonemap)
		{
			m_tonemap.Saturation = 0;
		}
	}
	private float m_fTimer;
	private bool m_bWasPaused;

	/// <summary>
	/// Opens page 0 of the current set; an empty set does nothing. Pages 0 to 2 go into slots 0 to
	/// 2 at offsets of 0, 1 and 2 widths, with LoadPage skipping any the set lacks. The initial
	/// tutorial section is pushed only for set 0.
	/// </summary>
	public void ShowHelp()
	{
		if(ResourceNames[m_TutorialSet].Items.Length > 0)
		{
			if(m_InitialTutorialSection && m_TutorialSet == 0)
			{
				Singleton<TheGame>.Instance.level.PushSection(m_InitialTutorialSection);
			}
			
			m_Page = 0;
			
			SetSaturation();
			
			m_bWasPaused = TimingManager.IsPaused;
			TimingManager.Pause();
			
			Singleton<CameraManager>.Instance.m_fadeWhilstPaused = true;
			
			m_State = State.Visible;
			
			LoadPage(0, 0, 0);
			if(ResourceNames[m_TutorialSet].Items.Length > 0)
			{
				LoadPage(1, 1, 1);
			}
			if(ResourceNames[m_TutorialSet].Items.Length > 1)
			{
				LoadPage(2, 2, 2);
			}
			
			
			
			if(m_HUD)
			{
				m_HUD.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Places slot k at the screen centre plus k page widths minus fDistance, advancing past empty
	/// slots too so each slot keeps its position. At 1920 wide, margin 0.1 and fDistance 0, the
	/// slots land at 960, 2688 and 4416.
	/// </summary>
	void MovePages(float fDistance)
	{
		float aspectCorrection = GetAspectCorrection();
		
		float width = (Screen.width - (Screen.width*m_fMargin))*aspectCorrection;
		
		float screenCenter = Screen.width/2.0f;
		foreach(GameObject obj in m_Objects)
		{
			if(obj != null)
			{
				Vector3 pos = obj.transform.position;
				pos.x = screenCenter - fDistance;
				obj.transform.position = pos;
			}
			screenCenter += width;
		}
	}

	public void Update()
	{
		// Uses TimingManager.realDeltaTime; the help keeps the game paused while pages slide.
		m_fTimer += TimingManager.realDeltaTime;

		switch(m_State)
		{
		case State.Visible:
			{
			
			}
			break;
		case State.NextPage:
			{
				if(m_fTimer < m_NextPageMoveTime)
				{
		
					float aspectCorrection = GetAspectCorrection();
					
					// Fraction of a page width moved so far, turned into pixels; all slots shift
					// left by it.
					float dist = m_NextPageCurve.Evaluate(m_fTimer/m_NextPageMoveTime);
					dist *= (Screen.width - (Screen.width*m_fMargin))*aspectCorrection;
					MovePages(dist);
				}
				else
				{
					m_State = State.Visible;
					
					// Slide done: rotate slots left so the new page is slot 0 and the old current
					// page goes to slot 2 as the previous page, then reload slot 1 with the page
					// after the new one.
					GameObject temp = m_Objects[0];
					
					for(int i=0;i<3; i++)
					{
						if(i == 2)
						{
							m_Objects[2] = temp;
						}
						else
						{
							m_Objects[i] = m_Objects[i+1];
						}
					}
					
					LoadPage(1, 1, m_Page + 1);
				}
			}
			break;
		case State.PrevPage:
			{
			if(m_fTimer < m_NextPageMoveTime)
			{
				float aspectCorrection = GetAspectCorrection();
				
				// With a curve running 0 to 1, this falls from one page width to 0, so slots start
				// one width left of rest and move right into place.
				float dist = 1-m_NextPageCurve.Evaluate(m_fTimer/m_NextPageMoveTime);
				dist *= (Screen.width - (Screen.width*m_fMargin))*aspectCorrection;
				MovePages(dist);
			}
				else
				{
					m_State = State.Visible;
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Static entry point; does nothing when no instance exists.
	/// </summary>
	public static void Show()
	{
		if(Instance)
		{
			Instance.ShowHelp();
		}
	}
	
	/// <summary>
	/// Destroys every filled slot, then asks Resources to free assets no longer referenced.
	/// </summary>
	void Unload()
	{
		for(int i=0; i<m_Objects.Length; i++)
		{
			if(m_Objects[i] != null)
			{
				m_Objects[i].SetActive(false);
				Object.Destroy(m_Objects[i]);
				m_Objects[i] = null;
			}
		}
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Clears the cached instance so Instance searches the scene again.
	/// </summary>
	void OnDestroy()
	{
		Unload();
	
		m_instance = null;
	}

	#region ISaveData implementation

	protected bool m__saveDataIsLoaded;
	/// <summary>
	/// Runs once per component; later calls return early. The key joins the class, field,
	/// GameObject and scene names, and m_FirstRun keeps its value when no key exists.
	/// </summary>
	public virtual void LoadSaveData(GameObject go)
	{
		if(m__saveDataIsLoaded)
		{
			return;
		}
		m__saveDataIsLoaded = true;
		if(SaveData.HasKey("TutorialMessage_m_FirstRun_" + go.name + "_" + Application.loadedLevelName))
		{
			m_FirstRun = SaveData.GetInt("TutorialMessage_m_FirstRun_" + go.name + "_" + Application.loadedLevelName,0);
		}
	}
	
	public virtual void LoadExtraSaveData()
	{
		GameObject go = this.gameObject;
	}
	
	/// <summary>
	/// Asserts that LoadSaveData ran first, then writes m_FirstRun under the same key.
	/// </summary>
	public virtual void SaveSaveData()
	{
		GameObject go = this.gameObject;
		Starship.Assert(m__saveDataIsLoaded, "SaveSaveData called before load for " + this.name + " : " + this.GetType());
		SaveData.SetInt("TutorialMessage_m_FirstRun_" + go.name + "_" + Application.loadedLevelName, m_FirstRun);
	}
	#endregion
}
