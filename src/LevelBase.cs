/*
 * Runs a level as a sequence of child SectionBase components. Start activates every section and
 * subscribes to gestures, and Update waits until all sections report initialised before
 * InitialiseLevel picks the starting section, sends analytics, chains any intro sections and
 * deactivates the rest. After that, Update moves to the next valid section whenever the current
 * one stops being active. When there is no next section, it returns to a section set aside by
 * PushSection. Gestures and UI button ids are passed on to the current section.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelBase : MonoBehaviour
{
	//=======================================================================
	// public member vars
	//=======================================================================
	public SectionBase currentSection;
	/// <summary>
	/// Starting section; InitialiseLevel replaces it when a start phase is set or when it has intro
	/// sections.
	/// </summary>
	public SectionBase initialSection;
	public SectionBase deathSection;

	[HideInInspector]
	public Dictionary<string, SectionStateDatum> sectionStateData = new Dictionary<string, SectionStateDatum>();

	//=======================================================================
	// private member vars
	//=======================================================================
	private Stack <SectionBase> SectionStack = new Stack<SectionBase>();
	/// <summary>
	/// Captured in Start, including inactive children, and polled by Update until each section is
	/// initialised.
	/// </summary>
	private SectionBase[] m_sections;
	/// <summary>
	/// Set in Start and cleared just before InitialiseLevel runs, so automatic initialisation
	/// happens once.
	/// </summary>
	private bool m_doInitialiseLevel;

	//=======================================================================
	// virtual methods to be overridden in implementers.
	//=======================================================================
	protected virtual void OnAwake() { }

	protected virtual void OnStart() { }

	protected virtual void OnUpdate() { }

	public void Awake()
	{
		OnAwake();
	}

	//=======================================================================
	// queries
	//=======================================================================
	public SectionBase GetParentSection ()
	{
		// Returns the section most recently set aside by PushSection, or null when none is
		// stacked.
		if (SectionStack.Count > 0) {
			return SectionStack.Peek ();
		}
		return null;
	}

	public void InitialiseLevel()
	{
		//----------normal behaviour-----------------
		if(currentSection != null && currentSection.IsSectionActive())
		{
			// Ends a running section so the level can be re-initialised while in play.
			currentSection.EndSection();
		}

		SectionBase[] allSections = this.gameObject.GetComponentsInChildren<SectionBase>(true);
		sectionStateData.Clear();

		//--special behaviour-----------------------
		GameGlobals gameInstance = GameGlobals.Get();
		// The start phase is read once and reset to -1, so later initialisations keep the current
		// initialSection unless a new phase is set.
		int unlockPhase = GameGlobals.Get ().m_StartPhase;
		GameGlobals.Get ().m_StartPhase = -1;

		// Analytics option select
		//
		bool firstPlay = SaveData.GetBool (LevelLoad.CurrentLevel.ToString () + "_Played", false);
		if (firstPlay) {
			switch (LevelLoad.CurrentLevel) {
			case LevelLoad.KnownScenes.ArenaCrashSite:
				{
					analyticsSend.SendEvent (analytics_events.arena_visit);
				}
				break;
			case LevelLoad.KnownScenes.MainRail1:
				{
					analyticsSend.SendEvent (analytics_events.rail_visit);
				}
				break;
			case LevelLoad.KnownScenes.BossRail1:
				{
					analyticsSend.SendEvent (analytics_events.boss_visit);
				}
				break;
			case LevelLoad.KnownScenes.Treehouse:
				{
				}
				break;
			case LevelLoad.KnownScenes.InterstitialLoader:
				{
				}
				break;
			// Any level not listed here fails the assertion.
			default:
				{
					Starship.Assert (false, "No analytics for this level? " + LevelLoad.CurrentLevel.ToString ());
				}
				break;
			}
		} else {
			SaveData.SetBool (LevelLoad.CurrentLevel.ToString () + "_Played", true);
			switch (LevelLoad.CurrentLevel) {
			case LevelLoad.KnownScenes.ArenaCrashSite:
				{
					analyticsSend.SendEvent (analytics_events.arena_first_play);
				}
				break;
			case LevelLoad.KnownScenes.MainRail1:
				{
					analyticsSend.SendEvent (analytics_events.rail_first_play);
				}
				break;
			case LevelLoad.KnownScenes.BossRail1:
				{
					analyticsSend.SendEvent (analytics_events.boss_first_play);
				}
				break;
			case LevelLoad.KnownScenes.Treehouse:
				{
				}
				break;
			case LevelLoad.KnownScenes.InterstitialLoader:
				{
				}
				break;
			default:
				{
					Starship.Assert (false, "No analytics for this level? " + LevelLoad.CurrentLevel.ToString ());
				}
				break;
			}
		}

		if(LevelLoad.CurrentLevel != LevelLoad.KnownScenes.InterstitialLoader) SleepSettings.GameplayTimeout ();

		//Reset internal level values if we're coming from a treehouse mission to the Arena
		if (unlockPhase >= 0) {
			gameInstance.m_cameFromTreehouse = false;
			foreach(SectionBase section in allSections) {
				if(section.m_PhaseUnlock == unlockPhase) {
					initialSection = section;
					break;
				}
			}
		}

		//If the new current section has some intro sections for its phase, sort that out
		SectionBase[] phaseSections = initialSection.m_introSections;
		if (phaseSections != null && phaseSections.Length>0) 
		{
			//-----Cutscene intro sections start their animation at the intro section location-----
			if(initialSection.m_introSectionLocation != null)
			{
				for(int i = 0; i < phaseSections.Length; i++)
				{
					SectionBase phaseSection = phaseSections[i];
					if(phaseSection is CutsceneSection)
					{
						CutsceneSection cSection = phaseSection as CutsceneSection;
						// With a single transform to choose from, the random choice always lands
						// on the intro location.
						cSection.m_animStartTransformMode = SectionAnimationBase.AnimTransformMode.ChooseRandomTransform;
						cSection.m_animStartTransforms = new Transform[1] { initialSection.m_introSectionLocation};
					}
				}
			}

			//-----Update all sections to point to each other-----

			//make sure last section points to the initial section location
			SectionBase lastSection = phaseSections[phaseSections.Length-1];
			lastSection.nextUnityScene = LevelLoad.KnownScenes.None;
			lastSection.nextSection = initialSection;
			
			for(int i = 0; i < phaseSections.Length - 1; i ++)
			{
				SectionBase firstSection = phaseSections[i];
				SectionBase nextSection = phaseSections[i+1];

				firstSection.nextUnityScene = LevelLoad.KnownScenes.None;
				firstSection.nextSection = nextSection;
			}

			//initial section is the first in the phase list
			initialSection = phaseSections[0];
		}

		//--global behaviour-----------------------
		currentSection = initialSection;

		// Only the current section stays active; Start had activated all of them for
		// initialisation.
		foreach (SectionBase section in allSections)
		{
			if(section == currentSection)
				continue;
			section.gameObject.SetActive(false);
		}

		if(currentSection)
			currentSection.BeginSection();

		TimingManager.Reset ();
		Singleton<CameraManager>.Instance.SetFadeColour (Color.white);
	}

	//=======================================================================
	// Level Management
	//=======================================================================
	public void PushSection(SectionBase section)
	{
		// The displaced section is backgrounded and stacked rather than ended, so Update can bring
		// it back when the pushed chain runs out.
		if(currentSection) {
			MoveCurrentSectionToBackground();
			SectionStack.Push(currentSection);
		}
		currentSection = section;
		currentSection.BeginSection();
	}

	public void MoveCurrentSectionToBackground()
	{
		if(currentSection) {
			currentSection.MoveToBackground();
		}
	}

	public void MoveCurrentSectionToForeground(SectionBase previousSection)
	{
		if(currentSection) {
			currentSection.MoveToForeground(previousSection);
		}
	}

	/// <summary>
	/// Unlike PushSection, the old section is ended and nothing is stacked, so there is nothing to
	/// return to.
	/// </summary>
	public void TriggerSection(SectionBase section)
	{
		//shuffle through sections without a player controller, this might make update code ugly
		if(currentSection) {
			currentSection.EndSection();
		}
		currentSection = section;
		currentSection.BeginSection();
	}

	public void BeginMeleeCombat(List <BadGuyInterface> badGuysToFight)
	{
		// Only arena sections handle melee; for any other section the call does nothing.
		SectionArena arenaSection = currentSection as SectionArena;
		if(arenaSection) {
			arenaSection.ActivateFightBox(badGuysToFight);
		}
	}

	void Start()
	{
		// Every section is activated so it can initialise; Update holds back level setup until
		// IsInitialised is true for all of them.
		m_sections = GetComponentsInChildren<SectionBase>(true);

		foreach (SectionBase section in m_sections)
		{
			section.gameObject.SetActive(true);
		}

		m_doInitialiseLevel = true;

		// Paired with the unsubscribe in OnDestroy so a destroyed level stops receiving gestures.
		FingerGestures.OnGestureEvent += OnGestureEvent;

		OnStart();
	}


	void OnDestroy()
	{
		FingerGestures.OnGestureEvent -= OnGestureEvent;
	}

	public void BeginProjectileCombat(BadGuyInterface[] badGuysToFight)
	{
	}

	void Update()
	{
		if(m_doInitialiseLevel)
		{
			bool anySectionUninitialised = false;
			foreach (SectionBase section in m_sections)
			{
				if (!section.IsInitialised())
				{
					// A disabled section never initialises, so Update returns early on every frame
					// and this error repeats.
					if (!section.enabled)
					{
						Starship.LogError("Section " + section.ToString() + " is disabled, and the game will now hang waiting for it to initialise...");
					}
					anySectionUninitialised = true;
					break;
				}
			}
			if (!anySectionUninitialised)
			{
				m_doInitialiseLevel = false;
				InitialiseLevel();
			}
			else
			{
				return;
			}
		}
		
		if (currentSection == null)
			return;
		
		// Example: if section X finishes with no next section and the stack holds Y, Y is popped
		// and brought to the foreground with X as the section that just ended.
		if(! currentSection.IsSectionActive())
		{
			currentSection.EndSection();
			SectionBase oldSection = currentSection;
			currentSection = currentSection.NextValidSection();
			if(currentSection != null)
			{
				currentSection.BeginSection();
			}

			//----boss door code for pop last boss from the stack-----
			else if(SectionStack.Count > 0)
			{
				// The popped section is resumed with MoveToForeground rather than BeginSection,
				// because it was only backgrounded.
				currentSection = SectionStack.Pop();
				MoveCurrentSectionToForeground(oldSection);
			}
		}

		// Subclass update runs only after initialisation and only while a current section exists.
		OnUpdate();
	}

	private void OnGestureEvent(Gesture gesture)
	{
		// Gestures that arrive before a section starts, or after the chain ends, are dropped.
		if (currentSection == null)
		{
			return;
		}

		currentSection.HandleGesture(gesture);
	}

	public void UIButtonClicked(string id)
	{
		currentSection.UIButtonClicked(id);
	}
}
