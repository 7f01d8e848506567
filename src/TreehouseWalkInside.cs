/*
 * Runs the treehouse interior as a section: it sets up outlines and crafting props when the
 * section begins and hands tapped hotspots off to other sections. Hotspot taps move the hero and
 * schedule a delayed Invoke that sets nextSection and calls ToNextScene, or pushes a section. The
 * m_movingToCraftTable flag blocks further hotspot taps while such a call is pending. OnUpdate
 * polls the suit-component selection each frame and switches between two cameras by the hero's
 * position along the line between them.
 */
using UnityEngine;
public class TreeHouseWalkInside : SectionBase
{
	public Transform hotspotMoveTo_DoCrafting;
	public Transform hotspotMoveTo_ExitTreehouse;
	public Transform hotspotMoveTo_DoChalkBoard;
	public Transform afterCraftingTeleport;
	public GameObject m_AchievementsHUD;
	public ObjectOutline m_radioOutline;
	public ObjectOutline m_mirrorOutline;
	public ObjectOutline m_teddyOutline;
	public ObjectOutline m_playBoxOutline;
	public SectionBase walkOutsideSection;
	public SectionBase transformationSection;
	public TreehouseCutBadge doCraftingSection;
	public TreeHouseChalkBoard drawChalkBoardSection;
	public GameObject craftingStuffRoot;
	public CameraBase camera1;
	public CameraBase camera2;
	public Texture2D textureTemplateAll;
	public Texture2D textureHelmetTemplate;
	public Texture2D textureChestTemplate;
	public Texture2D textureGauntletTemplate;
	public GameObject m_colouringBookObject;
	public TreehouseSelectSuitComponent m_treehouseSelectSuitComponentSection;
	public TreehouseSelectColouringBookPage m_treehouseSelectColouringBookPage;
	public CameraCutTargetObj m_craftTableHighlightCutaway;
	public ObjectOutline[] m_interiorHighlightObjects;
	[HideInInspector]
	public bool m_GotoCraftTable = false;
	private bool m_movingToCraftTable;
	private bool ignoreGesture;
	private bool m_bJustSpawnedBox;
	/// <summary>
	/// Static, so it outlives this instance; set on every BeginSection and read through
	/// FoundTreehouse.
	/// </summary>
	private static bool m_FoundTreehouse = false;
	/// <summary>
	/// Static; set only when the craft-table confirm box is shown, and read through
	/// FoundCraftTable.
	/// </summary>
	private static bool m_ShownCraftTableMessage;
	public float camSwitchPos = 0.5f;
	public float camSwitchDeadZone;
	public static bool FoundTreehouse { get { return m_FoundTreehouse; } }
	public void GotoCraftTableForSuitPiece()
	{
		// Cleared first so a later BeginSection does not repeat the hand-off; if nothing is
		// selected, the call only clears this flag.
		m_GotoCraftTable = false;
		ProgressItemSuitComponent selectedItem = ProgressUI.Instance.SelectedComponent;
		if (selectedItem != null)
		{
			doCraftingSection.m_workingCraftableObject = selectedItem;
			this.m_treehouseSelectSuitComponentSection.SelectedComponent = null;
			nextSection = doCraftingSection;
			ToNextScene();
		}
	}
	public void DoColouringBookPageSelection()
	{
		m_GotoCraftTable = false;
		this.nextSection = this.m_treehouseSelectColouringBookPage;
		ToNextScene();
	}
	public override void BeginSection()
	{
		base.BeginSection ();
		m_FoundTreehouse = true;
		// Radio, mirror and teddy outlines stay off unless hasPlayedGame is 1, and each shows only
		// while its "used" key is 0; tapping the radio or save hotspot writes 1 to its key.
		if ( SaveData.GetInt("hasPlayedGame", 0) == 1 ) // some outlines are only shown if you've played the main game
		{
			if ( SaveData.GetInt("hasUsedRadio", 0) == 0 )
			{
				this.m_radioOutline.EnableOutline = true;
			}
			if ( SaveData.GetInt("hasUsedMirror", 0) == 0 )
			{
				this.m_mirrorOutline.EnableOutline = true;
			}
			if ( SaveData.GetInt("hasUsedSaveGame", 0) == 0 )
			{
				this.m_teddyOutline.EnableOutline = true;
			}
		}
		if ( m_playBoxOutline != null )
		{
			m_playBoxOutline.EnableOutline = true;
		}
		// With nothing left to do for the material spawner, the craft table is shown with a
		// cutaway and the FoundTreehouse message replaces any open info box.
		if (Singleton<CraftMaterialSpawnManager>.Instance.NothingToDo())
		{
			TreehouseShowTargetObject.ShowObject(m_craftTableHighlightCutaway);
			InfoBox.Instance.DismissInfoBox();
			InfoBox.Instance.ShowLocalised("FoundTreehouse");
		}
		if (m_colouringBookObject != null)
		{
			var list = GameData.Get().GetAllProgressItems<ProgressItemCraftableOrnament>();
			bool isDisplay = false;
			// The colouring book shows only if at least one ornament is not Locked; an empty list
			// hides it.
			foreach (var item in list)
			{
				if (item.progressState != ProgressItem.ProgressState.Locked)
				{
					isDisplay = true;
					break;
				}
			}
			m_colouringBookObject.SetActive(isDisplay);
		}
		foreach( var highlightObj in m_interiorHighlightObjects )
		{
			if ( highlightObj != null )
			{
				highlightObj.EnableOutline = true;
			}
		}
		craftingStuffRoot.SetActive(true);
		// Reset so hotspot taps work again after any earlier move that did not clear the flag.
		this.m_movingToCraftTable = false;
		// check if we're walking up here to pick a suit
		if ( m_GotoCraftTable && ProgressUI.Instance )
		{
			GotoCraftTableForSuitPiece();
		}
		else if(!Singleton<CraftMaterialSpawnManager>.Instance.NothingToDo())
		{
			bool bHasPlayedGame = (SaveData.GetInt("hasPlayedGame", 0) == 1) ? true : false;
			if (bHasPlayedGame)
			{
				TreehouseHUD.Show(false);
			}
			// Fewer than 3 completed items spawns unlocked materials, passing 0.5f to the spawner.
			if (ProgressUI.Instance.NumberOfCompletedItems() < 3)
			{
				Singleton<CraftMaterialSpawnManager>.Instance.SpawnUnlockedCraftMaterials(0.5f);
			}
		}
	}
	public override void EndSection()
	{
		foreach (var highlightObj in m_interiorHighlightObjects)
		{
			if (highlightObj != null)
			{
				highlightObj.EnableOutline = false;
			}
		}
		m_radioOutline.EnableOutline = false;
		m_mirrorOutline.EnableOutline = false;
		m_teddyOutline.EnableOutline = false;
		base.EndSection();
	}
	public override void UIButtonClicked(string id)
	{
		Starship.Log("Buttonclick " + id);
		switch(id)
		{
			default:
			break;
		}
		// Stays true until the next OnUpdate clears it, so HandleGesture ignores gestures in the
		// meantime.
		this.ignoreGesture = true;
	}
	public void OnClickNext()
	{
	}
	void ToNextScene()
	{
		// Callers set nextSection before this call.
		this.m_isActive = false;
	}
	/// <summary>
	/// Confirm-box callback from ToComponentSelect: it undoes the pause set there, marks the box
	/// for MovingToForeground, and spawns materials one second later.
	/// </summary>
	void SpawnUnlockedCraftMaterialsDelayed(){
		TimingManager.UnPause ();
		m_bJustSpawnedBox = true;
		Invoke ("SpawnUnlockedCraftMaterials", 1.0f);
	}
	protected override void MovingToForeground(SectionBase previousSection)
	{
		// The flag makes the SomethingNew message and hero teleport happen once, on the first
		// MovingToForeground after the spawn.
		if (m_bJustSpawnedBox) 
		{
			m_bJustSpawnedBox=false;
			InfoBox.Instance.ShowLocalised ("SomethingNew");
			Singleton<TheGame>.Instance.hero.TeleportToTransform (this.afterCraftingTeleport);
		}
		base.MovingToForeground (previousSection);
	}
	void SpawnUnlockedCraftMaterials()
	{
		Singleton<CraftMaterialSpawnManager>.Instance.SpawnUnlockedCraftMaterials ();
		InfoBox.TriggerReminder ();
	}
	public static bool FoundCraftTable
	{
		get { return m_ShownCraftTableMessage; }
	}
	void ToComponentSelect()
	{
		m_movingToCraftTable=false;
		// When nothing is collected, the confirm box shows only if nothing is available to collect
		// either; otherwise the tap does nothing further. With something collected, the
		// suit-component selection section is pushed.
		if(Singleton<CraftMaterialSpawnManager>.Instance.NothingCollected())
		{
			if(!Singleton<CraftMaterialSpawnManager>.Instance.ItemAvailableToCollect())
			{			
				InfoBox.Instance.ShowConfirmLocalised("FoundCraftTable", SpawnUnlockedCraftMaterialsDelayed);
				// The pause is undone in SpawnUnlockedCraftMaterialsDelayed once the box is
				// confirmed.
				TimingManager.Pause();
				m_ShownCraftTableMessage = true;
			}
		}
		else if(ProgressUI.Instance)
		{
			m_movingToCraftTable = false;
			Singleton<TheGame>.Instance.level.PushSection(this.m_treehouseSelectSuitComponentSection);
		}		
	}
	void ToBlackboard()
	{
		this.m_movingToCraftTable = false;
		this.FadeAndPushSection(this.drawChalkBoardSection);
	}
	protected override void OnUpdate()
	{
		// A component picked in the selection section is handed to the crafting section and
		// cleared here, so the hand-off happens once.
		ProgressItemSuitComponent selectedItem = this.m_treehouseSelectSuitComponentSection.SelectedComponent;
		if ( selectedItem != null )
		{
			doCraftingSection.m_workingCraftableObject = selectedItem;
			m_treehouseSelectSuitComponentSection.SelectedComponent = null;
			nextSection = doCraftingSection;
			ToNextScene();
		}
		this.ignoreGesture = false;
		Vector3 playerPos = Singleton<TheGame>.Instance.hero.transform.position;
		Vector3 cam1Pos = this.camera1.transform.position;
		Vector3 cam2Pos = this.camera2.transform.position;
		Vector3 camDir = (cam2Pos-cam1Pos);
		// Dividing by the squared length, not the length, scales distDown so the hero's projection
		// reads 0 at camera1 and 1 at camera2.
		camDir /= camDir.sqrMagnitude;
		float distDown = Vector3.Dot(camDir,(playerPos-cam1Pos));
		CameraManager camManager = Singleton<CameraManager>.Instance;
		// The dead zone gives hysteresis: with camSwitchPos 0.5 and camSwitchDeadZone 0.1, camera2
		// yields to camera1 above 0.6, and any other camera yields to camera2 below 0.4. Between
		// 0.4 and 0.6 nothing changes, so the view does not flicker at one boundary.
		if ( camManager.GetCurrentCamera() == this.camera2 )
		{
			if ( distDown > this.camSwitchPos + this.camSwitchDeadZone )
			{
				camManager.PopCamera();
				camManager.PushCamera(this.camera1);
			}
		}
		else
		{
			if ( distDown < this.camSwitchPos - this.camSwitchDeadZone )
			{
				camManager.PopCamera();
				camManager.PushCamera(this.camera2);
			}
		}
	}
	public override void HandleGesture(Gesture gesture)
	{
		if ( ignoreGesture )
		{
			return;
		}
		// Taps made shortly after a pause are dropped along with everything else, the hero's
		// handling included.
		if ( TimingManager.IsPausedRecently )
			return;
		SfAttributes.GamePlayType gamePlayType = GestureHelpers.GetGamePlayTypeSelectedByGesture(gesture);
		Starship.Log ("Gesture!!");
		if ( !m_movingToCraftTable && gesture is TapGesture && gamePlayType == SfAttributes.GamePlayType.LevelTapHotspot )
		{
			// The ray is cast again from the section camera through the gesture's hit point, and
			// the collider's name picks the hotspot.
			Vector3 rayStart = this.sectionCamera.transform.position;
			Vector3 rayDir = gesture.Hit.point-rayStart;
			RaycastHit rayHitInfo;
			if (Physics.Raycast(rayStart,rayDir,out rayHitInfo))
			{
				Collider hitCollider = rayHitInfo.collider;
				switch(hitCollider.name)
				{
					case "Hotspot_DoCrafting":
					{
						// Set before the Invoke so further hotspot taps are ignored until
						// ToComponentSelect runs one second later.
						m_movingToCraftTable = true;
						Invoke("ToComponentSelect", 1.0f);
						// When a move-to point exists, the hero walks there and the return skips
						// the hero's own gesture handling; otherwise the break lets the hero
						// handle the tap too.
						if ( hotspotMoveTo_DoCrafting != null )
						{
							Singleton<TheGame>.Instance.hero.MoveToPosition(hotspotMoveTo_DoCrafting.position);
							return;
						}
					}
					break;
					case "Hotspot_DoCrafting_Ornament":
					{
						m_movingToCraftTable = true;
						Invoke("DoColouringBookPageSelection", 1.0f);
						if ( hotspotMoveTo_DoCrafting != null )
						{
							Singleton<TheGame>.Instance.hero.MoveToPosition(hotspotMoveTo_DoCrafting.position);
							return;
						}
					}
					break;
					case "Hotspot_Options":
					{
						SaveData.SetInt("hasUsedRadio", 1);// for adding markers to the treehouse buttons
						// A time scale of 0 means the game is paused, so the menu stays closed,
						// but the radio still counts as used.
						if ( TimingManager.timeScale != 0.0f )
						{
							ProgressUI.Instance.m_SFXMenu.SetActive(true);
						}
					}
					break;
					case "Hotspot_Achievements":
					{
						m_AchievementsHUD.SetActive(true);
					}
					break;
					case "Hotspot_SaveGame":
					{
						SaveData.SetInt("hasUsedSaveGame", 1);// for adding markers to the treehouse buttons
						if ( TimingManager.timeScale != 0.0f )
						{
							ProgressUI.Instance.m_SaveGameHUD.Show();
						}
					}
					break;
					case "Hotspot_ToOutside":
					{
						// Leaving does not set m_movingToCraftTable, so other hotspots can still
						// be tapped during the one-second delay.
						this.nextSection = this.walkOutsideSection;
						Invoke("ToNextScene", 1.0f);
						if ( hotspotMoveTo_ExitTreehouse != null )
						{
							Singleton<TheGame>.Instance.hero.MoveToPosition(hotspotMoveTo_ExitTreehouse.position);
							return;
						}
					}
					break;
					case "BlackboardHotspot":
					{
						this.m_movingToCraftTable = true;
						// Only 0.1 seconds, so the chalkboard section is pushed almost at once,
						// while the hero is still walking.
						this.Invoke("ToBlackboard", 0.1f);
						if ( this.hotspotMoveTo_DoChalkBoard != null )
						{
							Singleton<TheGame>.Instance.hero.MoveToPosition(this.hotspotMoveTo_DoChalkBoard.position);
							return;
						}
					}
					break;
					default:
						Starship.LogError("Hit unknown hotspot : " + hitCollider.name);
					break;
				}
			}
		}
		// Reached on a raycast miss, a non-tap gesture, a blocked tap, or any hotspot that falls
		// out of the switch by break.
		Singleton<TheGame>.Instance.hero.HandleGesture(gesture);
	}
}
