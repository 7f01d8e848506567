/*
 * Runs the crafting progress menu, a vertical stack of paper cards: a front page followed by one
 * card per suit body location. The cards slide in, scroll by swipe or by button, and report which
 * suit component the player picked. ShowMenu, PopUp and PopUpCollected only act while the menu is
 * Idle; they set a state and pause game timing, and Update does the work as a state machine timed
 * by m_fTimer in unscaled real time. StartShow picks the page, and BuildUI clones the card
 * template and fills it from the game's progress items. Exit or HideMenu moves to Hide, after
 * which Update destroys the cloned cards and returns to Idle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Reached through the lazily found static Instance, which OnDestroy clears.
/// </summary>
public class ProgressUI : MonoBehaviour
{
	/// <summary>
	/// Chooses how StartShow picks the opening page: FirstCraftable comes from ShowMenu,
	/// MiniHUDitem from PopUp (and can trigger the first-time gem help), OnCollect follows the
	/// pickup zoom animation.
	/// </summary>
	private enum ShowState
	{
		FirstCraftable,
		MiniHUDitem,
		OnCollect
	}

	/// <summary>
	/// States stepped by Update. Show and Popup each last one frame before StartShow moves to
	/// SlideIn. The pickup path runs PopupCollect, Hold, SlideIn, MoveItemToMenu, Active; the other
	/// paths run SlideIn, Scrolldown, then Active or Help. Active and Scroll alternate, and Hide
	/// returns to Idle. Update has no case for Help, so the menu waits there until OnGemHelpClose
	/// changes the state.
	/// </summary>
	private enum UIState
	{
		Idle,
		Show,
		Popup,
		PopupCollect,
		ScaleUpObject,
		Hold,
		SlideIn,
		Scrolldown,
		MoveItemToMenu,
		Active,
		Scroll,
		Hide,
		Help
	}

	public float m_SeekPageTime = 0.8f;
	public float m_ScrollTime = 0.5f;
	/// <summary>
	/// Fraction of screen height a touch must travel vertically between Began and Ended to count as
	/// a swipe; 0.2 means a fifth of the screen.
	/// </summary>
	public float SwipeDistance = 0.2f;
	/// <summary>
	/// Card spacing in pixels for an 800 pixel tall screen, scaled by Screen.height / 800; on a
	/// 1600 pixel screen 25 becomes 50.
	/// </summary>
	public float m_CardDistance = 25.0f;
	/// <summary>
	/// Matches the eight entries of m_BodyPartMap and m_PageNames; BuildUI and GetBodyPartPage
	/// index those arrays up to this count.
	/// </summary>
	private const int m_NumItems = 8;
	public TreeHouseWalkInside m_TreehouseInsideSection;
	public TreeHouseWalkOutside m_TreehouseOutsideSection;
	public MessageBox m_GemHelp;
	public MessageBox m_GemsNeededHelp;
	/// <summary>
	/// Deactivated by PopUp only.
	/// </summary>
	public GameObject[] m_HideList;
	public GameObject m_ProgressMenu;
	public GameObject m_FrontPage;
	public GameObject m_SFXMenu;
	public SaveGameHUD m_SaveGameHUD;
	public Image m_TargetImage;
	public AnimationCurve m_ScrollCurve;
	public AnimationCurve m_SlideInCurve;
	public AnimationCurve m_ZoomCurve;
	public Sprite m_SmallTick;
	public Image m_Chicklet;
	public Image m_ChickeletFill;
	public Image[] m_CompletedPrimaryImages;
	public Image[] m_CompletedSecondaryImages;
	public Image m_PickUpItem;
	public GameObject m_PageParent;
	public GameObject m_LegalPage;
	/// <summary>
	/// Fetched lazily from this GameObject by PopUpCollected and StartShow; BuildUI reads it
	/// without a check.
	/// </summary>
	private ProgressImageMap m_ProgressMap = null;
	private ProgressItemSuitComponent m_selectedComponent = null;
	private UIState m_State = UIState.Idle;
	/// <summary>
	/// Index into m_Cards: 0 is the front page and page i + 1 is the card for m_BodyPartMap[i].
	/// </summary>
	private int m_CurrentItem = 0;
	/// <summary>
	/// Every entry point sets this true; when false, UpdateTicks hides both tick buttons on every
	/// card.
	/// </summary>
	private bool m_bShowTicks = true;

	/// <summary>
	/// Screen position of the front page after BuildUI, with x replaced by the slide-in target;
	/// Seekitem and the scroll methods lay cards out from it.
	/// </summary>
	private Vector3 m_topPosition = Vector3.zero;
	/// <summary>
	/// Accumulated from TimingManager.realDeltaTime and reset at state changes, so animations keep
	/// running while game timing is paused.
	/// </summary>
	private float m_fTimer = 0.0f;

	public ProgressItemSuitComponent SelectedComponent
	{
		get { return m_selectedComponent; }
		set { m_selectedComponent = value; }
	}

	private bool m_bTouchDown = false;
	private Vector2 m_vDownPosition = Vector2.zero;
	/// <summary>
	/// Static so ShouldExitCrafting can be read without an instance; set by Exit and cleared on
	/// every open.
	/// </summary>
	private static bool m_bExitCrafting = false;
	/// <summary>
	/// True when opened at the craft table through ShowMenu; when false, HideMenu routes the player
	/// into the treehouse first.
	/// </summary>
	private bool m_bAtCraftTable = false;
	/// <summary>
	/// -1 for a scroll up and +1 for a scroll down, used by UpdateScroll to choose the starting
	/// page and the direction of travel.
	/// </summary>
	private int m_ScrollDirection = -1;
	/// <summary>
	/// Resting anchors of the pickup image, captured in Awake; the zoom widens them by the same
	/// amount on every side.
	/// </summary>
	private Vector2 m_PickupMin = Vector2.zero;
	private Vector2 m_PickupMax = Vector2.zero;
	/// <summary>
	/// Material that started PopUpCollected; BuildUI draws it as an outline and remembers that
	/// image in m_CollectedItemImage.
	/// </summary>
	private ProgressItemCraftMaterial m_CollectedItem = null;
	private Vector3 m_PickupPosition = Vector3.zero;
	private Image m_CollectedItemImage = null;
	private ProgressItemSuitComponent m_SuitComponent = null;
	/// <summary>
	/// When true, arrows and gem info are hidden and swipes are ignored.
	/// </summary>
	private bool m_PopupCollected = false;
	private ShowState m_ShowState = ShowState.FirstCraftable; 
	private bool m_hasPlayedGame = false;
	/// <summary>
	/// Start pose of the pickup image for the MoveItemToMenu tween; m_Anchors holds its anchorMin
	/// in slot 0 and anchorMax in slot 1.
	/// </summary>
	private Vector3 m_AnchorPosition = Vector3.zero;
	private bool m_bShownGemsNeeded = false;
	/// <summary>
	/// Set in BuildUI from GetFirstIncompleteItem; only the card for its body location gets
	/// m_NextUnlockItem.
	/// </summary>
	private ProgressItemSuitComponent m_NextItem = null;

	public static bool ShouldExitCrafting
	{
		get{ return m_bExitCrafting; }
	}

	public float m_ZoomUpTime = 0.5f;
	public float m_SlideInTime = 0.5f;
	public float m_MaxPickupScale = 3.0f;
	public float m_HoldTime = 1.0f;
	public float m_MoveItemToMenuTime = 1.0f;
	/// <summary>
	/// Resting x the cards slide to; BuildUI overwrites it for each card, so it ends as the
	/// template x of the last clone.
	/// </summary>
	private float m_fTargetX = 0;
	private Vector2[] m_Anchors = new Vector2[2];
	private Image m_CollectedImage = null;

	/// <summary>
	/// Body location shown on each page; page number = array index + 1.
	/// </summary>
	private ProgressItemSuitComponent.BodyLocation[] m_BodyPartMap = { 
		ProgressItemSuitComponent.BodyLocation.Head,
		ProgressItemSuitComponent.BodyLocation.ChestBadge,
		ProgressItemSuitComponent.BodyLocation.LeftArm,
		ProgressItemSuitComponent.BodyLocation.Belt,
		ProgressItemSuitComponent.BodyLocation.RightArm,
		ProgressItemSuitComponent.BodyLocation.RightLeg,
		ProgressItemSuitComponent.BodyLocation.LeftLeg,
		ProgressItemSuitComponent.BodyLocation.Chest
	};

	/// <summary>
	/// Localization keys for card titles, parallel to m_BodyPartMap.
	/// </summary>
	string[] m_PageNames = new string[] {
		"HeroHelmet", 
		"ChestBadge",
		"PlayRay",
		"HealthBelt",
		"PlayBlaster",
		"RightJetBoot",
		"LeftJetBoot",
		"Armour"
	};

	/// <summary>
	/// A struct, so a card read from m_Cards is a copy; BuildUI fills every field on a local before
	/// Add, and BuildChicklets takes it by ref.
	/// </summary>
	struct ProgressCard
	{
		public ProgressItemSuitComponent m_UnlockedItem;
		public List<ProgressItem> m_requiredItems;
		public GameObject m_HUDitem;
		public RectTransform m_rectTransform;
		public bool m_bAvailable;
		public CraftMenu m_script;
		public bool m_bSecondary;
		public Image m_NextUnlockItem;

		/// <summary>
		/// A struct constructor has to assign every field; the card starts unavailable, not
		/// secondary and without a HUD object.
		/// </summary>
		public ProgressCard( ProgressItemSuitComponent item )
		{
			m_HUDitem = null;
			m_rectTransform = null;
			m_bAvailable = false;
			m_requiredItems = new List<ProgressItem>();
			m_script = null;
			m_bSecondary = false;
			m_NextUnlockItem = null;
			m_UnlockedItem = item;
		}
	}

	/// <summary>
	/// Horizontal offset the cards start from; SetMenuX eases them from target + offset back to
	/// target.
	/// </summary>
	private float m_MenuXOffset = -1000.0f;
	private List<ProgressCard> m_Cards = new List<ProgressCard>();
	private static ProgressUI m_instance = null;

	/// <summary>
	/// Set in BuildUI to the gem cost of the next unlock material, and compared with the player's
	/// gems in OnGemHelpClose.
	/// </summary>
	public int m_nextPartCost;

	public static ProgressUI Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<ProgressUI>(); 
			}
			return m_instance;
		}
	}
		
	/// <summary>
	/// Captures the pickup anchors before any zoom changes them.
	/// </summary>
	void Awake()
	{
		CheckPlayedGameStatus();
		m_PickupMin = m_PickUpItem.rectTransform.anchorMin;
		m_PickupMax = m_PickUpItem.rectTransform.anchorMax;
	}

	private void CheckPlayedGameStatus()
	{
		// Reads the saved flag "hasPlayedGame" as 1 or not; it is read again at every show and
		// build, so a saved change takes effect the next time the menu opens.
		m_hasPlayedGame = SaveData.GetInt("hasPlayedGame", 0) == 1 ? true : false;
	}

	/// <summary>
	/// Opens at the craft table. It is accepted only from Idle; otherwise it logs and does nothing.
	/// The next Update calls StartShow(FirstCraftable).
	/// </summary>
	public void ShowMenu()
	{
		if( m_State == UIState.Idle )
		{
			m_State = UIState.Show;
			m_selectedComponent = null;
			m_bAtCraftTable = true;
			m_bExitCrafting = false;
			m_bShowTicks = true;
			m_SuitComponent = null;
			m_CollectedItem = null;
			m_PopupCollected = false;
			InfoBox.Instance.DismissInfoBox();
			TimingManager.Pause();
		}
		else
		{
			Starship.Log("Cannot open progress menu as it's not idle (" + m_State + ")");
		}
	}

	/// <summary>
	/// Opens like ShowMenu, then marks the menu as popup-collected, which disables arrows, gem info
	/// and swiping, and makes HideMenu route through the treehouse. The flags are set even when
	/// ShowMenu refused to open.
	/// </summary>
	public void ShowMenuRecovery()
	{
		ShowMenu();
		m_PopupCollected = true;
		m_bAtCraftTable = false;
	}

	/// <summary>
	/// Only plays a sound when a locked page is tapped.
	/// </summary>
	public void PadlockClick()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip("Recycle_Miss");
	}

	/// <summary>
	/// Only an Active menu moves to Hide, with no selected component, the exit flag set and timing
	/// unpaused. The spawn call runs in any state whenever the spawn manager exists.
	/// </summary>
	public void Exit()
	{
		if( m_State == UIState.Active )
		{
			m_State = UIState.Hide;
			m_selectedComponent = null;
			m_bExitCrafting = true;
			TimingManager.UnPause();
			Singleton<SoundEffectManager>.Instance.PlayClip("craft_menu_cross");
		}

		if( Singleton<CraftMaterialSpawnManager>.Exists() )
		{
			Singleton<CraftMaterialSpawnManager>.Instance.SpawnUnlockedCraftMaterials();
		}
	}


	/// <summary>
	/// Dismiss forces Active so Exit always hides the menu, then the legal page is shown.
	/// </summary>
	public void ShowLegal()
	{
		Dismiss();
		m_LegalPage.SetActive( true );
	}


	/// <summary>
	/// Opens from the MiniHUD away from the craft table; Update then calls StartShow(MiniHUDitem).
	/// </summary>
	public void PopUp()
	{
		if( m_State == UIState.Idle )
		{
			m_State = UIState.Popup;
			m_selectedComponent = null;
			m_bAtCraftTable = false;
			m_bExitCrafting = false;
			m_bShowTicks = true;
			m_SuitComponent = null;
			m_CollectedItem = null;
			m_PopupCollected = false;
			TimingManager.Pause();
			if (InfoBox.Instance) 
			{
				InfoBox.Instance.DismissInfoBox();
			}
			foreach (GameObject go in m_HideList)
			{
				go.SetActive (false);
			}
		}
		else
		{
			Starship.Log("Cannot open progress menu as it's not idle (" + m_State + ")");
		}
	}

	/// <summary>
	/// Hold, SlideIn, Scrolldown, MoveItemToMenu and Help are not listed in the switch, so they
	/// reach the final return false.
	/// </summary>
	public bool DoesUIAppearActiveToUser()
	{
		switch( m_State )
		{
		case UIState.Idle:
		case UIState.Hide:
			return false;
		case UIState.Show:
		case UIState.Popup:
		case UIState.PopupCollect:
		case UIState.Active:
		case UIState.Scroll:
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the first suit component, in data order, whose required materials include this one,
	/// or null.
	/// </summary>
	private ProgressItemSuitComponent GetSuitComponent( ProgressItemCraftMaterial CraftMaterial )
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		foreach( ProgressItemSuitComponent item in items )
		{
			foreach( ProgressItemCraftMaterial mat in item.m_requiredCraftMaterials )
			{
				if( mat == CraftMaterial )
				{
					Starship.Log("Found suit component - " + item.name);
					return item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetSuitComponent, returning the location; if nothing matches it logs and
	/// falls back to Head.
	/// </summary>
	public ProgressItemSuitComponent.BodyLocation GetBodyLocation( ProgressItemCraftMaterial material )
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		foreach( ProgressItemSuitComponent item in items )
		{
			foreach( ProgressItemCraftMaterial mat in item.m_requiredCraftMaterials )
			{
				if( mat == material )
				{
					return item.m_BodyLocation;
				}
			}
		}
		Starship.Log("Failed to find body location for craft material?");
		return ProgressItemSuitComponent.BodyLocation.Head;
	}

	/// <summary>
	/// Starts the pickup animation. The image starts at the object's screen point, or at the screen
	/// centre when go is null. Its sprite comes from the image map row for the material's body
	/// location, matched by name; when no name matches, the old sprite stays.
	/// </summary>
	public void PopUpCollected( GameObject go, ProgressItemCraftMaterial CraftMaterial )
	{
		CheckPlayedGameStatus();
		if( m_State == UIState.Idle )
		{
			string Name = CraftMaterial.name;
			m_State = UIState.PopupCollect;
			m_fTimer = 0.0f;
			m_selectedComponent = null;
			m_bAtCraftTable = false;
			m_bExitCrafting = false;
			m_bShowTicks = true;
			m_SuitComponent = GetSuitComponent( CraftMaterial );
			m_CollectedItem = CraftMaterial;
			m_PopupCollected = true;
			m_PickUpItem.transform.position = m_PickupPosition;
			if( go )
			{
				m_PickupPosition = Camera.main.WorldToScreenPoint( go.transform.position );
			}
			else
			{
				m_PickupPosition = new Vector3( (float) Screen.width / 2.0f, (float) Screen.height / 2.0f );
			}
			TimingManager.Pause();
			m_PickUpItem.gameObject.SetActive( true );
			if( m_ProgressMap == null )
			{
				m_ProgressMap = GetComponent<ProgressImageMap>();
			}

			// Image map rows are indexed by the BodyLocation enum value.
			ProgressImageMap.ProgressItemImage[] Items = m_ProgressMap.m_ImageMap[ (int)GetBodyLocation( CraftMaterial ) ].m_Items;
			foreach( ProgressImageMap.ProgressItemImage item in Items )
			{
				if( Name == item.m_ProgressItemName )
				{
					Image image = m_PickUpItem.GetComponent<Image>();
					image.sprite = item.m_Image;
					break;
				}
			}
		}
		else
		{
			Starship.Log("Cannot open progress menu as it's not idle (" + m_State + ")");
		}
	}

	/// <summary>
	/// Forces Active so that Exit always takes its hide branch.
	/// </summary>
	public void Dismiss()
	{
		m_State = UIState.Active;
		Exit();
	}

	/// <summary>
	/// Confirms the current card. Page 0 is the front page, built with a null component, so the
	/// assertion fires if it is confirmed there. Then timing is unpaused and, for popups, the
	/// player is sent to the craft table.
	/// </summary>
	public void HideMenu()
	{
		if( m_State == UIState.Active )
		{
			ProgressCard item = m_Cards[ m_CurrentItem ];
			m_State = UIState.Hide;
			m_selectedComponent = item.m_UnlockedItem;
			Singleton<SoundEffectManager>.Instance.PlayClip("craft_select");
			Starship.Assert( m_selectedComponent != null, "Trying to craft without a suit component (Robin's Bug)");
			Starship.Log("Crafting : " + m_selectedComponent.name);
			TimingManager.UnPause();

			//TREEHOUSE//
			if( !m_bAtCraftTable )
			{
				// Both treehouse sections must be assigned; otherwise m_bAtCraftTable stays false
				// and the MiniHUD stays visible.
				if( m_TreehouseOutsideSection != null && m_TreehouseInsideSection != null )
				{
					if( Singleton<TheGame>.Instance.level.currentSection == m_TreehouseOutsideSection )
					{
						m_TreehouseInsideSection.m_GotoCraftTable = true;
						// False only for an "Upgrade_Helmet" that is not yet completed; the value
						// is passed on to ToTreehouse.
						bool bSpecialToEnterTreehouse = m_selectedComponent.name != "Upgrade_Helmet" || m_selectedComponent.progressState == ProgressItem.ProgressState.Completed;
						m_TreehouseOutsideSection.ToTreehouse( bSpecialToEnterTreehouse );
						m_bAtCraftTable = true;
					}
					else if( Singleton<TheGame>.Instance.level.currentSection == m_TreehouseInsideSection )
					{
						m_TreehouseInsideSection.GotoCraftTableForSuitPiece();
						m_bAtCraftTable = true;
					}
				}
			}
			//TREEHOUSE//

			Singleton<CameraManager>.Instance.m_fadeWhilstPaused = false;
			InfoBox.Instance.DismissInfoBox();
			if( MiniHUD.Instance && m_bAtCraftTable )
			{
				MiniHUD.Instance.Hide();
			}
		}
		else
		{
			Starship.Log("Cannot hide progress menu as it's not Active (" + m_State + ")");
		}
	}

	/// <summary>
	/// Returns index + 1 because page 0 is the front page, and 0 when the location is not mapped.
	/// For example, Belt is at index 3, which gives page 4.
	/// </summary>
	int GetBodyPartPage( ProgressItemSuitComponent.BodyLocation Part )
	{
		Starship.Log("GetBodyPartPage(" + Part + ")");
		for( int i = 0; i < m_NumItems; ++i )
		{
			if( m_BodyPartMap[ i ] == Part )
			{
				return i + 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Picks the page, builds the cards and starts the slide-in. For a player whose saved flag is
	/// not 1, max and the card count are limited to GetCraftedOrReadyTotal.
	/// </summary>
	private void StartShow( ShowState state )
	{
		int max = m_NumItems;
		CheckPlayedGameStatus();
		m_ShowState = state;

		if( !m_hasPlayedGame )
		{
			max = GetCraftedOrReadyTotal() ;
		}

		switch( state )
		{
		case ShowState.FirstCraftable:
			// SetDefaultItem first picks the page of the first incomplete component whose
			// materials are all collected. Failing that, it uses the page of the next component to
			// craft, and falls back to the front page when that page is at least max.
			if( !SetDefaultItem() )
			{
				//Use new menu selection//
				ProgressItemSuitComponent NextItem = GetNextItemToCraft();
				if( NextItem )
				{
					m_CurrentItem = GetBodyPartPage( NextItem.m_BodyLocation );
				}
				else
				{
					m_CurrentItem = 0;
				}

				if( m_CurrentItem >= max )
				{
					m_CurrentItem = 0;
				}
			}
			break;
		case ShowState.MiniHUDitem:
				ProgressItemSuitComponent item = GetNextItemToCraft();
				if( item )
				{
				m_CurrentItem = GetBodyPartPage( item.m_BodyLocation );
				}
				else 
				{
						m_CurrentItem = 0;
				}
			break;
		// Jumps to the collected material's page. When no component was found, m_CurrentItem keeps
		// its previous value. The clamp here resets only above max.
		case ShowState.OnCollect:
			if( m_SuitComponent )
			{
				m_CurrentItem = GetBodyPartPage( m_SuitComponent.m_BodyLocation );
			}
			if( m_CurrentItem > max )
			{
				m_CurrentItem = 0;
			}
			break;
		}

		if( m_ProgressMap == null )
		{
			m_ProgressMap = GetComponent<ProgressImageMap>();
		}
		BuildUI();
		// The other modes lay out from the front page and let Scrolldown animate to m_CurrentItem;
		// OnCollect places the target page at once.
		if( state != ShowState.OnCollect )
		{
			Seekitem( 0 );
		}
		else
		{
			Seekitem( m_CurrentItem );
		}

		m_State = UIState.SlideIn;
		Singleton<SoundEffectManager>.Instance.PlayClip("paper_menu_appear");
		m_fTimer = 0.0f;
		m_bTouchDown = false;

	}

	/// <summary>
	/// Returns true once the slide has finished. The curve is read at 1 - progress, so cards start
	/// at offset × curve(1) and end at offset × curve(0). For example, with m_SlideInTime 0.5 and
	/// m_fTimer 0.25, x = target - 1000 × curve(0.5).
	/// </summary>
	private bool SetMenuX()
	{
		float fValue = m_fTimer / m_SlideInTime;
		if( fValue > 1.0f )
		{
			fValue = 1.0f;
		}

		foreach( ProgressCard Card in m_Cards )
		{
			Vector3 vPos = Card.m_rectTransform.position;
			vPos.x = m_fTargetX + (m_MenuXOffset * m_SlideInCurve.Evaluate( 1.0f - fValue ) );
			Card.m_rectTransform.position = vPos;
		}
		return ( fValue == 1.0f );
	}

	public bool HasPlayedGame
	{
		get{ return m_hasPlayedGame; }
	}

	public bool ShouldShowArrows()
	{
		return m_PopupCollected == false;
	}

	public void ShowArrows( bool bShow )
	{
		if( ( m_hasPlayedGame == true || GetReadyToCraftTotal() == 0 ) && m_PopupCollected == false )
		{
		}
	}

	void Update()
	{
		// Real delta time keeps animations moving while TimingManager is paused.
		m_fTimer += TimingManager.realDeltaTime;
		switch( m_State )
		{
		case UIState.Idle:
			break;
		case UIState.Show:
			StartShow( ShowState.FirstCraftable );
			break;
		case UIState.Popup:
			StartShow( ShowState.MiniHUDitem );
			break;
		case UIState.PopupCollect:
			{
				// Moves the pickup image from its screen point to the centre and grows it; after
				// m_ZoomUpTime it goes to Hold.
				Vector2 Pos = new Vector2( ( float )Screen.width / 2.0f, ( float )Screen.height / 2.0f );
				Vector2 vMax = m_PickupMax;
				Vector2 vMin = m_PickupMin;

				float fValue = m_fTimer / m_ZoomUpTime;
				if( fValue > 1.0f )
				{
					fValue = 1.0f;
				}

				Pos = Vector2.Lerp( m_PickupPosition, Pos, m_ScrollCurve.Evaluate( fValue ) );
				m_PickUpItem.transform.position = Pos;

				// Anchors are in normalized parent units, so with m_MaxPickupScale 3 and a zoom
				// value of 1, each side moves out by 3.
				vMin -= Vector2.one * ( m_MaxPickupScale * m_ZoomCurve.Evaluate( fValue ) );
				vMax += Vector2.one * ( m_MaxPickupScale * m_ZoomCurve.Evaluate( fValue ) );
				m_PickUpItem.rectTransform.anchorMin = vMin;
				m_PickUpItem.rectTransform.anchorMax = vMax;
				m_PickUpItem.rectTransform.position = Pos;

				if( fValue == 1.0f )
				{
					m_State = UIState.Hold;
					m_fTimer = 0.0f;
				}
			}
			break;
		case UIState.Hold:
			// Waits m_HoldTime on the enlarged item, then builds the menu on the collected page.
			if( m_fTimer >= m_HoldTime )
			{
				m_fTimer = 0.0f;
				StartShow( ShowState.OnCollect );
			}
			break;
		case UIState.Scrolldown:
			// Animates from the front page to page m_CurrentItem over m_SeekPageTime. On an 800
			// pixel screen with spacing 25 and page 4, the stack rises by 100 pixels along the
			// curve.
			if( m_fTimer < m_SeekPageTime )
			{
				float msScreenRatio = (float)Screen.height / 800.0f;
				float msDistance = m_CardDistance * msScreenRatio;
				float DistanceTravel = msDistance * m_CurrentItem;
				UpdateSeekScroll( DistanceTravel * m_ScrollCurve.Evaluate( m_fTimer / m_SeekPageTime ));
			}
			else
			{
				Seekitem( m_CurrentItem );
				m_State = UIState.Active;
				// Only the first MiniHUD opening per save shows the gem help; the saved key
				// "ShownPopup" blocks later ones, and the Help state waits for OnGemHelpClose.
				if( m_ShowState == ShowState.MiniHUDitem )
				{
					int i = SaveData.GetInt("ShownPopup", 0);
					if(i == 0) {
						SaveData.SetInt("ShownPopup", 1);
						m_GemHelp.Show( OnGemHelpClose );
						m_State = UIState.Help;
					}
				}
			}
			break;
		case UIState.SlideIn:
			// When the slide finishes, the OnCollect path flies the item into its card and the
			// other paths scroll down to the chosen page.
			if( SetMenuX() )
			{
				if( m_ShowState == ShowState.OnCollect )
				{
					ProgressCard item = m_Cards[ m_CurrentItem ];
					m_State = UIState.MoveItemToMenu;
					m_fTimer = 0.0f;
					// Records the start pose for the MoveItemToMenu tween.
					m_AnchorPosition = m_PickUpItem.rectTransform.anchoredPosition;
					m_Anchors[1] = m_PickUpItem.rectTransform.anchorMax;
					m_Anchors[0] = m_PickUpItem.rectTransform.anchorMin;
				}
				else
				{
					m_fTimer = 0.0f;
					m_State = UIState.Scrolldown;

					if( m_CurrentItem != 0 )
					{
						Singleton<SoundEffectManager>.Instance.PlayClip("paper_menu_fast_flip");
					}
				}
				ShowArrows( true );
			}
			break;
		case UIState.MoveItemToMenu:
			{
				// The curve is read with unclamped time and only its output is clamped, so the
				// move completes once the clamped value reaches exactly 1.0.
				float fValue = m_ScrollCurve.Evaluate( m_fTimer / m_MoveItemToMenuTime );
				if( fValue > 1.0f )
				{
					fValue = 1.0f;
				}

				// With no target image, the fly-in is skipped.
				if( m_TargetImage == null )
				{
					m_State = UIState.Active;
				}
				else
				{
					m_PickUpItem.rectTransform.anchorMin = Vector2.Lerp( m_Anchors[0], m_TargetImage.rectTransform.anchorMin, fValue );
					m_PickUpItem.rectTransform.anchorMax = Vector2.Lerp( m_Anchors[1], m_TargetImage.rectTransform.anchorMax, fValue );
					m_PickUpItem.rectTransform.anchoredPosition = Vector2.Lerp( m_AnchorPosition, m_TargetImage.rectTransform.anchoredPosition, fValue );

					if( fValue == 1.0f )
					{
						// Hides the flying copy and reveals the card's own image with the same
						// sprite, plus the next-unlock image if this card has one.
						ProgressCard Card = m_Cards[ m_CurrentItem ];
						m_PickUpItem.gameObject.SetActive( false );
						if( m_CollectedItemImage )
						{
							m_CollectedItemImage.sprite = m_PickUpItem.sprite;
							m_CollectedItemImage.gameObject.SetActive( true );
						}
						m_State = UIState.Active;
						if( Card.m_NextUnlockItem != null )
						{
							Card.m_NextUnlockItem.gameObject.SetActive( true );
						}
						Singleton<SoundEffectManager>.Instance.PlayClip("Recycle_Hit");
					}
				}
				break;
			}
		case UIState.Active:
			// Swipes count only for players who have played, or when nothing is ready to craft,
			// and never in popup-collected mode. Positions are normalized. A swipe from y 0.3 to
			// 0.6 gives a Diff of 0.3, above 0.2, so ScrollDown runs; a downward swipe runs
			// ScrollUp.
			if( m_hasPlayedGame || GetReadyToCraftTotal() == 0 )
			{
				if( m_PopupCollected == false && Input.touchCount > 0 )
				{
					Touch touch = Input.GetTouch(0);
					Vector2 Pos = new Vector2( touch.position.x / (float) Screen.width, touch.position.y / (float) Screen.height);
					if( m_bTouchDown )
					{
						if( touch.phase == TouchPhase.Ended )
						{
							m_bTouchDown = false;
							Vector2 Diff = Pos - m_vDownPosition;
							Starship.Log("Diff Y " + Diff.y);

							if( Diff.y > SwipeDistance )
							{
								ScrollDown();
							}
							else if( Diff.y < -SwipeDistance )
							{
								ScrollUp();
							}
						}
					}
					else if( touch.phase == TouchPhase.Began )
					{
						m_bTouchDown = true;
						m_vDownPosition = Pos;
					}
				}
			}
			break;
		case UIState.Scroll:
			// When the time is up, the cards snap exactly onto the page, since the curve may not
			// land precisely.
			if( m_fTimer < m_ScrollTime )
			{
				UpdateScroll();
			}
			else
			{
				Seekitem( m_CurrentItem );
				m_State = UIState.Active;
			}
			break;
		case UIState.Hide:
			// Update tears down the cloned cards one frame after Hide was set, then the menu is
			// open to a new show.
			DestroyUI();
			ShowArrows( false );
			m_State = UIState.Idle;
			break;
		}
	}

	/// <summary>
	/// On the first call, shows a second box whose text depends on whether the gems cover
	/// m_nextPartCost, and registers this method again as its callback. On the second call it
	/// dismisses the menu and spawns materials when the part is affordable, or returns to Active
	/// otherwise.
	/// </summary>
	private void OnGemHelpClose()
	{
		if( !m_bShownGemsNeeded )
		{
			m_bShownGemsNeeded = true;
			if( m_nextPartCost <= GameData.Get().GetPlaypointsItem().m_numPlaypoints )
			{
				//Show them they have enough gems//
				m_GemsNeededHelp.m_Text.text = ScriptLocalization.Get( "EarnedEnough" );
			}
			else
			{
				m_GemsNeededHelp.m_Text.text = ScriptLocalization.Get( "NotEnoughGems" );
			}
			m_GemsNeededHelp.Show( OnGemHelpClose );
		}
		else 
		{
			if( m_nextPartCost <= GameData.Get().GetPlaypointsItem().m_numPlaypoints )
			{
				Dismiss();
				Singleton<CraftMaterialSpawnManager>.Instance.SpawnUnlockedCraftMaterials();
			}
			else
			{
				m_State = UIState.Active;
			}
		}
	}

	/// <summary>
	/// The front page is reused and only deactivated; clones are destroyed immediately so BuildUI
	/// can rebuild them in the same frame.
	/// </summary>
	private void DestroyUI()
	{
		foreach( ProgressCard Card in m_Cards )
		{
			Card.m_HUDitem.SetActive( false );
			if( Card.m_HUDitem != m_FrontPage )
			{
				DestroyImmediate( Card.m_HUDitem );
			}
		}
		m_Cards.Clear();
	}


	/// <summary>
	/// Clamps nItem to the card range, then stacks the cards so that card nItem sits at
	/// m_topPosition, keeping each card's x. With nItem 2 and spacing 25, the front page goes to
	/// top + 50, page 1 to top + 25 and page 2 to top.
	/// </summary>
	private void Seekitem( int nItem )
	{
		float fScreenRatio = (float)Screen.height / 800.0f;
		float fDistance = m_CardDistance * fScreenRatio;

		if( nItem < 0 )
		{
			nItem = 0;
		}
		if( nItem >= m_Cards.Count )
		{
			nItem = m_Cards.Count - 1;
		}
			
		Vector3 vPos = m_topPosition;
		vPos.y += nItem * fDistance;

		foreach( ProgressCard Card in m_Cards )
		{
			vPos.x = Card.m_HUDitem.transform.position.x;
			Card.m_HUDitem.transform.position = vPos;
			vPos.y -= fDistance;
		}
	}

	/// <summary>
	/// Starts from the previous page and moves one spacing. Scrolling down from 1 to 2 (direction
	/// 1) starts at offset 1·d and adds curve·d, ending at 2d; scrolling up from 2 to 1 starts at
	/// 3d and subtracts, ending at 2d before Seekitem snaps to page 1. Every card takes the top x.
	/// </summary>
	private void UpdateScroll()
	{
		float fScreenRatio = (float)Screen.height / 800.0f;
		float fValue = m_ScrollCurve.Evaluate( m_fTimer / m_ScrollTime ) * m_ScrollDirection;
		float fDistance = m_CardDistance * fScreenRatio;

		Vector3 vPos = m_topPosition;
		vPos.y += ( m_CurrentItem - m_ScrollDirection ) * fDistance;
		vPos.y += fValue * fDistance;

		foreach( ProgressCard Card in m_Cards )
		{
			Card.m_HUDitem.transform.position = vPos;
			vPos.y -= fDistance;
		}
	}

	/// <summary>
	/// Places the stack fOffset above the top position, with cards one spacing apart.
	/// </summary>
	private void UpdateSeekScroll( float fOffset )
	{
		float fScreenRatio = (float)Screen.height / 800.0f;
		float fDistance = m_CardDistance * fScreenRatio;

		Vector3 vPos = m_topPosition;
		vPos.y += fOffset;

		foreach( ProgressCard Card in m_Cards )
		{
			Card.m_HUDitem.transform.position = vPos;
			vPos.y -= fDistance;
		}
	}

	/// <summary>
	/// Acts only when Active. At page 0 the index stays clamped and the state stays Active, though
	/// the sound still plays.
	/// </summary>
	public void ScrollUp()
	{
		if( m_State == UIState.Active )
		{
			Singleton<SoundEffectManager>.Instance.PlayClip("Paper_Menu_Up");
			m_CurrentItem--;
			if( m_CurrentItem < 0 )
			{
				m_CurrentItem = 0;
			}
			else
			{
				UpdateTicks();
				m_fTimer = 0.0f;
				m_ScrollDirection = -1;
				m_State = UIState.Scroll;
				ShowArrows( true );
			}
		}
	}

	/// <summary>
	/// Acts only when Active; on the last card the index is clamped and no scroll starts.
	/// </summary>
	public void ScrollDown()
	{
		if( m_State == UIState.Active )
		{
			Singleton<SoundEffectManager>.Instance.PlayClip("Paper_Menu_Down");
			m_CurrentItem++;
			if( m_CurrentItem >= m_Cards.Count )
			{
				m_CurrentItem = m_Cards.Count - 1;
			}
			else
			{
				UpdateTicks();
				m_fTimer = 0.0f;
				m_ScrollDirection = 1;
				m_State = UIState.Scroll;
				ShowArrows( true );
			}
		}
	}

	/// <summary>
	/// First non-completed suit component in data order, or null when all are completed.
	/// </summary>
	public static ProgressItemSuitComponent GetNextItemToCraft()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		foreach( ProgressItemSuitComponent component in items )
		{
			if( component.progressState != ProgressItem.ProgressState.Completed )
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// Like GetNextItemToCraft, but skips incomplete components whose materials are all collected;
	/// returns the first one that still lacks a material.
	/// </summary>
	public static ProgressItemSuitComponent GetFirstIncompleteItem()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		foreach( ProgressItemSuitComponent component in items )
		{
			if( component.progressState != ProgressItem.ProgressState.Completed )
			{
				foreach( ProgressItemCraftMaterial material in component.m_requiredCraftMaterials )
				{
					if( material.progressState != ProgressItem.ProgressState.Completed )
					{
						return component;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the component just before the first non-completed one: null when the first is not
	/// completed, or the final item when every component is completed.
	/// </summary>
	public static ProgressItemSuitComponent GetLastCrafted()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		ProgressItemSuitComponent LastUncompletedItem = null;
		foreach( ProgressItemSuitComponent item in items )
		{
			if( item.progressState != ProgressItem.ProgressState.Completed )
			{
				return LastUncompletedItem;
			}
			LastUncompletedItem = item;
		}
		return items[ items.Length - 1 ];
	}

	/// <summary>
	/// Counts incomplete components whose every material is collected; a component with no
	/// materials counts.
	/// </summary>
	public static int GetCollectedUncraftedTotal()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		int nTotal = 0;
		int nPoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;

		foreach( ProgressItemSuitComponent suitItem in items )
		{
			if( suitItem.progressState != ProgressItem.ProgressState.Completed )
			{
				bool bAvailable = true;			
				foreach( ProgressItemCraftMaterial material in suitItem.m_requiredCraftMaterials )
				{
						if( material.progressState != ProgressItem.ProgressState.Completed )
						{
							bAvailable = false;
						}
				}
				if( bAvailable )
				{
					nTotal++;
				}
			}
		}
		return nTotal;
	}

	/// <summary>
	/// Counts completed components plus those ready to craft. For example, 2 completed and 1 with
	/// all materials collected give 3. New players get only this many cards.
	/// </summary>
	public static int GetCraftedOrReadyTotal()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		int nTotal = 0;
		int nPoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;

		foreach( ProgressItemSuitComponent suitItem in items )
		{
			if( suitItem.progressState != ProgressItem.ProgressState.Completed )
			{
				bool bAvailable = true;			
				foreach( ProgressItemCraftMaterial material in suitItem.m_requiredCraftMaterials )
				{
					if( material.progressState != ProgressItem.ProgressState.Completed )
					{
						bAvailable = false;
					}
				}
				if( bAvailable )
				{
					nTotal++;
				}
			}
			else
			{
				nTotal++;
			}
		}
		return nTotal;
	}

	/// <summary>
	/// True when any component after the next one to craft already has a collected material. For
	/// example, if the next is the third component and the fifth has one material collected, the
	/// result is true. False when everything is completed.
	/// </summary>
	public static bool IsCollectingOutOfOrder()
	{
		ProgressItemSuitComponent item = GetNextItemToCraft();
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		bool bIsNextItem = false;
		if( item )
		{
			foreach( ProgressItemSuitComponent suitItem in items )
			{
				if( bIsNextItem )
				{
					foreach( ProgressItemCraftMaterial material in suitItem.m_requiredCraftMaterials )
					{
						if( material.progressState == ProgressItem.ProgressState.Completed )
						{
							return true;
						}
					}
				}
				if( suitItem == item )
				{
					bIsNextItem = true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Counts incomplete components whose highest material gem requirement is within the player's
	/// current gems; whether the materials are collected is not checked.
	/// </summary>
	public static int GetReadyToCraftTotal()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		int nTotal = 0;
		int nPoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;

		foreach( ProgressItemSuitComponent suitItem in items )
		{
			if( suitItem.progressState != ProgressItem.ProgressState.Completed )
			{
				int nHighestPoints = 0;				
				foreach( ProgressItemCraftMaterial material in suitItem.m_requiredCraftMaterials )
				{
					if( material.playPointsRequired > nHighestPoints )
					{
						nHighestPoints = material.playPointsRequired;
					}
				}
				if( nHighestPoints <= nPoints )
				{
					nTotal++;
				}
			}
		}
		return nTotal;
	}

	/// <summary>
	/// Smallest requirement above pointsToIgnore among materials in the Unlocked state, or 0 if
	/// none. With requirements 10, 25 and 40 and pointsToIgnore 10, it returns 25.
	/// </summary>
	public static int GetPlaypointsForNextUnlock( int pointsToIgnore )
	{
		int nSmallest = 0;
		ProgressItemCraftMaterial[] items = GameData.Get().GetAllProgressItems<ProgressItemCraftMaterial>();
		foreach( ProgressItemCraftMaterial material in items )
		{
			if( material.progressState == ProgressItem.ProgressState.Unlocked )
			{
				if( material.playPointsRequired > pointsToIgnore )
				{
						if( nSmallest == 0 || material.playPointsRequired < nSmallest )
						{
							nSmallest = material.playPointsRequired;
						}
				}
			}
		}
		return nSmallest;
	}

	/// <summary>
	/// Resets the page to 0, then looks for the first incomplete component with all materials
	/// collected; returns true with its page, or false.
	/// </summary>
	private bool SetDefaultItem()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();

		m_CurrentItem = 0 ;

		foreach( ProgressItemSuitComponent suitItem in items )
		{
			if( suitItem.progressState != ProgressItem.ProgressState.Completed )
			{
				bool bValid = true;
				
				foreach( ProgressItemCraftMaterial material in suitItem.m_requiredCraftMaterials )
				{
					if( material.progressState != ProgressItem.ProgressState.Completed )
					{
						bValid = false;
						break;
					}
				}
				if( bValid )
				{
					m_CurrentItem = GetBodyPartPage( suitItem.m_BodyLocation );
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Shows the enabled tick only on the current card when it is available or secondary. The front
	/// page has no CraftMenu and is skipped, but nIndex still advances so it stays aligned with
	/// m_CurrentItem.
	/// </summary>
	private void UpdateTicks()
	{
		int nIndex = 0;

		if( m_bShowTicks )
		{
			foreach( ProgressCard Card in m_Cards )
			{
				CraftMenu Menu = Card.m_HUDitem.GetComponent<CraftMenu>();
				if( Menu )
				{
					if( nIndex == m_CurrentItem && ( Card.m_bAvailable || Card.m_bSecondary ) )
					{
						Menu.m_TickButton.gameObject.SetActive( true );
						Menu.m_TickButtonDisabled.gameObject.SetActive( false );
					}
					else
					{
						Menu.m_TickButton.gameObject.SetActive( false );
						Menu.m_TickButtonDisabled.gameObject.SetActive( true );
					}
				}
				nIndex++;
			}
		}
		else
		{
			foreach( ProgressCard Card in m_Cards )
			{
				CraftMenu Menu = Card.m_HUDitem.GetComponent<CraftMenu>();
				if( Menu )
				{
					Menu.m_TickButton.gameObject.SetActive( false );
					Menu.m_TickButtonDisabled.gameObject.SetActive( false );
				}
			}
		}
	}

	/// <summary>
	/// Clones the chicklet template nTotal - 1 times into the card, each one anchor height below
	/// the template. With nTotal 8 that gives seven clones, offset by h through 7h.
	/// </summary>
	private void BuildChicklets( ref ProgressCard Card, int nTotal, int nIndex )
	{
		GameObject go;
		Rect r = m_Chicklet.rectTransform.rect;

		Vector2 anchor = m_Chicklet.rectTransform.anchorMin;
		Vector2 anchorMax = m_Chicklet.rectTransform.anchorMax;

		float fHeight = anchorMax.y - anchor.y;
		for( int i = 1; i < nTotal; ++i )
		{
			go = Instantiate( m_Chicklet.gameObject, m_Chicklet.gameObject.transform.position, m_Chicklet.gameObject.transform.rotation ) as GameObject;
			go.transform.SetParent( Card.m_HUDitem.transform );
			Image newImage = go.GetComponent<Image>();
			
			newImage.rectTransform.localPosition = m_Chicklet.rectTransform.localPosition;
			newImage.rectTransform.localRotation = m_Chicklet.rectTransform.localRotation;
			newImage.rectTransform.localScale = m_Chicklet.rectTransform.localScale;
			newImage.rectTransform.position = m_Chicklet.rectTransform.position;
			newImage.rectTransform.right = m_Chicklet.rectTransform.right;
			newImage.rectTransform.sizeDelta = m_Chicklet.rectTransform.sizeDelta;

			Vector2 newAnchorMin = anchor;
			newAnchorMin.y -= ( fHeight * i );

			newImage.rectTransform.anchorMin = newAnchorMin;

			anchorMax.y = newAnchorMin.y + fHeight;
			newImage.rectTransform.anchorMax = anchorMax;
		}
	}

	/// <summary>
	/// Walks the components at Location in data order. It returns the first incomplete one whose
	/// materials are all collected; on reaching one with a missing material, it returns the last
	/// completed component seen so far, or null. NextCost and NextMaterial take the first
	/// uncollected material with a non-zero cost. nCost keeps the highest cost among collected
	/// materials.
	/// </summary>
	private ProgressItemSuitComponent GetSuitComponent( ProgressItemSuitComponent.BodyLocation Location, ref List<ProgressItemSuitComponent> ComponentList, out int NextCost, out ProgressItemCraftMaterial NextMaterial, out bool bAvailable, out bool bSecondary, out bool bRecraft )
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		ProgressItemSuitComponent CompletedComponent = null;
		int nCost = 0;
		int nCount = 0;
		bAvailable = false;
		NextCost = 0;
		bSecondary = false;
		NextMaterial = null;
		bRecraft = true;
		ComponentList.Clear();
		foreach( ProgressItemSuitComponent item in items )
		{
			if( item.m_BodyLocation == Location ) 
			{
				bool bHasMaterials = true;
				// Marks the card as secondary when the second matching component is reached after
				// the first had all of its materials.
				if( nCount == 1 )
				{
					if( bAvailable )
					{
						bSecondary = true;
					}
				}

				foreach( ProgressItemCraftMaterial material in item.m_requiredCraftMaterials )
				{
					if( material.progressState != ProgressItem.ProgressState.Completed )
					{
						if( NextCost == 0 )
						{
							NextCost = material.playPointsRequired;
							NextMaterial = material;
						}
						bHasMaterials = false;
					}
					else
					{
						if( material.playPointsRequired > nCost )
						{
							nCost = material.playPointsRequired;
						}
					}
				}
				if( item.progressState != ProgressItem.ProgressState.Completed )
				{
					if( bHasMaterials )
					{
						bRecraft = false;
					}
				}
				if( bSecondary && bRecraft == false && bHasMaterials == false )
				{
					NextCost = nCost;
				}
				else
				{
					ComponentList.Add( item );
				}


				// bAvailable ends as the collected state of the last component examined.
				bAvailable = bHasMaterials;
				if( bAvailable )
				{
					if( item.progressState == ProgressItem.ProgressState.Completed )
					{
						CompletedComponent = item;
					}
					else
					{
						return item;
					}
				}
				else
				{
					return CompletedComponent;
				}
				nCount++;
			}
		}
		return CompletedComponent;
	}

	/// <summary>
	/// Rebuilds m_Cards: the front page plus nMax clones of m_ProgressMenu. Each clone copies the
	/// template transform and starts 600 scaled pixels per index below it and m_MenuXOffset to the
	/// side. m_CurrentItem must already be set, because UpdateTicks runs at the end.
	/// </summary>
	private void BuildUI()
	{
		CheckPlayedGameStatus();
		DestroyUI();
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		ProgressItemSuitComponent suititem;
		Vector3 vPos;

		// fDistance sets only where clones start; Seekitem and the scroll methods later use
		// m_CardDistance.
		float fHeight = (float)Screen.height / 800.0f;
		float fDistance = 600f * fHeight;

		RectTransform OriginalTransform = m_ProgressMenu.GetComponent<RectTransform>();
		int nPoints = GameData.Get().GetPlaypointsItem().m_numPlaypoints;

		float ChickletHeight = m_ChickeletFill.rectTransform.anchorMax.y - m_ChickeletFill.rectTransform.anchorMin.y;
		int nIndex = 0;
		int nTotal = m_NumItems;
		int nCost;
		Vector2 anchor;
		Vector2 anchorMax;
		int nSpriteIndex;
		bool bAvailable;
		ProgressItemCraftMaterial NextMaterial = null;
		bool bNextSecondary = false;
		bool bRecraft = false;
		List<ProgressItemSuitComponent> Components = new List<ProgressItemSuitComponent>();
		m_NextItem = GetFirstIncompleteItem();
		int nMax = m_NumItems;

		if( m_hasPlayedGame == false )
		{
			nMax = GetCraftedOrReadyTotal() ;
		}

		m_FrontPage.SetActive(true);
		// The front page card has no component, which HideMenu and UpdateTicks rely on.
		ProgressCard startCard = new ProgressCard( null );
		startCard.m_HUDitem = m_FrontPage;
		startCard.m_script = null;
		vPos = startCard.m_HUDitem.transform.position;
		m_fTargetX = vPos.x;
		vPos.y = m_ProgressMenu.transform.position.y;
		vPos.x += m_MenuXOffset;
		startCard.m_HUDitem.transform.position = vPos;
		startCard.m_rectTransform = startCard.m_HUDitem.GetComponent<RectTransform>();

		m_Cards.Add( startCard );


		for( nIndex = 0; nIndex < nMax; nIndex++ )
		{
			suititem = GetSuitComponent( m_BodyPartMap[ nIndex ], ref Components, out nCost, out NextMaterial, out bAvailable, out bNextSecondary, out bRecraft );
			ProgressCard Card = new ProgressCard( suititem );

			Card.m_HUDitem = Instantiate( m_ProgressMenu )as GameObject;
			Card.m_HUDitem.transform.SetParent( m_PageParent.transform );
			Card.m_rectTransform = Card.m_HUDitem.GetComponent<RectTransform>();
			Card.m_rectTransform.localScale = OriginalTransform.localScale;
			Card.m_rectTransform.localPosition = OriginalTransform.localPosition;
			Card.m_rectTransform.localRotation = OriginalTransform.localRotation;
			Card.m_rectTransform.sizeDelta = OriginalTransform.sizeDelta;
			Card.m_rectTransform.anchoredPosition = OriginalTransform.anchoredPosition;
			Card.m_rectTransform.right = OriginalTransform.right;
			Card.m_rectTransform.anchorMin = OriginalTransform.anchorMin;
			Card.m_rectTransform.anchorMax = OriginalTransform.anchorMax;
			Card.m_bSecondary = bNextSecondary;
			Card.m_NextUnlockItem = null;

			// Always draws all eight chicklets, even when fewer cards are built.
			BuildChicklets( ref Card, nTotal, nIndex );

			vPos = Card.m_HUDitem.transform.position;
			m_fTargetX = vPos.x;
			vPos.y -= ( fDistance * ( nIndex + 1 ) );
			vPos.x += m_MenuXOffset;
			Card.m_HUDitem.transform.position = vPos;

			Card.m_script = Card.m_HUDitem.GetComponent<CraftMenu>();
			Card.m_script.m_Title.text = ScriptLocalization.Get( m_PageNames[ nIndex ]);
			// Moves the fill down nIndex chicklet heights, so it marks this card's slot; nIndex 2
			// sits two heights below the template.
			anchor = m_ChickeletFill.rectTransform.anchorMin;
			anchor.y -= ( nIndex * ChickletHeight );
			Card.m_script.m_ImageChickletFill.rectTransform.anchorMin = anchor;
			anchor = m_ChickeletFill.rectTransform.anchorMax;
			anchor.y -= ( nIndex * ChickletHeight );
			Card.m_script.m_ImageChickletFill.rectTransform.anchorMax = anchor;
			
			nSpriteIndex = 0;
			bool bSuccess = true;
			Sprite sprite;

			//Use Image Map//
			ProgressImageMap.ProgressItemImage[] Items = m_ProgressMap.m_ImageMap[ (int)Components[0].m_BodyLocation ].m_Items;
			Image newImage = null;
			bool bCraftMaterial = false;
			foreach( ProgressItemSuitComponent component in Components )
			{
				bCraftMaterial = false;
				foreach( ProgressItemCraftMaterial material in component.m_requiredCraftMaterials )
				{
					bSuccess = false;
					foreach( ProgressImageMap.ProgressItemImage item in Items )
					{
						if( material.name == item.m_ProgressItemName )
						{
							newImage = Card.m_script.m_Items[ (int)item.m_Layer ];
							// Only the card for m_NextItem's location marks the next unlock image,
							// and that material's cost becomes m_nextPartCost.
							if( material == NextMaterial && m_NextItem.m_BodyLocation == m_BodyPartMap[ nIndex ] )
							{
								Card.m_NextUnlockItem = newImage;
								m_nextPartCost = material.playPointsRequired;
							}
							// The collected material is drawn as an outline so the flying copy can
							// fill it in; other collected materials are drawn in full and
							// uncollected ones as outlines.
							if( m_CollectedItem == material )
							{
								newImage.sprite = item.m_OutlineImage;
								m_CollectedItemImage = newImage;
								bCraftMaterial = true;
							}
							else if( material.progressState == ProgressItem.ProgressState.Completed )
							{
								newImage.sprite = item.m_Image;
							}
							else
							{
								newImage.sprite = item.m_OutlineImage;
							}

							newImage.gameObject.SetActive( true );
							bSuccess = true;
							break;
						}
					}

					if( bSuccess == false )
					{
						Starship.Log("Failed to find image for '" + material.name + "' - " + component.m_BodyLocation );
					}
				}
			}


			// Gem info appears when there is a cost and the card is unavailable or secondary. With
			// cost 50 and 30 gems, 20 is formatted into the message; when the gems cover the cost,
			// the card asks the player to find the items.
			if( nCost != 0 && ( !bAvailable || bNextSecondary ) )
			{
				Card.m_script.m_GemText.text = nCost.ToString();

				int nCostMore = nCost - nPoints;

				if( nCostMore > 0 )
				{
					string msg;
					if( bNextSecondary )
					{
						msg = ScriptLocalization.Get( "NextUpgradeCost" );
					}
					else
					{
						msg = ScriptLocalization.Get( "MoreGemsNeeded" );
					}
					Card.m_script.m_HelpText.text = string.Format( msg, nCostMore );
				}
				else if( nCostMore <= 0 )
				{
					Card.m_script.m_HelpText.text = ScriptLocalization.Get( "FindTheItems" );
				}
				else
				{
					Starship.LogError("Couldn't figure out what help text to use?");
				}
			}
			else
			{
				// Cards with no pending cost hide the gem info and read as complete.
				Card.m_script.m_GemText.gameObject.SetActive( false );
				Card.m_script.m_GemBackground.gameObject.SetActive( false );
				Card.m_script.m_HelpText.text = ScriptLocalization.Get( "ItemComplete" );
			}

			Card.m_HUDitem.SetActive( true );
			Card.m_bAvailable = bAvailable;
			// Each card first gets its tick from its own state; UpdateTicks at the end limits the
			// enabled tick to the current card.
			Card.m_script.m_TickButton.gameObject.SetActive( bAvailable || bNextSecondary );
			// An incomplete component with every material collected hides the close button and
			// reads as ready to craft.
			if( bAvailable && suititem && suititem.progressState != ProgressItem.ProgressState.Completed )
			{
				Card.m_script.m_CloseButton.gameObject.SetActive( false );
				Card.m_script.m_HelpText.text = ScriptLocalization.Get( "ReadyToCraft" );
			}

			if( ShouldShowArrows() == false )
			{
				Card.m_script.m_ScrollUpButton.gameObject.SetActive( false );
				Card.m_script.m_ScrollDownButton.gameObject.SetActive( false );
				Card.m_script.m_GemBackground.gameObject.SetActive( false );
				Card.m_script.m_GemText.gameObject.SetActive( false );
			}

			// The last card has no down arrow.
			if( nIndex == nMax - 1 )
			{
				Card.m_script.m_ScrollDownButton.gameObject.SetActive( false );
			}

			Animator CraftButtonAnimator = Card.m_script.m_TickButton.gameObject.GetComponent<Animator>();
			CraftButtonAnimator.enabled = true;

			m_Cards.Add( Card );
		}
		// Layouts start from the front page position, with x set to the slide-in target.
		m_topPosition = m_Cards[ 0 ].m_HUDitem.transform.position;
		m_topPosition.x = m_fTargetX;
		UpdateTicks();
	}

	void OnDestroy()
	{
		// Clears the cached instance so the next Instance call searches the scene again.
		m_instance = null;
	}

	/// <summary>
	/// Counts completed suit components.
	/// </summary>
	public int NumberOfCompletedItems()
	{
		ProgressItemSuitComponent[] items = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
		int n = 0;
		foreach( ProgressItemSuitComponent suitItem in items )
		{
			if( suitItem.progressState == ProgressItem.ProgressState.Completed )
			{
				n++;
			}
		}
		return n;
	}
}
