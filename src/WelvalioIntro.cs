/*
 * Shows the Welvalio enemy intro after a delay: StartIntro starts a timer, Update loads the
 * IntroWelvalio prefab once the delay passes, and HideIntro tears it down. While it is up the game
 * is paused and the pause button hidden, and if a vignette texture is set the main camera's
 * vignette is swapped and later restored.
 */
using UnityEngine;

public class WelvalioIntro : MonoBehaviour {

	GameObject m_Object = null;
	public Texture m_Vignette;
	public float m_VignetteMul = 1.0f;
	Texture m_PrevVignette;

	public GameObject m_IntroParent;

	/// <summary>
	/// Instantiates the named prefab under m_IntroParent, stretched to fill it; returns null for an
	/// empty name or a missing resource.
	/// </summary>
	private GameObject LoadIntro(string strResourceName)
	{
		if(strResourceName != string.Empty)
		{
			GameObject resource = Resources.Load(strResourceName) as GameObject;
			
			if(resource)
			{
				GameObject go = Instantiate(resource, Vector3.zero, Quaternion.identity) as GameObject;
				
				if(go)
				{
					go.transform.SetParent(m_IntroParent.transform, false);
					go.transform.position = Vector3.zero;
					
					RectTransform trans = go.GetComponent<RectTransform>();
					trans.anchoredPosition = Vector2.zero;
					trans.sizeDelta = Vector2.zero;
					trans.anchorMin   = Vector2.zero;
					trans.anchorMax   = Vector2.one;
					
					return go;
				}
			}
			else
			{
				Starship.Log("Failed to load intro?");
			}
		}
		Starship.Log("Intro out of range?");
		return null;
	}

	void LoadAndRun()
	{
		m_Object = LoadIntro("IntroWelvalio");
		
		if(m_Object)
		{
			Animator ani = m_Object.GetComponent<Animator>();
			ani.Play("Show");

			CharacterIntroWelvalio introWelvalio = m_Object.GetComponent<CharacterIntroWelvalio>();
			introWelvalio.m_IntroHandler = gameObject.GetComponent<WelvalioIntro>();

			m_Object.SetActive(true);
			TimingManager.Pause();
			HUDSettings.Instance.HidePause();
			Singleton<SoundEffectManager>.Instance.PlayClip("enemy_intro_welvalio");
			m_Object.SetActive(true);

			if(m_Vignette)
			{
				MyTonemap tonemap = Camera.main.GetComponent<MyTonemap>();
				
				if(tonemap)
				{
					// The old texture is kept so HideIntro can put it back; vignetteMul is reset
					// to originalVignetteMul there.
					m_PrevVignette = tonemap.vignetteTexture;
					tonemap.vignetteTexture = m_Vignette;
					tonemap.vignetteMul = m_VignetteMul;
				}
			}
		}
	}

	private enum State
	{	
		Idle 		= 0,
		StartDelay	= 1,
		Visible 	= 2,
	}
	private State m_state = State.Idle;
	private float m_Timer;
	public float m_StartDelay = 2.0f;

	public void StartIntro()
	{
		m_Timer = 0;
		m_state = State.StartDelay;
	}

	void Update() 
	{
		// Counts game time; with m_StartDelay at 2, the intro loads on the first frame after the
		// timer exceeds 2 seconds.
		m_Timer += TimingManager.gameDeltaTime;
		
		switch(m_state)
		{
		case State.StartDelay:
		{
			if(m_Timer > m_StartDelay)
			{
				LoadAndRun();
				m_state = State.Visible;
			}
			
		}
		break;
		}
		
	}

	/// <summary>
	/// Does nothing unless an intro is loaded; otherwise destroys it, unpauses, restores the
	/// vignette if one was swapped, returns to Idle and shows the pause button.
	/// </summary>
	public void HideIntro()
	{
		if(m_Object)
		{
			m_Object.SetActive(false);
			Object.Destroy(m_Object);
			m_Object = null;
			Resources.UnloadUnusedAssets();
			TimingManager.UnPause();
			if(m_PrevVignette)
			{
				MyTonemap tonemap = Camera.main.GetComponent<MyTonemap>();
				
				if(tonemap)
				{
					tonemap.vignetteTexture = m_PrevVignette;
					tonemap.vignetteMul = tonemap.originalVignetteMul;
				}
			}

			m_state = State.Idle;

			HUDSettings.Instance.ShowPause();
		}
	}
}
