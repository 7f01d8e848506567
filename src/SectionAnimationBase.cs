/*
 * Runs a section driven by an Animator. BeginSection hides the game hero and remembers whether it
 * was active, then points a SlaveCam at the selected camera data. It moves the animator to a
 * random start transform or to the one nearest the hero, enables it and sends its callbacks to
 * this object. A named state is held at frame 0 for five updates and then replayed at normal
 * speed. While the section is active, each update copies m_hero onto the game hero. Animation
 * events and a double tap move on to the next section or Unity scene, and EndSection undoes the
 * setup.
 */
using UnityEngine;

public class SectionAnimationBase : SectionBase 
{
	/// <summary>
	/// OnAwake turns the animator off when this is set, so it cannot play before BeginSection
	/// enables it.
	/// </summary>
	public bool m_disableAnimOnAwake = true;
	
	public Animator m_anim;
	protected Animator anim => m_anim;
	
	public string m_animStateToPlay;
	public Transform[] m_animStartTransforms;
	private int m_reinitAnimCounter;
	private int m_animStartTransformIndex;
	
	public enum AnimTransformMode
	{
		ChooseRandomTransform,
		ChooseNearestTransform,
	};
	
	public AnimTransformMode m_animStartTransformMode;

	public bool m_destroyAnimWhenFinished;
	
	public int m_cameraIndex;
	
	[System.Serializable]
	public class CameraData
	{
		public Transform cameraPos;
		public Transform cameraZoom;
	}
	
	public CameraData[] m_cameraData;
	
	public Transform m_hero;
	/// <summary>
	/// Saved in BeginSection, so that EndSection restores the hero's earlier state instead of
	/// always enabling it.
	/// </summary>
	private bool heroIsActive;
	
	public bool HideGameHero = true;
	
	public GameObject m_HUD;
	
	public bool m_skippable;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		if (m_anim == null)
		{
			m_anim = GetComponent<Animator>();
		}
		
		if (m_anim != null && m_anim && m_disableAnimOnAwake)
		{
			m_anim.enabled = false;
		}
	}
	
	public void OnDisable()
	{
	}
	
	public virtual void SetHero(Transform hero)
	{
		m_hero = hero;
	}
	
	public override void BeginSection()
	{
		Starship.Log("***********************");
		Starship.Log("Switch to Section " + name);
		Starship.Log("***********************");
		
		if (HideGameHero)
		{
			heroIsActive = Singleton<TheGame>.Instance.hero.IsActive();
			Singleton<TheGame>.Instance.hero.Enable(false);
		}
		
		if (m_anim == null) { m_anim = GetComponent<Animator>(); }

		if (sectionCamera != null && sectionCamera is SlaveCam)
		{
			// An index at or past the end of m_cameraData leaves the camera targets unchanged.
			if (m_cameraIndex < m_cameraData.Length)
			{
				((SlaveCam)sectionCamera).master = m_cameraData[m_cameraIndex].cameraPos;
				((SlaveCam)sectionCamera).zoomTransform = m_cameraData[m_cameraIndex].cameraZoom;
			}
		}
		
		base.BeginSection();
		
		// Reset on every call; with no start transforms, the animator stays where it is.
		m_animStartTransformIndex = 0;
		if (m_anim != null)
		{
			if (m_animStartTransforms != null && m_animStartTransforms.Length > 0)
			{
				if (m_animStartTransformMode == AnimTransformMode.ChooseRandomTransform)
				{
					m_animStartTransformIndex = Random.Range(0, m_animStartTransforms.Length);
				}
				else
				{
					HeroControlScript hero = Singleton<TheGame>.Instance.hero;
					
					// Compares squared distances, and the strict less-than keeps the earlier of
					// two equal ones: for squared distances 9, 4 and 4, index 1 wins.
					float closestSqDist = float.MaxValue;
					for (int i = 0; i < m_animStartTransforms.Length; ++i)
					{
						Vector3 diff = m_animStartTransforms[i].position - hero.transform.position;
						float sqDist = diff.sqrMagnitude;
						if (sqDist < closestSqDist)
						{
							closestSqDist = sqDist;
							m_animStartTransformIndex = i;
						}
					}
				}
				
				Transform xform = m_animStartTransforms[m_animStartTransformIndex];
				m_anim.transform.position = xform.position;
				m_anim.transform.rotation = xform.rotation;
			}
			
			m_anim.enabled = true;
			
			// The redirector is added to the animator's object if missing and gets this object as
			// its receiver, which is how OnAnimationEvent here is reached.
			AnimationCallbackRedirector cbr = m_anim.gameObject.AddMissingComponent<AnimationCallbackRedirector>();
			if (cbr)
			{
				cbr.m_callbackReceiver = gameObject;
			}
			
			m_reinitAnimCounter = 0;
			if (m_animStateToPlay != null && m_animStateToPlay.Length > 0)
			{
				// The state starts at time 0 with speed 0, which holds it on its first frame; five
				// updates later OnUpdate replays it from 0 at speed 1 and calls AnimStarted.
				m_anim.Play(m_animStateToPlay, -1, 0f);
				m_anim.speed = 0f;
				m_reinitAnimCounter = 5;
			}
			
			if (m_HUD)
			{
				m_HUD.SetActive(false);
			}
		}
		else
		{
			// With no animator at all, the section is marked inactive right away.
			m_isActive = false;
		}
	}
	
	public override void EndSection()
	{
		if (HideGameHero)
		{
			Singleton<TheGame>.Instance.hero.Enable(heroIsActive);
		}
		
		m_isActive = false;
		
		if (m_anim != null)
		{
			m_anim.enabled = false;
			// The object is deactivated before any destroy; after m_anim is set to null, the next
			// BeginSection looks for an Animator on this object again.
			m_anim.gameObject.SetActive(false);
			if (m_destroyAnimWhenFinished)
			{
				Object.Destroy(m_anim.gameObject);
				m_anim = null;
			}
		}
		
		if (m_HUD)
		{
			m_HUD.SetActive(true);
		}
		
		base.EndSection();
	}
	
	protected void DoUpdateInternal()
	{
		// Only while active, with both an animator and an m_hero transform, does the game hero
		// follow m_hero each update.
		if (m_isActive && m_anim != null && m_hero != null)
		{
			Singleton<TheGame>.Instance.hero.SetTransform(m_hero);
		}
	}
	
	protected virtual void AnimStarted()
	{
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
		
		if (m_reinitAnimCounter > 0)
		{
			--m_reinitAnimCounter;
			if (m_reinitAnimCounter == 0)
			{
				m_anim.speed = 1f;
				m_anim.Play(m_animStateToPlay, -1, 0f);
				AnimStarted();
			}
		}

		DoUpdateInternal();
	}
	
	public override void HandleGesture(Gesture gesture)
	{
		// A double tap skips only when the section is skippable and not already fading. It picks
		// the next section, or else the Unity scene, or else it still calls
		// FadeAndGoToNextSection.
		if (m_skippable && !m_fadingToNextSection && gesture is TapGesture && (gesture as TapGesture).Taps == 2)
		{
			if (NextValidSection())
			{
				FadeAndGoToNextSection();
			}
			else if (nextUnityScene != LevelLoad.KnownScenes.None)
			{
				FadeAndLoadUnityScene();
			}
			else
			{
				FadeAndGoToNextSection();
			}
		}
		else
		{
			base.HandleGesture(gesture);
		}
	}
	
	public void OnAnimationEvent(string ev)
	{
		HandleAnimationEvent(ev);
	}
	
	public virtual void HandleAnimationEvent(string ev)
	{
		if (ev == "fade_section")
		{
			if (NextValidSection())
			{
				FadeAndGoToNextSection();
			}
			else if (nextUnityScene != LevelLoad.KnownScenes.None)
			{
				FadeAndLoadUnityScene();
			}
			else
			{
				FadeAndGoToNextSection();
			}
		}
		else if (ev == "end_section")
		{
			// kind of force going to the next section (if one exists), or loading the unity scene
			if (NextValidSection())
			{
				// Unlike fade_section there is no fade here: clearing m_isActive ends the section,
				// and the scene loads directly.
				m_isActive = false;
			}
			else if (nextUnityScene != LevelLoad.KnownScenes.None)
			{
				LoadNextUnityScene();
			}
			else
			{
				m_isActive = false;
			}
		}
		else if (ev.Length >= 4 && ev.Substring(0, 4) == "cam:")
		{
			string txt = ev.Substring(4);
			m_cameraIndex = int.Parse(txt);
			
			if (sectionCamera != null && sectionCamera is SlaveCam)
			{
				if (m_cameraIndex < m_cameraData.Length)
				{
					Starship.Log("SectionAnimationBase : new camera : index " + m_cameraIndex);
					((SlaveCam)sectionCamera).master = m_cameraData[m_cameraIndex].cameraPos;
					((SlaveCam)sectionCamera).zoomTransform = m_cameraData[m_cameraIndex].cameraZoom;
				}
			}
		}
	}
	
	public virtual void OnAnimationAudioEvent(string ev)
	{
		// Sends audio events along with the animator's object, so the sounds belong to it and not
		// to this section.
		Singleton<SoundEffectManager>.Instance.ProcessAnimationAudioEvent(ev, m_anim.gameObject);
	}
}
