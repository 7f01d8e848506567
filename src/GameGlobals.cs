/*
 * Holds game state that lives across scenes in one component reached through Get, which returns
 * the cached instance, else finds one in the scene, else creates a persistent "Game Parameters"
 * object under the persistent root. Start removes any other GameGlobals once an instance is
 * cached. The component also keeps cut meshes by name, custom suit data and a GameProgress.
 * Marking the game as beaten drops the stored cut meshes and the custom suit.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameGlobals : MonoBehaviour {
	static GameGlobals m_instance = null;

	public LevelLoad.KnownScenes m_nextScene;

	bool m_hasBeatenGameInternal = false;
	public bool m_hasBeatenGame { 
		get { return m_hasBeatenGameInternal; }
		set {
			m_hasBeatenGameInternal = value;
			// Only a true value resets state; setting false leaves meshes and suit as they are.
			if (m_hasBeatenGameInternal == true) {
				ClearCutMeshes();
				m_customSuit = null;
			}
		}
	}

	public bool m_hasPlayedGame = false;

	public bool m_cameFromTreehouse = false;
	
	public bool m_didJustWatchFinalCutscene;

	public string m_totemName = null;

	//--------------------------------
	//Used to save cut parameters
	//--------------------------------
	Dictionary<string, Mesh2D> storedCutMeshes = new Dictionary<string, Mesh2D>();
	public Mesh2D GetCutMesh( string globalMeshName )
	{
		// An unknown name gives null rather than an exception.
		if( storedCutMeshes.ContainsKey(globalMeshName) == false )
		{
			return null;
		}

		return storedCutMeshes[globalMeshName];
	}

	public void SetCutMesh( string globalMeshName, Mesh2D cutMesh )
	{
		// Adds or replaces, so the last mesh set under a name wins.
		if( storedCutMeshes.ContainsKey(globalMeshName) == false )
		{
			storedCutMeshes.Add( globalMeshName, cutMesh );
		}
		else
		{
			storedCutMeshes[globalMeshName] = cutMesh;
		}
	}

	public void ClearCutMeshes()
	{
		storedCutMeshes = new Dictionary<string,Mesh2D>();
	}
	
	public string m_previousSectionName = string.Empty;

	public int m_StartPhase = -1;

	public GameProgress m_gameProgress = new GameProgress();

	void Start()
	{
		// If no instance is cached yet, for example Start runs before any Get call, duplicates are
		// left alone.
		if (m_instance != null)
		{
			Object[] objectsOfCorrectType = GameObject.FindObjectsOfType ( typeof(GameGlobals) ) ;
			foreach( Object globals in objectsOfCorrectType )
			{
				if( globals != m_instance )
				{
					if( globals != this )
					{
						Starship.Log( " Multiple GameGlobals objects which aren't the singleton are trying to instantiate" );
					}
					//We've found another instance.
					Starship.LogWarning( "GameGlobals - detected more than 1 instance - destroying duplicates.");
					// Destroys the whole GameObject of every copy that is not the cached one, this
					// one included.
					GameObject.Destroy( ((GameGlobals)globals).gameObject );
				}

			}

		}
	}	
	
	public static GameGlobals Get()
	{
		if (m_instance != null) {
			return m_instance;
		}
	
		m_instance = GameObject.FindObjectOfType<GameGlobals>(); 
		if (m_instance == null)
		{
			GameObject instanceObject = new GameObject("Game Parameters");
			m_instance = instanceObject.AddComponent<GameGlobals>();
			GameObject.DontDestroyOnLoad(m_instance);

			instanceObject.transform.parent = PersistentRuntimeObjects.GetRootObject().transform;
		}
		
		return m_instance;
	}
	
	void DestroyInstance () {
		GameObject.Destroy(m_instance.gameObject);
		m_instance = null;	
	}

	public static void DestroyGlobals()
	{
		// Get finds or creates an instance first, so this may create one just to destroy it.
		if (Get ()) {
			Get().DestroyInstance();
		}
	}
	
	public static void EndOfScene_Destroy()
	{
		// Only forgets the cached reference without destroying anything; the next Get searches the
		// scene again.
		m_instance = null;
	}


	//------------------------------------------------------------------
	//Used to store the skin customization for the customize scene
	[System.NonSerialized]
	public SuitCustomizer.CustomData m_customSuit = null;
}
