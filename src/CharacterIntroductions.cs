/*
 * Shows character intro overlays one at a time, picked by enemy name or by phase and wave, and
 * marks each one as shown so it plays only once. CheckEnemyType or ShowSpecificIntro arms a timer
 * through ShowIntro. Update waits out the delay, then calls StartIntro once bullet time is off,
 * the hero's missile camera isn't tracking and the HUD is active. StartIntro loads the prefab,
 * freezes time, plays a sound and swaps the camera vignette. The intro object calls HideIntro,
 * which destroys it, restores time and the vignette, and returns to Idle.
 */
using UnityEngine;


public class CharacterIntroductions : MonoBehaviour {

	public CharacterIntroductions.IntroData[]	m_IntroData;
	public	GameObject							m_IntroParent;
	public	Texture								m_Vignette;
	public	float								m_VignetteMul = 1.0f;


	// ----------------------------------------------------------------------

	[System.Serializable]
	public struct IntroData
	{
		public	string	IntroResourceName;
		public	string	BadGuyName;
		public	int		Phase;
		public	int		Wave;
		public	string	SoundEffect;
	} ;

	private enum State
	{
		Idle,
		StartShow,
		Visible,
	}


	private static CharacterIntroductions m_instance = null;
	
	/// <summary>
	/// Finds the scene's component lazily on first access and caches it until OnDestroy clears it.
	/// </summary>
	public static CharacterIntroductions Instance 
	{
		get 
		{	
			if (m_instance == null) 
			{
				m_instance = FindObjectOfType<CharacterIntroductions>();
			}
			return m_instance;
		}
	}

	private GameObject						m_Object ;
	private State							m_State ;
	private Texture							m_PrevVignette	;
	private	float							m_fTimer;
	private	int								m_nIntro;
	private bool							m_bSpecific = false;

	/// <summary>
	/// Holds one shown flag per intro index, with a fixed size of 12.
	/// </summary>
	private bool[]							m_bShownIntro = new bool[12];

	private	float							m_ShowDelay = 3.5f;

	// ----------------------------------------------------------------------

	private GameObject LoadIntro(int which)
	{
		if (this.m_IntroData.Length > which)
		{
			// Load it!
			string resource = this.m_IntroData[which].IntroResourceName;
			if (resource != string.Empty)
			{
				GameObject resourceObject = Resources.Load(resource) as GameObject;
				if (resourceObject)
				{
					GameObject intro = Instantiate (resourceObject,Vector3.zero, Quaternion.identity) as GameObject;
					if (intro)
					{
						// Passing false keeps the prefab's local layout, so the anchor settings
						// below make it fill the parent.
						intro.transform.SetParent (this.m_IntroParent.transform, false);
						intro.transform.position = Vector3.zero;


						// Stretch to fill parent.
						RectTransform rt = intro.GetComponent<RectTransform>();
						rt.anchoredPosition = Vector2.zero;
						rt.sizeDelta = Vector2.zero;
						rt.anchorMin = Vector2.zero;
						rt.anchorMax = Vector2.one;

						return intro;
					}
				}
				else
				{
					Starship.Log("Failed to load intro?");
				}

			}
		}
		Starship.Log("Intro out of range?");

		return null;
	}

	private void StartIntro()
	{

		// With the HUD phase at -1, only a ShowSpecificIntro request may still show an intro.
		if (HUDSettings.CurrentPhase == -1 && m_bSpecific == false)
		{
			m_State = State.Idle;
			return;
		}

		this.m_Object = LoadIntro(m_nIntro);
		if (this.m_Object)
		{
			// The intro is marked as shown only after its prefab loads and instantiates.
			m_bShownIntro[m_nIntro] = true;
			Animator animator = this.m_Object.GetComponent<Animator>();
			animator.Play("Show");

			CharacterIntro intro = this.m_Object.GetComponent<CharacterIntro>();
			intro.m_IntroHandler = this.gameObject.GetComponent<CharacterIntroductions>();

			this.m_Object.SetActive(true);
			// Time scale 0 freezes the game while the intro is up, and HideIntro sets it back to
			// 1.
			TimingManager.SetTimeScale(0,0);

			// play audio
			Singleton<SoundEffectManager>.Instance.PlayClip(m_IntroData[m_nIntro].SoundEffect, 1f, false, null, false);

			// vignette
			if (this.m_Vignette)
			{
				MyTonemap tonemap = Camera.main.GetComponent<MyTonemap>();
				if (tonemap)
				{
					// Keeps the current texture so HideIntro can put it back; the multiplier is
					// restored from originalVignetteMul, not from a saved copy.
					this.m_PrevVignette = tonemap.vignetteTexture;
					tonemap.vignetteTexture = this.m_Vignette;
					tonemap.vignetteMul = this.m_VignetteMul;
				}
			}
		}
	}

	public bool IsIdle 
	{
		get 
		{
			return m_State == State.Idle;
		}
	}

	public bool IsVisible 
	{
		get
		{
			return m_State == State.Visible;
		}
	}

	// Update is called once per frame
	private void Update () 
	{

		MissileCameraManager camera = Singleton<TheGame>.Instance.hero.GetHeroProjectileCombatController ().missileCameraManager;
		bool bIsHeroTracking = camera == null ? false : camera.IsTracking();

		// The timer grows in every state, and ShowIntro resets it to zero.
		this.m_fTimer += TimingManager.gameDeltaTime;
		switch (this.m_State)
		{
		case State.Idle:
		{
				break;
		}
		case State.StartShow:
			{
				float time = this.m_ShowDelay;
				// For example, CheckEnemyType with fDelay 1.5 sets the delay to 3.5, so the intro
				// waits until the timer passes 3.5 and the other conditions hold.
				if (this.m_fTimer > time 
				    && Singleton<BulletTimeEffects>.Instance.IsInBulletTime() == false 
				    && bIsHeroTracking == false
				    && HUDSettings.Instance.IsActive())
				{
					this.m_State = State.Visible;
					StartIntro();
				}
				break;
			}
		case State.Visible:
			{
				// Waiting for the object to call HideIntro();
				break;
			}
		
		}
    }

	private void ShowIntro(int which)
	{
		this.m_fTimer = 0f;
		this.m_nIntro = which;
		this.m_State = State.StartShow;
	}



	public void HideIntro()
	{
		if (this.m_Object)
		{
			this.m_Object.SetActive(false);
			Destroy(this.m_Object);
			this.m_Object = null;
			Resources.UnloadUnusedAssets();
			this.m_State = State.Idle;
			TimingManager.SetTimeScale(1,0);

			if (this.m_PrevVignette)
			{
				MyTonemap tonemap = Camera.main.GetComponent<MyTonemap>();
				if (tonemap)
				{
					tonemap.vignetteTexture = this.m_PrevVignette;
					tonemap.vignetteMul = tonemap.originalVignetteMul;
				}
			}


			m_bSpecific = false;

		}
	}

	public void ShowSpecificIntro(int nIntro)
	{
		// An already shown or out-of-range index does not arm a show, but the timer and the
		// specific flag are still set.
		if ( nIntro < this.m_IntroData.Length)
		{
			if ( !m_bShownIntro[nIntro] )
				ShowIntro(nIntro);
		}
		// With the timer already at the delay, the next frame's increment passes it, so the intro
		// shows as soon as the other conditions allow.
		m_fTimer = m_ShowDelay;
		m_bSpecific = true;
	}

	public bool CheckEnemyType(string name, float fDelay)
	{
		// The first unshown entry with a matching name wins; other entries with the same name wait
		// for later calls.
		for (var i = 0; i < this.m_IntroData.Length; i++)
		{
			if ( !m_bShownIntro[i] )
			{
				if (this.m_IntroData[i].BadGuyName == name)
				{
					this.m_ShowDelay = fDelay+2f;
					this.ShowIntro(i);
					return true;
				}
			}
		}
		return false;
	}
	public bool CheckEnemyType(int nPhase, int nWave, float fDelay)
	{
		for (var i = 0; i < this.m_IntroData.Length; i++)
		{
			if ( !m_bShownIntro[i] )
			{
				// Matches on both Phase and Wave; as with the name overload, the delay becomes
				// fDelay plus 2 seconds.
				if (this.m_IntroData[i].Phase == nPhase && nWave == this.m_IntroData[i].Wave)
				{
					this.m_ShowDelay = fDelay+2f;
					this.ShowIntro(i);
					return true;
				}
			}
		}
		return false;
	}

	private void OnDestroy()
	{		
		m_instance = null;
	}

}
