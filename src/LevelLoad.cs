using UnityEngine;
using System;
using System.Collections;

public class LevelLoad : Singleton<LevelLoad> 
{
	// These should match the order of the scene identifiers below
	public enum KnownScenes
	{
		None = -1,
		Treehouse = 0,
		ArenaAndCutscenes,
		InterstitialLoader,
		ArenaCrashSite,
		MainRail1,
		BossRail1,	
	}

	/// <summary>
	/// Both arrays must have the same length and order as KnownScenes, because the enum value is
	/// used directly as an index.
	/// </summary>
	static string[] sceneIdentifiers
	{
		get
		{
			if ( QualityDetection.useLowMemLevels )
			{
				return m_sceneIdentifiersLowMem;
			}
			else
			{
				return m_sceneIdentifiersHighMem;
			}
		}
	}

	static string[] m_sceneIdentifiersHighMem = new string[] 
	{ 
		"Treehouse", 
		"ArenaAndCutscenes", 
		"InterstitialLoader",
		"Arena_Crash_Site", 
		"MainRail1",
		"BossRail1"
	};

	static string[] m_sceneIdentifiersLowMem = new string[] 
	{ 
		"Treehouse",
		"ArenaAndCutscenes", 
		"InterstitialLoader",
		"Arena_Crash_Site", 
		"MainRail1LowMem",
		"BossRail1" 
	};

	AsyncOperation m_asyncOperation;
	bool m_switchingScene;
	KnownScenes nextScene;
	
	KnownScenes m_sceneToAsyncLoad = KnownScenes.None;
	KnownScenes m_sceneToSwitchTo = KnownScenes.None;

	static KnownScenes s_currentScene = KnownScenes.None;

	public static KnownScenes CurrentLevel
	{
		get
		{
			// Fills the cache lazily by matching the loaded level name. If no name matches, the
			// value stays None and the search runs again on the next access.
			if ( s_currentScene == KnownScenes.None )
			{
				int scene = 0;
				foreach( string levelName in sceneIdentifiers )
				{
					if ( levelName == Application.loadedLevelName )
					{
						s_currentScene = (KnownScenes)scene;
						break;
					}
					++scene;
				}
			}
			return s_currentScene;
		}
	}

	public static bool CanSceneBeLoaded( KnownScenes eScene )
	{
		return Application.CanStreamedLevelBeLoaded( sceneIdentifiers[(int)eScene] );
	}

	void Awake()
	{
		s_currentScene = KnownScenes.None;
		int scene = 0;
		foreach( string levelName in sceneIdentifiers )
		{
			if ( levelName == Application.loadedLevelName )
			{
				s_currentScene = (KnownScenes)scene;
				break;
			}
			++scene;
		}
	}

	public void PreloadSceneAsynchronously( KnownScenes scene )
	{
		StartCoroutine( PreloadSceneInternal( scene ) );
	}
	
	IEnumerator PreloadSceneInternal( KnownScenes scene )
	{
		// Only one operation is tracked at a time. A new preload waits for the pending one to
		// finish loading and then replaces it.
		if ( m_asyncOperation != null )
		{
			if ( !m_asyncOperation.isDone )
			{
				Starship.LogWarning("An asynchronous pre-load is already under way" );
				// progress stops at 0.9 while activation is off
				while ( !m_asyncOperation.isDone && m_asyncOperation.progress < 0.9f )
				{
					yield return null;
				}
			}
			m_asyncOperation = null;
		}
		
		Starship.Log( "Asynchronous pre-load started for " + sceneIdentifiers[(int)scene] );
		m_sceneToAsyncLoad = scene;
		m_asyncOperation = Application.LoadLevelAsync( sceneIdentifiers[(int)scene] );
		// The scene loads but stays inactive until SwitchScene or ActivateScene sets this to true.
		m_asyncOperation.allowSceneActivation = false;	// prevent activation of scene
		yield return m_asyncOperation;
	}

	public bool SwitchScene( KnownScenes scene, bool bSave = true )
	{
		if (bSave)
		{
			SaveData.Save();
		}

		// The transient data is cleared even when the request is rejected below.
		SaveData.UnloadTransient();	// wipe the transient save data... this should be a pretty fast memory operation

		if ( m_switchingScene )
		{
			Starship.LogError( "Already switching scene to " + sceneIdentifiers[(int)m_sceneToSwitchTo] );
			return false;
		}

		if ( scene == KnownScenes.None )
		{
			return false;
		}

		m_switchingScene = true;
		m_sceneToSwitchTo = scene;
		StartCoroutine( SwitchSceneInternal() );
		return true;
	}

	IEnumerator SwitchSceneInternal()
	{
		// let's just check if we've already async switched to the correct scene
		if ( m_asyncOperation != null )
		{
			if ( !m_asyncOperation.isDone )
			{
				// wait for it to finish loading if it's not done (progress stops at 0.9 while activation is off)
				while ( !m_asyncOperation.isDone && m_asyncOperation.progress < 0.9f )
				{
					yield return null;
				}
			}

			// check if we pre-loaded the correct level, and if so, switch straight away...
			if ( m_sceneToAsyncLoad == m_sceneToSwitchTo )
			{
				m_asyncOperation.allowSceneActivation = true;
				yield break;
			}

			// clear it if it's no good
			m_asyncOperation = null;
		}

		string scene = sceneIdentifiers[(int)m_sceneToSwitchTo];
		Application.LoadLevel( scene );
	}


	void OnLevelWasLoaded( int level )
	{
		Starship.Log( ":LevelLoad:  OnLevelWasLoaded " );

		// fix for the android hardware accelerated spinny wheel of death
		Handheld.StopActivityIndicator();

		// Runs after every level load, so assets from the previous scene are released and the
		// managed heap is collected.
		Resources.UnloadUnusedAssets();

		System.GC.Collect();
	}

	IEnumerator AsyncLoad()
	{		
		Starship.LogWarning( "ASYNC LOAD STARTED - DO NOT EXIT PLAY MODE UNTIL SCENE LOADS... UNITY WILL CRASH" );
		m_asyncOperation = Application.LoadLevelAsync( sceneIdentifiers[(int)nextScene] );
		m_asyncOperation.allowSceneActivation = false;	// prevent activation of scene
		yield return m_asyncOperation;
		Starship.Log( "AsyncLoad: Level load done" );
	}

	public bool StartAsyncLoad( KnownScenes scene )
	{		
		if ( m_asyncOperation != null )
		{
			if ( !m_asyncOperation.isDone )
			{
				Starship.LogWarning("An asynchronous load is already under way" );
			}
			else
			{
				Starship.LogWarning("asynchronous pre-load is done" );
				m_asyncOperation = null;
			}
			// Returns false whenever an operation is tracked. A finished one is cleared here, so a
			// second call can then succeed.
			return false;
		}
		
		nextScene = scene;
		StartCoroutine( "AsyncLoad" );

		return true;
	}

	public void ActivateScene()
	{
		// Requires a prior successful preload or async load, because m_asyncOperation must not be
		// null here.
		m_asyncOperation.allowSceneActivation = true;
	}

	public bool LoadingCompleted()
	{
		if ( m_asyncOperation != null )
		{
			if ( !m_asyncOperation.isDone )
			{
				// auto continue if progress gets that far.. there is a bug in Unity 4.3 in which progress gets to 0.89f but no more!
				if ( m_asyncOperation.progress >= 0.9f )
				{
					m_asyncOperation.allowSceneActivation = true;
				}
				return false;
			}
			else
			{
				Starship.Log( "m_asyncOperation.isDone = TRUE " );
				return true;
			}
		}
		// With no operation in progress, loading counts as complete.
		return true;
	}

	public bool LoadingReachedEnough()
	{
		if ( m_asyncOperation != null )
		{			
			if ( !m_asyncOperation.isDone )
			{
				// auto continue if progress gets that far.. there is a bug in Unity 4.3 in which progress gets to 0.89f but no more!
				if ( m_asyncOperation.progress >= 0.9f )
				{
					m_asyncOperation.allowSceneActivation = true;

					// now we auto switch, we can success as soon as we've done enough loading...
					return true;
				}
				return false;
			}
			else
			{
				Starship.Log( "m_asyncOperation.isDone = TRUE " );
				return true;
			}
		}
		return true;
	}

}
