using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dormetia;

/// <summary>
/// Section for the 'walk outside treehouse' bit
/// </summary>
public class TreeHouseWalkOutside : SectionBase
{
	public Transform teleportStartTransform;
	public Transform teleportTreehouseTransform;
	public Transform hotspotMoveTo_LevelLoad;
	public Transform hotspotMoveTo_TreehouseLadder;
	public SectionBase walkInsideSection;
	public SectionBase walkInsideSectionWithoutLadderCutscene;
	public TreeHouseLevelPreview levelPreviewSection;
	public SectionBase kickBackSection;
	public SectionBase miniGameSection;
	public SectionBase boxOnHeadCutscene;

	public ThoughtBubbleTouchControls thoughtBubble;

	public Transform thoughtBubbleFramingTransform;
	public Transform thoughtBubbleFramingTransformShrunk;

	public TotemUnlocking m_totemUnlocker;
	public CameraCutTargetObj m_craftTableCutaway;
	public CameraCutTargetObj m_ladderHighlightCutaway;
	public ObjectOutline[] m_exteriorHighlightObjects;
	public TreehouseHelp m_Help;

	public bool triggerKickBack = false;

	private bool m_teleportToStart = true;
	private float m_cameraSplineElapsed = 0;
	public float m_cameraSplineTime = 3.0f;
	public Spline m_cameraSpline;

	public AnimationCurve m_cameraSplineVelocity;

	public MiniHUD m_MiniHUD;

	public GameObject m_colouringBookObject;

	public float m_minimumBoxPickDistance = 1.0f;
	bool m_ladderAlreadyUsed;

	SoundEffectManager.Emitter m_sfxUA;

	public static TreeHouseWalkOutside Instance
	{
		get { return m_instance; }
	}

	void Awake()
	{
		if(m_instance != null)
		{
			Starship.LogError("Multiple TreeHouseWalkOutside instances");
		}
		m_instance = this;
	}

	private void OnDestroy()
	{
		if(m_instance != this)
		{
			Starship.LogError("Destroying TreeHouseWalkOutside with bad singleton instance");
		}
		m_instance = null;
	}

	private static TreeHouseWalkOutside m_instance;

	void UpdateCameraSpline()
	{
		ElasticFixedCam cam = Singleton<CameraManager>.Instance.GetCurrentCamera() as ElasticFixedCam;
		if( !cam )
			return;

		if(m_cameraSpline
			&& m_cameraSplineElapsed < m_cameraSplineTime
			&& !GameGlobals.Get().m_hasPlayedGame)
		{
			m_cameraSplineElapsed += TimingManager.gameDeltaTime;
			float a = m_cameraSplineVelocity.Evaluate(m_cameraSplineElapsed / m_cameraSplineTime);
			var pos = m_cameraSpline.GetPositionOnSpline(a);
			cam.initialPosition = pos;
			cam.MinimumTargetDistance = 2.0f * a;
		}
	}

	public void ShowHelp()
	{
		SaveData.SetInt("ShownTreehouseHelp",1);
		m_Help.Show();
	}

	void NextMessage()
	{
		InfoBox.Instance.ShowLocalised("TreehouseNavigation");
	}

	IEnumerator TestModeCoroutine()
	{
		yield return new WaitForSeconds(2);

		SaveData.SetInt("hasPlayedGame",1);
		SaveData.SetInt("ShownPopup",1);

		ProgressItemSuitComponent[] upgrades = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();

		foreach(ProgressItemSuitComponent upgrade in upgrades)
		{
			if (upgrade.progressState != ProgressItem.ProgressState.Completed)
			{
				// Unlock the upgrade
				upgrade.progressState = ProgressItem.ProgressState.Completed;

				// Make sure we have enough points for the upgrade
				int playpointsNeeded = 0;
				foreach (ProgressItemCraftMaterial material in upgrade.m_requiredCraftMaterials)
				{
					playpointsNeeded = Mathf.Max(playpointsNeeded, material.playPointsRequired);
					material.progressState = ProgressItem.ProgressState.Completed;
				}
				ProgressItemPlaypoints pp = GameData.Get().GetProgressItem<ProgressItemPlaypoints>("PlayPoints");
				Starship.Assert(pp != null, "Can't find 'PlayPoints' progress item!");
				pp.m_numPlaypoints = Mathf.Max(pp.m_numPlaypoints, playpointsNeeded);
			}
		}

		GameData.Get().RefreshProgressDependancies();

		// Refresh suit for the new upgrades.
		RefreshAfterUpgrade();

		SaveData.Save();

		yield return new WaitForSeconds(30);

		UnityEngine.Debug.LogError("Loading mainrail1 scene");

		nextSection = null;
		nextUnityScene = LevelLoad.KnownScenes.MainRail1;

		GameGlobals.Get().m_hasPlayedGame = true;
		SaveData.SetInt("hasPlayedGame",1);
		GameGlobals.Get().m_cameFromTreehouse = true;
		GameGlobals.Get().m_totemName = "totem3";
	
		FadeAndLoadUnityScene();
	}

	/// <summary>
	/// Callback for when the section becomes the current active section.
	/// </summary>
	public override void BeginSection()
	{
		base.BeginSection();

		if(AndroidDebugStartup.runningTestMode)
		{
			StartCoroutine("TestModeCoroutine");
		}

		Starship.Assert(m_totemUnlocker != null, "Totem unlocker is requied");
		m_totemUnlocker.EnableUnlockedTotems(false);

		m_bBoxOnHeadCutscene = false;
		
		foreach( var object_high in m_exteriorHighlightObjects)
		{
			if( object_high != null)
			        object_high.EnableOutline = true;
		}
		
		bool backpackUnlocked = GameData.Get().GetProgressItem<ProgressItem>("Upgrade_Helmet").progressState == ProgressItem.ProgressState.Completed;

		thoughtBubble.gameObject.SetActive(backpackUnlocked);

		if (m_teleportToStart)
			Singleton<TheGame>.Instance.hero.TeleportToTransform(teleportStartTransform);
		m_teleportToStart = true;

		sectionCamera.SetFadeTo(0.0f, 1.0f);

		m_sfxUA = Singleton<SoundEffectManager>.Instance.PlayClip("urban_ambience",1,true);
		if (m_sfxUA != null)
		{
			m_sfxUA.isLocked = true;
		}
		bool triggerReminders = false;
		bool noHUDReminders = false;
#if (!UNITY_FLASH) && (!UNITY_WP8) && (!UNITY_METRO)

		TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;
		if(level)
		{
			level.BeginGarbageMiniGame();
		}


		GameGlobals ggl = GameGlobals.Get();
		bool playedGame = SaveData.GetInt("hasPlayedGame",0) == 1;

		if (playedGame || !Singleton<CraftMaterialSpawnManager>.Instance.NothingCollected())
		{
			bool hudActive = true;

			if (playedGame){

				if (m_bFlashGems)
					m_bFlashGems = ggl.m_hasPlayedGame;

				TreehouseHUD.Show(m_bFlashGems);
				m_bFlashGems = false;

				if (m_MiniHUD && !m_MiniHUD.gameObject.activeInHierarchy)
					m_MiniHUD.gameObject.SetActive(true);
				
				if (m_Help)
				{
					int question_id = SaveData.GetInt("ShownTreehouseHelp",0);
					if (question_id == 0)
					{
						hudActive = false;
						Invoke("ShowHelp", 1.0f);
						noHUDReminders = true;
					}
				}
			}

			if (hudActive)
			{
				if(ProgressUI.GetNextItemToCraft()!=null && ProgressUI.GetNextItemToCraft().m_BodyLocation == ProgressItemSuitComponent.BodyLocation.Head )
				{
					if(ProgressUI.Instance)
					{
						ProgressItemCraftMaterial boxOnHead = GameData.Get().GetProgressItem<ProgressItemCraftMaterial>("HelmetBase");
						Singleton<CameraManager>.Instance.m_fadeWhilstPaused = true;
						ProgressUI.Instance.PopUpCollected(null,boxOnHead);
						
						if(m_BoxParticleEffect)
						{
							CraftMaterialSpawnManager.TriggetHUDPickupEffect(m_BoxParticleEffect);
						}
					}

				}
				else if(ProgressUI.Instance && ProgressUI.GetCollectedUncraftedTotal() > 0 ) {

					Singleton<CameraManager>.Instance.m_fadeWhilstPaused = true;
					ProgressUI.Instance.ShowMenuRecovery();
				} 
				else {

					InfoBox.TriggerReminder();
					triggerReminders = true;
				}
			}
		}
		else if (!m_bShownExploreMessage)
		{
			// display the message
			InfoBox.Instance.ShowLocalised("WelcomeMessage", NextMessage);
			m_bShownExploreMessage = true;

			// only show the ladder outline when they havent played the game yet.
			Invoke ("IndicateLadder", 40);
		}
#endif
		if (noHUDReminders)
		{
			m_colouringBookObject.SetActive(false);
		}
		else
		{
			bool hasCraftableOrnaments = false;
			bool craftableOrnamentNotice = false;
			foreach( ProgressItemCraftableOrnament ornament in GameData.Get().GetAllProgressItems<ProgressItemCraftableOrnament>() )
			{
				if (ornament.progressState != ProgressItem.ProgressState.Locked)
				{
					hasCraftableOrnaments = true;
					if (ornament.m_promptShown == false)
					{
						craftableOrnamentNotice = true;
						ornament.m_promptShown = true;
					}
				}
				
				if (ornament.progressState == ProgressItem.ProgressState.Locked)
					break;
			}
			m_colouringBookObject.SetActive(hasCraftableOrnaments);
			
			if (craftableOrnamentNotice)
			{
				TreehouseShowTargetObject.ShowObject( m_colouringBookObject.GetComponent<CameraCutTargetObj>());
			}
		}

		if (triggerReminders)
		{
			SpawnUnlockedCraftMaterials();
		}

#if (!UNITY_WP8) && (!UNITY_METRO) && (!UNITY_FLASH)
		bool declinedGPS = SaveData.GetBool("DeclinedGooglePlayServices",false);
		if (!declinedGPS)
		{
			Achievements.Initialise();
		}
#endif

		if( HUDSettings.m_PrevScene == LevelLoad.KnownScenes.BossRail1)
		{
			HUDSettings.m_PrevScene = LevelLoad.KnownScenes.None;

			bool has_killed_welvalio = SaveData.GetBool("HasKilledWelvalio",false);
			if(!has_killed_welvalio)
			{
				if( SaveData.GetInt(LevelLoad.KnownScenes.BossRail1.ToString()+"_Phase1",-1)!=-1)
				{
					SaveData.SetBool("HasKilledWelvalio",true);
					InfoBox.Instance.ShowThreeLineLocalised("DefeatedWelvalio");
				} 	  else
				{
					ProgressItemSuitComponent m_lethal_gun = GameData.Get().GetProgressItem<ProgressItemSuitComponent>("Upgrade_SecondaryFire_Lvl2");

					if(m_lethal_gun.progressState == ProgressItem.ProgressState.Completed)
					{
						InfoBox.Instance.ShowThreeLineLocalised("FailedToKillWelvalioFullyUpgraded");
					} else {
						InfoBox.Instance.ShowThreeLineLocalised("FailedToKillWelvalio");
					}

				}
			}
		}
	}

	private void IndicateLadder()
	{	
		if(m_ladderAlreadyUsed)
			return;

		TreehouseShowTargetObject.ShowObject( m_ladderHighlightCutaway );
	}

	public void DontTeleportToStart() { m_teleportToStart = false; }

	/// <summary>
	/// Callback for when the section is about to be replaced by another section
	/// </summary>
	public override void EndSection()
	{
		base.EndSection();

		foreach( var object_high in m_exteriorHighlightObjects)
		{
			if( object_high != null)
				object_high.EnableOutline = false;
		}

		if (m_bBoxOnHeadCutscene)
		{
			// Adds the craftmaterial without pushing a cutscene as we're returning from a cutscene already
			Singleton<CraftMaterialSpawnManager>.Instance.CollectCraftMaterial( m_craftObj );
			m_bBoxOnHeadCutscene = false;
		}

		Singleton<SoundEffectManager>.Instance.StopClip(m_sfxUA,0);
	}

	protected override void MovingToBackground()
	{
		if (m_bBoxOnHeadCutscene)
		{
			// Adds the craftmaterial without pushing a cutscene as we're returning from a cutscene already
			Singleton<CraftMaterialSpawnManager>.Instance.CollectCraftMaterial(m_craftObj);
			m_bBoxOnHeadCutscene = false;
		}
	}

	protected override void MovingToForeground(SectionBase previousSection)
	{
		TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;
		if (level)
		{
			level.BeginGarbageMiniGame();
		}
		base.MovingToForeground(previousSection);
	}

	/// <summary>
	/// Callback for when button on unity side is pressed.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public override void UIButtonClicked(string id)
	{
		switch(id)
		{
		case "Retry":
			break;
		case "GarbageButton":
			ToMiniGame(null);
			break;
		}
	}

	#region Next entry point
	/// <summary>
	/// Moves to the next.
	/// </summary>
	public void OnClickNext()
	{
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	protected override void OnUpdate()
	{
		UpdateCameraSpline();

		// Hack - force kick back section when playing in editor
		if (triggerKickBack)
		{
			triggerKickBack = false;
			nextSection = kickBackSection;
			m_isActive = false;
			return;
		}

		if (m_debugTriggerLadderHighlight)
		{
			m_debugTriggerLadderHighlight = false;
			m_bWaitingForProgressUIBeforeShowingLadder = true;
		}

		if (m_bWaitingForProgressUIBeforeShowingLadder && ! ProgressUI.Instance.DoesUIAppearActiveToUser())
		{
			m_bWaitingForProgressUIBeforeShowingLadder = false;
			if (m_ladderHighlightCutaway != null)
			{
				TreehouseShowTargetObject.ShowObject(m_ladderHighlightCutaway);
			}
		}
	}
	
	void ToTreehouseWithCutscene()
	{
		ToTreehouse(false);
	}

	public void ToTreehouse(bool skipCutscene)
	{
		nextSection = skipCutscene ? walkInsideSectionWithoutLadderCutscene : walkInsideSection;
		if(skipCutscene)
		{
			FadeAndGoToNextSection();
		}
		else
		{
			m_isActive = false;
			Singleton<TheGame>.Instance.hero.TeleportToTransform(teleportTreehouseTransform);
		}

		ObjectOutline oo = m_ladderHighlightCutaway.gameObject.GetComponent<ObjectOutline>();
		if(oo != null)
			oo.enabled = false;

		TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;
		if(level && level.currentGarbage)
		{
			level.currentGarbage.EndGame();
		}
	}

	void ToMiniGame(GameObject obj)
	{
		TreehouseRecycleMiniGame gameSection = miniGameSection as TreehouseRecycleMiniGame;

		if(gameSection)
		{
			if (!obj)
			{
				TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;
				if(level && level.currentGarbage && gameSection)
				{
					m_teleportToStart = false;
					
					nextSection = miniGameSection;
					m_isActive = false;
					
					// Trigger the game
					gameSection.BeginGameUsingGarbagePile(level.currentGarbage,level.currentGarbage.transform.position);
				}
			}
			else
			{
				// Find the garbage pile
				GarbagePile pile = obj.GetComponentInChildren<GarbagePile>();
				if (pile)
				{
					m_teleportToStart = false;
					
					nextSection = miniGameSection;
					m_isActive = false;
					
					
					// Trigger the game
					gameSection.BeginGameUsingGarbagePile(pile,obj.transform.position);
				}
			}

		}
	}

	void DoLevelLoad()
	{
		nextSection = levelPreviewSection;
		m_isActive = false;
	}

	void DoTotemPreview()
	{
		nextSection = levelPreviewSection;
		m_isActive = false;
	}

	public override void HandleGesture( Gesture gesture )
	{
		if( m_bWaitingForProgressUIBeforeShowingLadder )
			return;

		if (!m_isActive)
			return;

		if (Singleton<CameraManager>.Instance.IsFading())
			return;

		SfAttributes.GamePlayType type = GestureHelpers.GetGamePlayTypeSelectedByGesture(gesture);

		if (( gesture is TapGesture) && m_isActive && !Singleton<CameraManager>.Instance.IsFading())
		{
			// touch test against crafting materials
			PickableObject pickObj = Singleton<ObjectPicker>.Instance.PickObject(gesture.Position);

			if (pickObj != null)
			{
				RawCraftMaterial obj = pickObj.gameObject.GetComponent<RawCraftMaterial>();
				if (obj != null)
				{
					
					Vector3 target = obj.transform.position;

					if(obj.m_sourceItem.name == "HelmetBase")
					{
						target = Vector3.MoveTowards(target, Singleton<TheGame>.Instance.hero.transform.position, 0.5f);// move the hero 0.5f closer to the box before collecting
					}

					Singleton<TheGame>.Instance.hero.MoveToPosition( target ,false, obj);
					return;
				}
			}
		}

		if ((gesture is TapGesture) && (type == SfAttributes.GamePlayType.LevelTapHotspot))
		{
			string id = gesture.Hit.collider.name;
			Starship.Log("Raycast hit "+id);
			switch(id)
			{
				case("Hotspot_ToTestTotemView"):
				{
					LevelTotemInfo totemInfo = gesture.Hit.collider.gameObject.GetComponent<LevelTotemInfo>();
					Starship.Assert(totemInfo != null, "Totem object missing LevelTotemInfo");
					if (totemInfo.m_totemIsEnabled)
					{
						levelPreviewSection.m_targetTotem = totemInfo;
						Invoke("DoTotemPreview",0.1f);
						return;
					}else
					{
						if (m_totemUnlocker.UnlockedTotemCount() > 0)
							InfoBox.Instance.ShowLocalised(totemInfo.m_LockedMessage);
					}
					break;
				}

				case("Hotspot_ToTreehouse"):
				{
					m_ladderAlreadyUsed = true;
					Invoke("ToTreehouseWithCutscene",1.5f);
					if(hotspotMoveTo_TreehouseLadder != null)
					{
						Singleton<TheGame>.Instance.hero.MoveToPosition( hotspotMoveTo_TreehouseLadder.position ,false);
					}
					return;
				}

				case("Hotspot_ToMiniGame"):
				{
					ToMiniGame(gesture.Hit.collider.gameObject);
					gesture = null;
					
					break;
				}
			}
		}

		Singleton<TheGame>.Instance.hero.HandleGesture( gesture );

	}

	bool m_bShownExploreMessage = false;
	
	#endregion 
	public bool m_debugTriggerLadderHighlight = false; 
	bool m_bWaitingForProgressUIBeforeShowingLadder = false;

	private GameObject m_BoxParticleEffect;
	private RawCraftMaterial m_craftObj;

	bool m_bFlashGems = true;
	bool m_bBoxOnHeadCutscene = false;

	public float m_BoxSpawnDelay = 60;

	#region Garbage crafting materials

	public void TapOnCraftObject(RawCraftMaterial craftObj)
	{
		float distance = Vector3.Distance(Singleton<TheGame>.Instance.hero.transform.position, craftObj.transform.position);
		Starship.Log("You found " + craftObj.m_sourceItem.name +" at distance "+ distance);
		if (distance < m_minimumBoxPickDistance)
		{
			Starship.Log("Collecting object");
			TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;
			if(level)
			{
				level.StopRecycleGame();
			}


			craftObj.m_sourceItem.progressState = ProgressItem.ProgressState.Completed;

			GameData data = GameData.Get();
			data.RefreshProgressDependancies();

			if(craftObj.m_sourceItem.name == "HelmetBase")
			{
				CraftPieceRootMarker root = craftObj.gameObject.GetComponent<CraftPieceRootMarker>();
				if(root)
				{
					m_BoxParticleEffect = root.m_CollectParticleEffect;
				}
			
				m_craftObj =  craftObj ;
				
				Invoke ("BoxOnHeadCutsceneTrigger", 0.0f);

			}else{
				if(MiniHUD.Instance){
					MiniHUD.Instance.OnPieceCollected(craftObj.m_rootGameObject, craftObj.m_sourceItem);
				} else if (ProgressUI.Instance){
					ProgressUI.Instance.PopUpCollected(craftObj.m_rootGameObject, craftObj.m_sourceItem); 
				}

		
				//spin
				CraftMaterialSpawnManager.TriggetPickupEffect(craftObj.gameObject);

				Starship.Log("Triggering completion message for " + craftObj.m_sourceItem.name);
				
				Singleton<CraftMaterialSpawnManager>.Instance.CollectCraftMaterial(craftObj);


				// trigger message
				InfoBox.TriggerCompletion(craftObj.m_sourceItem);
			}


		}
	}

	#endregion

	void BoxOnHeadCutsceneTrigger ()
	{
		m_bBoxOnHeadCutscene = true;
		FadeAndPushSection(boxOnHeadCutscene);
	}

	void ShowCraftTableHint()
	{
		TreehouseShowTargetObject.ShowObject( m_craftTableCutaway );
	}

	void UnlockNextUpgrade()
	{
		SaveData.SetInt("hasPlayedGame",1);
		SaveData.SetInt("ShownPopup",1);

		ProgressItemSuitComponent[] upgrades = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		foreach( ProgressItemSuitComponent upgrade in upgrades )
		{
			if(upgrade.progressState != ProgressItem.ProgressState.Completed)
			{
				Starship.Log("Unlocking : "+upgrade.name);

				// Unlock the upgrade
				upgrade.progressState = ProgressItem.ProgressState.Completed;

				// Make sure we have enough points for the upgrade
				int playpointsNeeded = 0;
				foreach(ProgressItemCraftMaterial material in upgrade.m_requiredCraftMaterials)
				{
					playpointsNeeded = Mathf.Max(playpointsNeeded, material.playPointsRequired);
					material.progressState = ProgressItem.ProgressState.Completed;
				}
				ProgressItemPlaypoints pp = GameData.Get().GetProgressItem<ProgressItemPlaypoints>("PlayPoints");
				Starship.Assert(pp !=null, "Can't find 'PlayPoints' progress item!");
				pp.m_numPlaypoints = Mathf.Max(pp.m_numPlaypoints, playpointsNeeded);

				GameData.Get().RefreshProgressDependancies();

				// Refresh suit for the new upgrades.
				RefreshAfterUpgrade();

				SaveData.Save();

				return;
			}

			Starship.Log("Already has upgrade : "+upgrade.name);
		}

		Starship.LogError("All upgrades are already unlocked");
	}

	public void RefreshAfterUpgrade(bool showCutaways=true)
	{
		// unlock suit components
		ProgressItemSuitComponent[] upgrades = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();

		GameData data = GameData.Get();

		bool hasHeadPiece = data.GetProgressItem<ProgressItem>("Upgrade_Helmet").progressState == ProgressItem.ProgressState.Completed;
		thoughtBubble.gameObject.SetActive(hasHeadPiece);

		// Refresh player uniform based on all the upgrades we have.
		SuitCustomizer MySuitCust = GetComponentInParent<SuitCustomizer>();
		Starship.Assert(MySuitCust != null, "Can't refresh suit without SuitCustomizer");

		foreach(ProgressItemSuitComponent upgrade in upgrades)
		{
			foreach(string s in upgrade.GetSuitPieceNamesIncludingBase())
			{
				bool isPresent = upgrade.progressState == ProgressItem.ProgressState.Completed;
				SuitCustomizer.CustomPart part = MySuitCust.GetSuitCustomisation(s);
				part.isPresent |= isPresent;
				MySuitCust.ApplySuitCustomisation(part);
			}
		}

		PlayerWeaponCustomizationHack fxupdate = Singleton<TheGame>.Instance.hero.weaponFXColourizer;
		if (fxupdate)
		{
			fxupdate.Go();
		}

		m_showCutaways = showCutaways;
		Invoke("ShowUnlockedTotem",2);
	}

	bool m_showCutaways = true;
	void ShowUnlockedTotem()
	{
		Starship.Assert(m_totemUnlocker != null, "Totem unlocker is requied");
		m_totemUnlocker.EnableUnlockedTotems(m_showCutaways);
	}

	void UnlockNextRawMaterial()
	{
		SaveData.SetInt("hasPlayedGame",1);
		SaveData.SetInt("ShownPopup",1);

		ProgressItemCraftMaterial[] materials = GameData.Get().GetAllProgressItems<ProgressItemCraftMaterial>();
		foreach(ProgressItemCraftMaterial m in materials)
		{
			Starship.Log("Item "+m.name+" has state "+m.progressState);
			if(m.progressState == ProgressItem.ProgressState.Locked)
			{
				// buff player playpoints.
				ProgressItemPlaypoints pp = GameData.Get().GetProgressItem<ProgressItemPlaypoints>("PlayPoints");
				if (pp.m_numPlaypoints < m.playPointsRequired)
					pp.m_numPlaypoints = m.playPointsRequired;

				m.progressState = ProgressItem.ProgressState.Unlocked;
				Singleton<CraftMaterialSpawnManager>.Instance.SpawnCraftMaterial(m, false);

				return;
			}
		}

	}

	void SpawnUnlockedCraftMaterials()
	{
		Starship.Log("Spawning craft materials");
		Singleton<CraftMaterialSpawnManager>.Instance.SpawnUnlockedCraftMaterials();
	}
}
