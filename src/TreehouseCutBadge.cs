/*
 * Runs one crafting session at the craft table, from entry to the completion scene that follows
 * it. BeginSection hides other UI, swaps in the crafting gravity, disables hotspots and hands the
 * working item to the crafting controller. It also schedules the help panel and starts fading
 * tonemap saturation toward full. While crafting runs, OnUpdate advances the saturation fade,
 * shows help once allowed and toggles the Next HUD. The Finished and Retry buttons drive the
 * controller. EndSection restores the saved state, marks the item Completed, reports analytics and
 * achievements, picks the next section and saves.
 */
using UnityEngine;

public class TreehouseCutBadge : SectionBase
{
  /// <summary>
  /// Hidden in OnAwake and shown only while a crafting session is running; OnUpdate also hides it
  /// whenever Next is not allowed.
  /// </summary>
  public GameObject m_CraftHUD = null;

  public float UIStartTime = 0;
  public float UIFadeTime = 2.0f;
  public float UIVisibleTime = 6.0f;

    /// <summary>
    /// Deactivated for the whole session and reactivated in EndSection; null entries are skipped.
    /// </summary>
    public GameObject[] craftingHotspots = null;
    public GameObject m_colouringBookObject = null;

  private float elapsedTime = 0;
  /// <summary>
  /// Mirrors whether m_CraftHUD is active, so OnUpdate changes the HUD only when the Next state
  /// flips.
  /// </summary>
  bool showingNextButton = true;
  /// <summary>
  /// Replaces Physics.gravity for the session; the previous value is kept in previousGravity and
  /// restored in EndSection.
  /// </summary>
  public Vector3 craftingGravityOverride;
  public ThoughtBubbleTouchControls thoughtBubble = null;
  public Transform afterCraftingTeleport = null;
  public CraftTableHelp m_CraftingHelp = null;
  public CraftingUndoScreen m_CraftingUndo = null;

  [System.Serializable]
  public class CraftingCompletionCutscene
  {
    public CraftedItemCutsceneSection m_section;
    public GameData.SuitUpgrade m_associatedUpgrade;
  }

  public CraftingCompletionCutscene[] m_craftingCompletionCutscenes;
  public SectionBase m_genericCraftingCompletionSection;
  public TreehouseShowOrnament m_genericOrnamentCompletionSection;

  public CraftedItemCutsceneSection m_debugCraftingCutsceneOverride = null;
  public bool m_debugCraftingCutsceneWasFirstCraft = true;

  public DrawingBoard mainCutoutTemplate;
  bool hadHelmetOnEntry;

  enum CraftEventType
  {
    Start = 0,
    End = 1,
  }

  /// <summary>
  /// Maps a suit upgrade to the "craft started" analytics event that serves as the base for all
  /// four events of that item.
  /// </summary>
  struct AnalyticMap
  {
    public analytics_events m_eventbase;
    public GameData.SuitUpgrade m_upgrade;
    public AnalyticMap( analytics_events eventbase, GameData.SuitUpgrade upgrade)
		{
      m_eventbase = eventbase;
      m_upgrade = upgrade;
	  }
  };

  /// <summary>
  /// Searched in order and the first match wins, so a later duplicate upgrade entry is never
  /// reached. Upgrades not listed here send no analytics at all.
  /// </summary>
  AnalyticMap[] m_analyticMap =
  {
    new AnalyticMap( analytics_events.helmet_craft_started, GameData.SuitUpgrade.Upgrade_Helmet ),
    new AnalyticMap( analytics_events.playray_craft_started, GameData.SuitUpgrade.Upgrade_PrimaryFire_Lvl1 ),
    new AnalyticMap( analytics_events.playray_craft_started, GameData.SuitUpgrade.Upgrade_PrimaryFire_Lvl1 ),
    new AnalyticMap( analytics_events.belt_craft_started, GameData.SuitUpgrade.Upgrade_Belt_Tank1 ),
    new AnalyticMap( analytics_events.playblaster_craft_started, GameData.SuitUpgrade.Upgrade_SecondaryFire_Lvl1 ),
    new AnalyticMap( analytics_events.belt_upgrade1_craft_started, GameData.SuitUpgrade.Upgrade_Belt_Tank2 ),
    new AnalyticMap( analytics_events.flightboots_right_craft_started, GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl1_RightOnly ),
    new AnalyticMap( analytics_events.flightboots_left_craft_started, GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl1_LeftOnly ),
    new AnalyticMap( analytics_events.belt_upgrade2_craft_started, GameData.SuitUpgrade.Upgrade_Belt_Tank3 ),
    new AnalyticMap( analytics_events.playray_upgrade_craft_started, GameData.SuitUpgrade.Upgrade_PrimaryFire_Lvl2 ),
    new AnalyticMap( analytics_events.belt_upgrade3_craft_started, GameData.SuitUpgrade.Upgrade_Belt_Tank4 ),
    new AnalyticMap( analytics_events.chestplate_craft_started, GameData.SuitUpgrade.Upgrade_Chestplate ),
    new AnalyticMap( analytics_events.belt_upgrade4_craft_started, GameData.SuitUpgrade.Upgrade_Belt_Tank5 ),
    new AnalyticMap( analytics_events.flightboots_right_upgrade_craft_started, GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl2_RightOnly ),
    new AnalyticMap( analytics_events.flightboots_left_upgrade_craft_started, GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl2_LeftOnly ),
    new AnalyticMap( analytics_events.belt_upgrade5_craft_started, GameData.SuitUpgrade.Upgrade_Belt_Tank6 ),
    new AnalyticMap( analytics_events.playblaster_upgrade_craft_started, GameData.SuitUpgrade.Upgrade_SecondaryFire_Lvl2 ),
    new AnalyticMap( analytics_events.badge_craft_started, GameData.SuitUpgrade.Upgrade_ChestBadge ),
  };

  public float tonemapFadeSmoothing;
    private CraftingSectionController crafting;
	/// <summary>
	/// Static, so the value survives after this section ends and can be read through FirstCrafted.
	/// It is cleared on every BeginSection and set in EndSection only if the item had not been
	/// completed before.
	/// </summary>
	private static bool firstCrafting = false;
	
    protected override void OnAwake()
    {
      m_CraftHUD.SetActive(false);
    }

    /// <summary>
    /// Invoked two seconds after BeginSection; it only raises a flag, and OnUpdate shows the help
    /// panel later, once the controller allows a tutorial.
    /// </summary>
    void ShowHelp()
    {
      m_showHelpWhenAble = true;
    }
  /// <summary>
  /// The event sent is the mapped base plus an offset. Start adds 0 and End adds 1, with 2 more
  /// when the item is already Completed. For an item crafted a second time, End yields base + 3,
  /// the fourth value after the base in the enum.
  /// </summary>
  private void SendAnalytics( CraftEventType eventtype)
  {
    analytics_events ev = analytics_events.none;

    GameData.SuitUpgrade upgrade = GameData.GetEnumFromProgressItem(m_workingCraftableObject);

    foreach (AnalyticMap item in m_analyticMap)
    {
      if (item.m_upgrade == upgrade)
      {
        ev = item.m_eventbase;
        break;
      }
    }

    // EndSection calls this before it marks the item Completed, so a first craft reports base + 0
    // at start and base + 1 at end.
    if (m_workingCraftableObject.progressState == ProgressItem.ProgressState.Completed)
    {
      eventtype += 2;
    }


    if (ev != analytics_events.none)
    {
      ev += (int)eventtype;

      analyticsSend.SendEvent(ev);
    }

  }

  public override void BeginSection()
  {
    if (MiniHUD.Instance != null)
    {
      MiniHUD.Instance.Hide();
    }


    m_showHelpWhenAble = false;
    m_endingSection = false;
    m_forceNextOnEndSection = false;
    // Saves the scene's saturation so EndSection can put it back; OnUpdate then fades the current
    // value toward a target of 1.
    tonemapOriginalSaturation = tonemapCurrentSaturation = tonemapTargetSaturation = tonemapObject.Saturation;
    tonemapTargetSaturation = 1.0f;
    crafting = FindObjectOfType<CraftingSectionController>();

    bool hadHelmet = SuitCustomizer.HaveIGotAHelmet();
    hadHelmetOnEntry = hadHelmet;
    
    // Keeps a copy of the cut mesh while it is intact; Finished restores it if crafting ends with
    // the mesh no longer OK.
    if( mainCutoutTemplate != null && mainCutoutTemplate.CuttableMeshIsOK())
    {
      mainCutoutTemplate.SnapshotCutMesh();
    }

	firstCrafting = false;
	
	
    // Must run after m_workingCraftableObject is set, because the event is chosen from that item's
    // upgrade and progress state.
    SendAnalytics( CraftEventType.Start);

    thoughtBubble.gameObject.SetActive(false);

    m_CraftHUD.SetActive(true);
    showingNextButton = true;

    previousGravity = Physics.gravity;
    Physics.gravity = craftingGravityOverride;

    SetCraftingHotspotsActive(false);

    // The help flag is cleared above first, so a flag left over from an earlier session cannot
    // show help at once.
    Invoke("ShowHelp", 2.0f);

    CardboardPartRootBase rootObject = CraftingSectionController.FindRootForCraftable(m_workingCraftableObject);
    // The root supplies the camera mode and zoom limit, and its camera mode is also passed to
    // BeginCrafting.
    Starship.Assert(rootObject != null, "Craft object " + m_workingCraftableObject.name + " failed to find root object");

    CraftingCamera craftingCam = sectionCamera as CraftingCamera;
    if (craftingCam != null)
    {
      craftingCam.m_cameraMode = rootObject.m_requiredCraftingCameraMode;
      craftingCam.m_maxZoomOverride = rootObject.m_craftingCameraMaxZoomOverride;
    }

    // Pieces are rescaled on attachment only when the item is a suit component.
    crafting.m_rescalePiecesOnAttachment = (m_workingCraftableObject is ProgressItemSuitComponent);
    crafting.BeginCrafting(m_workingCraftableObject, rootObject.m_requiredCraftingCameraMode, false);

    base.BeginSection();
  }

  /// <summary>
  /// True when the most recent EndSection finished an item that had not been Completed before.
  /// </summary>
  public static bool FirstCrafted
  {
    get
    {
        return firstCrafting;
    }
  }
  /// <summary>
  /// The upgrade of the last completed suit component, or Upgrade_None until one has been crafted;
  /// it is static, like firstCrafting.
  /// </summary>
  private static GameData.SuitUpgrade m_LastSuitItem = GameData.SuitUpgrade.Upgrade_None;

  public static GameData.SuitUpgrade LastSuitItem 
  {
    get { return m_LastSuitItem; }
  }

  /// <summary>
  /// Set by Finished when the next press would end crafting, so that the press is made here, as the
  /// section ends after its fade.
  /// </summary>
  bool m_forceNextOnEndSection = false;
  public override void EndSection()
  {
    if( m_forceNextOnEndSection)
    {
      crafting.OnButtonNext();
      Starship.Assert(crafting.IsIdle(), "Next button press should have ended crafting");
    }
    
    // The saturation is set back directly here, because OnUpdate's fade is no longer applied once
    // the section ends.
    tonemapObject.Saturation = tonemapOriginalSaturation;

    if( SuitCustomizer.HaveIGotAHelmet())
    {
      thoughtBubble.gameObject.SetActive(true);
    }
		
	if ( m_workingCraftableObject.progressState != ProgressItem.ProgressState.Completed )
	{
		firstCrafting = true;
	}
	

    SendAnalytics( CraftEventType.End);
    m_workingCraftableObject.progressState = ProgressItem.ProgressState.Completed;
  // Cleared so the choices below start fresh: first a suit cutscene, then the ornament section,
  // then the generic section.
  nextSection = null;

    if ((m_workingCraftableObject != null) && (m_workingCraftableObject is ProgressItemSuitComponent) && (m_workingCraftableObject.progressState == ProgressItem.ProgressState.Completed))
    {
        ProgressItemSuitComponent component = (m_workingCraftableObject as ProgressItemSuitComponent);
        // The completed upgrade comes from the component rather than from the working item, and
        // that upgrade selects both LastSuitItem and the cutscene.
        ProgressItem upgradeComplete = component.GetCompletedItem_ReadTheComments();
        GameData.SuitUpgrade upgrade = GameData.GetEnumFromProgressItem(upgradeComplete);
        m_LastSuitItem = upgrade;
        foreach (CraftingCompletionCutscene cutscene in m_craftingCompletionCutscenes)
        {
            if (cutscene.m_associatedUpgrade == upgrade)
            {
              cutscene.m_section.m_wasFirstCrafting = firstCrafting;
                nextSection = cutscene.m_section;
                break;
            }
        }
    }


    // The ornament count runs after the item above was marked Completed, so this ornament is
    // already counted.
    if( m_workingCraftableObject is ProgressItemCraftableOrnament)
    {
      m_genericOrnamentCompletionSection.m_ornamentProgressItem = (m_workingCraftableObject as ProgressItemCraftableOrnament);
      nextSection = m_genericOrnamentCompletionSection;

      ProgressItemCraftableOrnament[] ornaments = GameData.Get ().GetAllProgressItems<ProgressItemCraftableOrnament> ();
      int totalCompleted = 0;
      for (int i = 0; i < ornaments.Length; i++)
      {
         if (ornaments [i].progressState == ProgressItem.ProgressState.Completed) {
          totalCompleted++;
        }
      }

      // Artist is reported only when this ornament is the first ever completed and was not a
      // re-craft. With one completed ornament that was just crafted for the first time, the count
      // is 1 and firstCrafting is true.
      if( totalCompleted == 1 && firstCrafting)
      {
        Achievements.ReportAchievement( Achievements.Achieved.Artist, 100);
      }

      // Once every ornament is Completed, this report repeats on each later ornament session.
      if( totalCompleted == ornaments.Length)
      {
        Achievements.ReportAchievement(Achievements.Achieved.InteriorDesigner, 100);
      }
    }

    if (nextSection == null)
    {
      nextSection = m_genericCraftingCompletionSection;
    }
    
    Physics.gravity = previousGravity;

    m_CraftHUD.SetActive(false);

    SetCraftingHotspotsActive(true);

		PlayerWeaponCustomizationHack weaponFXColourizer = Singleton<TheGame>.Instance.hero.weaponFXColourizer;
		if( weaponFXColourizer != null )
		{
			weaponFXColourizer.Go();
		}

    Singleton<TheGame>.Instance.hero.TeleportToTransform(afterCraftingTeleport);

    base.EndSection();

    // Saves after the progress state and the static results are updated, so a completed craft
    // persists.
    SaveData.Save();
  }

  /// <summary>
  /// Invoked half a second after crafting goes idle in Finished, which gives the last step time
  /// before the section stops.
  /// </summary>
  void DoEndSection()
  {
    m_isActive = false;
  }
  public void ReShowHelp()
  {
    if( m_CraftingHelp)
    {
      m_CraftingHelp.ReShow();
    }
  }

  public void Retry()
  {
    if( m_CraftingUndo)
    {
      m_CraftingUndo.Show(crafting);
    }
  }

  /// <summary>
  /// One press of Finished either fades out, with the final Next deferred to EndSection, or
  /// advances one crafting step.
  /// </summary>
  public void Finished()
  {
    if( crafting.NextWouldEndCrafting())
    {
      m_forceNextOnEndSection = true;

      InfoBox.Instance.ResetNagTimer();
      m_endingSection = true;
      FadeAndGoToNextSection();
      SoundEffectManager.Instance.PlayClip("craft_menu_tick", 1f);
    }
    else
    {
      crafting.OnButtonNext();
      InfoBox.Instance.ResetNagTimer();
      SoundEffectManager.Instance.PlayClip("craft_menu_tick", 1f);

      // Idle after a Next press means this press completed the craft, so the section ends without
      // the fade path.
      if( crafting.IsIdle())
      {
        // if we finished crafting then restore the cut mesh
        if( mainCutoutTemplate != null)
        {
          if( !mainCutoutTemplate.CuttableMeshIsOK())
          {
            mainCutoutTemplate.RestoreCutMesh();
          }
        }
        
        m_endingSection = true;
        Invoke("DoEndSection", 0.5f);
      }
    }
  }

  /// <summary>
  /// Clicks are ignored once ending has begun, so Finished cannot run twice. Retry works only when
  /// a cutout template is set.
  /// </summary>
  public override void UIButtonClicked(string id)
  {
    if (m_endingSection)
      return;

    if (id == "Finished")
    {
      Finished();
    }
    else if( id == "Retry")
    {
      if( mainCutoutTemplate != null)
      {
        Retry();
      }
    }
  }

  bool m_showHelpWhenAble = false;

  protected override void OnUpdate()
  {
    if( m_showHelpWhenAble)
    {
      // With no controller found, help is shown without waiting.
      if( crafting == null || 
        crafting.OKToPlayTutorial())
      {
        if( m_CraftingHelp)
        {
          m_CraftingHelp.gameObject.SetActive(true);
        }

        m_showHelpWhenAble = false;
      }
    }

    // Frame-rate independent easing: each second the remaining gap shrinks to tonemapFadeSmoothing
    // times its size. With smoothing 0.1, current 0.5 and target 1, one second of frames gives
    // 0.95.
    tonemapCurrentSaturation = Mathf.Lerp(tonemapTargetSaturation, tonemapCurrentSaturation, Mathf.Pow(tonemapFadeSmoothing, Time.deltaTime));
    tonemapObject.Saturation = tonemapCurrentSaturation;

    elapsedTime += Time.deltaTime;

    // Hides the Next HUD while the controller has to wait for the ice ray.
    if (crafting != null)
    {
      bool nextOk = !crafting.NeedsToWaitForIceRay();
      if( showingNextButton != nextOk)
      {
        showingNextButton = nextOk;
        m_CraftHUD.SetActive( showingNextButton);
      }
    }

    
  }

  public override void HandleGesture(Gesture gesture)
  {
  }

  void SetCraftingHotspotsActive(bool setActive)
  {
    foreach (GameObject hotSpot in craftingHotspots)
    {
      if (hotSpot != null)
      {
        hotSpot.SetActive(setActive);
      }
    }

    // When enabled, the colouring book appears only if at least one ornament is no longer Locked.
    // It is always hidden during crafting.
    if (m_colouringBookObject != null)
    {
      if (setActive)
      {
        bool show = false;
        ProgressItemCraftableOrnament[] ornaments = GameData.Get().GetAllProgressItems<ProgressItemCraftableOrnament>();
        foreach (ProgressItemCraftableOrnament ornament in ornaments)
        {
          if (ornament.progressState != ProgressItem.ProgressState.Locked)
          {
            show = true;
            break;
          }
        }
        m_colouringBookObject.SetActive(show);
      }
      else
      {
        m_colouringBookObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Set by the section that chooses the item before BeginSection runs; the colouring-book page
  /// section does this. BeginSection and EndSection both read it.
  /// </summary>
  [System.NonSerialized]
  public ProgressItemCraftableBase m_workingCraftableObject = null;
  bool m_endingSection = false;
  Vector3 previousGravity;

  /// <summary>
  /// The saturation at entry, the value being eased each frame, and the value it eases toward.
  /// </summary>
  float tonemapOriginalSaturation;
  float tonemapCurrentSaturation;
  float tonemapTargetSaturation;
  public MyTonemap tonemapObject;
}
