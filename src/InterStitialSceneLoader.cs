/*
 * Runs an interstitial scene that frees memory and then loads the scene named by
 * GameGlobals.Get().m_nextScene. Start resets the frame counter and timing, finds the pulsing load
 * icon and starts the activity indicator. Each Update then animates the icon and advances one
 * stage of the loadstage machine: settle, unload and collect, log profile data, start the async
 * load through LevelLoad.Instance, wait for it, activate the scene and go idle. OnLevelWasLoaded
 * can cut the wait short, and OnDestroy stops the indicator.
 */
using System;
using UnityEngine;

public class InterstitialSceneLoader : MonoBehaviour
{
	/// <summary>
	/// Stages run in declaration order, each advanced from Update; Idle is terminal and does
	/// nothing.
	/// </summary>
	enum loadstage
	{
		Settling,
		GarbageCollect,
		OutputProfile,
		PreLoad,
		StartLoading,
		WaitingForLoadComplete,
		WaitingForSceneDestroy,
		LoadingComplete,
		Idle
	};

	private CustomTextureDecal	customDecal		= null;
	private float 				decalRot		= 0.0f;
	
	private bool		iconDirUp				= true;
	private Color		iconColour				= Color.white;
		
	/// <summary>
	/// Frames counted by incCounter; it is never reset between stages, so the thresholds 5, 10, 15
	/// and 20 are cumulative.
	/// </summary>
	private int			opCounter;
	private	bool		IsLoadingActualLevel;
	
	private loadstage	stage;

	private	Material	IconMat;
	private bool		IconVisible;
	private GameObject	GOLoadrays 			= null;
	
	// Use this for initialization	
	void Start()	
	{
		Starship.Log( "InterstitialSceneLoader.Start" );
		
		ShowProfileInfo();
		opCounter = 0;
		TimingManager.Reset();
		LoadIconStart();
	}
	
	void OnDestroy()
	{
		Starship.Log( "InterstitialSceneLoader.OnDestroy" );
		StopActivityIndicator();
	}

	/// <summary>
	/// Takes Mono, heap and total allocated memory in KB after a collect-and-unload pass, calls
	/// each listed EndOfScene_Destroy, then repeats the unload and collect so released objects are
	/// counted before the second snapshot. Dividing by 1024 again for the Mb figures truncates,
	/// e.g. 3500 Kb logs as 3 Mb.
	/// </summary>
	private void DestroyStaticInstances()
	{
		Starship.Log( "------#####  DestroyStaticInstances started ####" );

		GC.Collect();	
		Resources.UnloadUnusedAssets();
		uint s0  = (Profiler.GetMonoUsedSize()/1024);
		uint s1  = (Profiler.usedHeapSize/1024);
		uint s2  = (Profiler.GetTotalAllocatedMemory()/1024);
		
		WindowSmashManager			.EndOfScene_Destroy();
		DecalManager				.EndOfScene_Destroy();
		CameraShake					.EndOfScene_Destroy();
		BadGuy						.EndOfScene_Destroy();
		TreehouseShowTargetObject	.EndOfScene_Destroy();
		OutlineManager				.EndOfScene_Destroy();
		ObjectPicker				.EndOfScene_Destroy();	
		LiveEnemies					.EndOfScene_Destroy();
		
		Resources.UnloadUnusedAssets();
		GC.Collect();
		
		int s3 = (int)Profiler.GetMonoUsedSize()/1024;
		int s4 = (int)Profiler.usedHeapSize	/1024;
		int s5 = (int)Profiler.GetTotalAllocatedMemory()/1024;

		if ( s3 < s0 )		
		{
			Starship.Log( "#### Mono UsedHeap Size decreased. Yay!" );
		}
		if ( s5 < s2 )		
		{
			Starship.Log( "#### TotalAllocatedMemory decreased. Yay!" );
		}
		
		Starship.Log(	"##  Prev: " 	+ 	"MonoUsedSize: " + s0 + "Kb (" + s0/1024 + "Mb) " +
												"usedHeapSize: " + s1 + "Kb (" + s1/1024 + "Mb) " +
												"TotalAllocated: " + s2 + "Kb (" + s2/1024 + "Mb)" );
		
		Starship.Log(	"##  now: " 	+ 	"MonoUsedSize: " + s3 	+ "Kb (" + s3/1024 + "Mb) " +
												"usedHeapSize: " + s4 	+ "Kb (" + s4/1024 + "Mb) " +
												"TotalAllocated: " + s5 + "Kb (" + s5/1024 + "Mb)" );

		Starship.Log( "------#####  DestroyStaticInstances Ended ####" );
	}
	
	
	void ShowProfileInfo()
	{
		float	a0 = ((float)Profiler.GetTotalAllocatedMemory() / 1048576.0f);
		float	a1 = ((float)Profiler.GetTotalReservedMemory()	/ 1048576.0f);
		float	a2 = ((float)Profiler.GetMonoHeapSize()			/ 1048576.0f);
		float	a3 = ((float)Profiler.GetMonoUsedSize()			/ 1048576.0f);
		float	a4 = ((float)Profiler.usedHeapSize				/ 1048576.0f);
		
		Starship.Log(	"tam=" + a0 
					+	" trm="		+ a1 	
					+	" mhs=" 	+ a2
					+	" mus=" 	+ a3
					+	" uhs="		+ a4 );
	}
	
	/// <summary>
	/// Minutes are not floored: at t = 125 s, m = 125/60 ≈ 2.083 and s = 5, and both values wrap
	/// every hour.
	/// </summary>
	public static string	TimeStamp()
	{
		float t = Time.unscaledTime ;
		float	m	= (t % 3600)/60;
		float	s	= (t % 3600)%60;
		return "****************     Time: " + m + ":" + s;
	}
	
	void StopActivityIndicator()
	{
		Handheld.StopActivityIndicator(); 
	}
	
	void StartActivityIndicator()
	{
		Handheld.SetActivityIndicatorStyle( AndroidActivityIndicatorStyle.Small );
		Handheld.StartActivityIndicator();	
	}

	void HideLoadIcon()
	{
		iconColour.a = 0.0f;
		if (IconMat)
		{
			IconMat.SetColor( "_Color", iconColour );
		}
		IconVisible = false;
	}
	
	/// <summary>
	/// On the first call IconMat is still null, so the tint step is skipped and IconVisible stays
	/// false until Settling completes. The decal is used only with the chest badge upgrade;
	/// otherwise UpdateIcon tints the material instead.
	/// </summary>
	void LoadIconStart()
	{
		stage = loadstage.Settling;
		iconColour.a = 0.0f;
		if ( IconMat )
		{
			IconMat.SetColor( "_Color", iconColour );
			IconVisible = true;
		}
		
		GOLoadrays = GameObject.Find( "Loadrays" );
		
		GameObject LoadProgress = GameObject.Find( "LoadIcon" );
		if (LoadProgress)
		{
			MeshRenderer 	meshRenderer 	= LoadProgress.GetComponent<MeshRenderer>();
			IconMat							= meshRenderer.material;
			if (GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_ChestBadge))
			{
				customDecal = LoadProgress.GetComponent<CustomTextureDecal>();
			}
			else
			{
				customDecal = null;
			}	
		}
		StartActivityIndicator();
	}

	/// <summary>
	/// Increments the shared counter and reports whether it has reached testvalue; because the
	/// counter keeps running, each stage after Settling waits five more Update calls, e.g. Settling
	/// fires on the 5th call and GarbageCollect on the 10th.
	/// </summary>
	bool	incCounter( int testvalue )
	{
		opCounter++ ;
		return opCounter >= testvalue; 		
	}

	void	UpdateIcon()
	{
		if ( IconVisible )
		{
			// Capping at 0.016 s and doubling gives at most 0.032 alpha per frame, so a fade from
			// 0 to 1 takes about 32 frames even after a long frame hitch.
			float timeStep = Mathf.Min( 0.016f, Time.unscaledDeltaTime );
			timeStep *= 2.0f;
			if (iconDirUp)
			{
				iconColour.a += timeStep;
				if (iconColour.a >= 1.0f )
				{
					iconDirUp = !iconDirUp;
				}
			}
			else
			{
				iconColour.a -= timeStep;
				if (iconColour.a <= 0.0f )
				{
					iconDirUp = !iconDirUp;
				}
			}
			
			// The rotation runs downward and is wrapped back into the 0 to 360 range.
			decalRot -= 60.0f * timeStep;
			if (decalRot < 0.0f)
			{
					decalRot += 360.0f;
			}
			if (GOLoadrays != null)
			{
				GOLoadrays.transform.Rotate(Vector3.forward, 17.188732f * timeStep, Space.World);
			}
			if ( customDecal )
			{
				customDecal.m_textureRot = decalRot;
				customDecal.RefreshCustomTexture(null);
			}
			else if (IconMat != null)
			{
				IconMat.SetColor( "_Color", iconColour );

				// Both angles are zero, so the vector written is (1, 0, -0, 1), an identity 2x2
				// rotation.
				float	sine	= Mathf.Sin( 0.0f );
				float	cosine	= Mathf.Cos( 0.0f );

				IconMat.SetVector("_MainTex_ST_R", new Vector4(cosine, sine,-sine,cosine) ); 
			}
		}
	}
	
	void	Update()
	{
		UpdateIcon();
		
		switch (stage)
		{
		case loadstage.Settling:
			if ( incCounter( 5 ) )
			{
				IconVisible = true;
				Starship.Log( "InterstitialSceneLoader.Update :UnloadUnusedAssets" );
				ShowProfileInfo();

				Resources.UnloadUnusedAssets();
				stage = loadstage.GarbageCollect;
			}
			break;
			
		case loadstage.GarbageCollect:
			if ( incCounter( 10 ) )
			{
				DestroyStaticInstances();
				Starship.Log( TimeStamp() + ": Garbage has been collected "  );
				stage = loadstage.OutputProfile;

			}
			break;

		case loadstage.OutputProfile:
			if ( incCounter( 15 ) )
			{
				Starship.Log( "InterstitialSceneLoader.Update 15" );	
				ShowProfileInfo();
				stage 										= loadstage.PreLoad;
			}
			break;
			
		case loadstage.PreLoad:
			if ( incCounter( 20 ) )
			{
				Starship.Log( "Load next scene : " + GameGlobals.Get().m_nextScene );

				stage 					= loadstage.StartLoading;
			}
			break;
			 
		// Retried on every frame until StartAsyncLoad returns true.
		case loadstage.StartLoading:
			Starship.Log( TimeStamp() + ": Load next scene : " + GameGlobals.Get().m_nextScene );
			if (LevelLoad.Instance.StartAsyncLoad( GameGlobals.Get().m_nextScene ))
			{
				Starship.Log( "Loading started "  );
				stage 								= loadstage.WaitingForLoadComplete;
			}
			break;
			
		case loadstage.WaitingForLoadComplete:
			if ( LevelLoad.Instance.LoadingReachedEnough())
			{
				Starship.Log( "LoadingReached90percent returned true....." );
				stage 		= loadstage.WaitingForSceneDestroy;
			}
			break;
			
		case loadstage.WaitingForSceneDestroy:
			if ( LevelLoad.Instance.LoadingCompleted() )
			{
				Starship.Log( "LoadingCompleted returned true....." );
				stage 		= loadstage.LoadingComplete;
				StopActivityIndicator();
			}
			break;

		// Runs for a single frame: hides the icon, activates the loaded scene and moves to Idle so
		// that activation is not repeated.
		case loadstage.LoadingComplete:
			Starship.Log( TimeStamp() + ": Loading completed : " );
			HideLoadIcon();
			LevelLoad.Instance.ActivateScene();
			stage 		= loadstage.Idle;
			break;
			
		case loadstage.Idle:
			break;
		}
	}
	
	
	void OnLevelWasLoaded( int level )
	{
		Starship.Log( TimeStamp() + ":InterstitialSceneLoader OnLevelWasLoaded "  );
		GameMetrics.Log( "Level finished Loading " );

		GC.Collect();
		ShowProfileInfo();
		
		// If the level arrives while still waiting for the load threshold, WaitingForSceneDestroy
		// is skipped and the next Update activates the scene.
		if ( stage == loadstage.WaitingForLoadComplete )
		{
			stage = loadstage.LoadingComplete;
			StopActivityIndicator();
		}
		
		iconColour.a = 0.0f;
		if (IconMat)
		{
			IconMat.SetColor( "_Color", iconColour );
		}
	}
}
