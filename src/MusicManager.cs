/*
 * Plays one music track at a time through the object's AudioSource, chosen by MusicID from the
 * m_audioClips table. Changing track while one is playing sets up a fade. Update lowers the old
 * track's volume over the fade time, then stops it and starts the queued clip, so two tracks never
 * overlap. Outside a fade, Update reapplies the clip volume times musicVolume every frame, so
 * volume changes take effect at once. The default track starts on the first Update rather than in
 * Start, and an earlier PlayClip or Stop cancels it.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(AudioSource))]
[Serializable]
public class MusicManager : Singleton<MusicManager>
{
	public enum MusicID
	{
		Treehouse,
		InGameArena,
		InGameFightBox,
		RailSection,
		BossSpectatorRail
	}

	public bool		m_playDefaultClipOnStart = true;

	private Clip	m_playingClip;
	
	[SerializeField]
	public Clip[]	m_audioClips;
	
	[SerializeField]
	public MusicID	m_defaultClipId;

	private AudioSource m_audioSource;

	private float	m_musicVolume = 1.0f;
	
	private bool	m_fadingOut;
	private float	m_fadeDuration;
	private float	m_fadeElapsed;
	private MusicID	m_queuedClipId;
	private MusicID	m_lastClip;
	private bool	m_hasPlayed = false;
	private bool	m_clipQueued = false;
	private bool	m_firstUpdate = true;
		
	public float musicVolume
	{
		get
		{
			return m_musicVolume;
		}

		set
		{
			// Clamped to 0..1; for example, 1.5 is stored as 1.
			m_musicVolume = Mathf.Clamp01(value);
		}
	}
	
	[Serializable]
	public class Clip
	{
		public MusicID		id;
		public AudioClip	clip;
		public float		m_volume = 0.65f;
		public bool			m_pausable = true;
	}
	
	/// <summary>
	/// Linear search that returns the first entry with the id, or null when none matches; callers
	/// then play nothing.
	/// </summary>
	private Clip FindClip(MusicID id)
	{
		foreach (Clip clip in m_audioClips)
		{
			if ( clip.id == id)
			{
				return clip;
			}
		}
			
		return null;
	}
		
	void Start()
	{
		m_audioSource = GetComponent<AudioSource>();
		
		m_firstUpdate = true;
	}
	
	private bool	m_resumeOnWake;
	
	public void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			m_resumeOnWake = false;
			
			if ( m_audioSource != null && m_audioSource.isPlaying)
			{
				m_audioSource.Pause();
				
				m_resumeOnWake = true;
			}
		}
		else
		{
			if (m_resumeOnWake)
			{
				m_resumeOnWake = false;
				
				// Only reached after the pause branch found a playing source, so m_audioSource is
				// set; playback resumes after a 0.2 s delay.
				m_audioSource.PlayDelayed(0.2f);
			}
		}
	}
	
	void Update()
	{
		// Deferred to the first Update, so Start has already fetched m_audioSource and a PlayClip
		// made before then can clear m_playDefaultClipOnStart.
		if (m_firstUpdate)
		{
			if (m_playDefaultClipOnStart == true)
			{
				PlayClip(m_defaultClipId, 0.5f);
			}
			
			m_firstUpdate = false;
		}
		
		// Currently doing a cross fade to other track ???
		if (m_fadingOut)
		{
			m_fadeElapsed += TimingManager.realDeltaTime;
			
			// Once the fade time is over, the old track is stopped. If no clip was queued, as
			// after a fading Stop, the source stays silent.
			if (m_fadeElapsed > m_fadeDuration)
			{
				// Steady state with the next music
				m_fadingOut = false;
				
				// Stop
				m_audioSource.Stop();
				
				if (m_clipQueued)
				{
					m_clipQueued = false;
					
					// Now we are faded out play the next track
					m_playingClip = FindClip(m_queuedClipId);
					
					// If the queued id has no entry or no AudioClip, the source simply stays
					// stopped.
					if ( m_playingClip != null && m_playingClip.clip != null)
					{
						m_audioSource.clip = m_playingClip.clip;
						
						m_audioSource.volume = m_playingClip.m_volume*m_musicVolume;
						
						// Unity's ignoreListenerPause keeps a non-pausable clip playing while the
						// AudioListener is paused.
						m_audioSource.ignoreListenerPause = (m_playingClip.m_pausable == false);
						
						m_audioSource.Play();
					}
				}
			}
			else
			{
				// Fade down old track
				float fFade = 1.0f - m_fadeElapsed/m_fadeDuration;
				
				// Fade level track and the track itself should be faded
				if (m_audioSource.isPlaying && m_playingClip != null)
				{
					// Example: with a 0.5 s fade and 0.25 s elapsed, fFade is 0.5, so the track
					// plays at half its normal volume.
					m_audioSource.volume = m_musicVolume*m_playingClip.m_volume*fFade;
				}
			}
		}
		else
		{
			if (m_audioSource.isPlaying && m_playingClip != null)
			{
				m_audioSource.volume = m_musicVolume*m_playingClip.m_volume;
			}
		}
	}
		
	public void Stop(float fadeTime = 0.5f)
	{
		// Clearing this keeps the default track from starting later if Stop is called before the
		// first Update.
		m_firstUpdate = false;
		
		// Nothing happens when the source is silent. A Stop during a fade restarts the fade from
		// full volume and drops any queued clip.
		if (m_audioSource.clip != null && m_audioSource.isPlaying)
		{
			if (fadeTime > 0.0f)
			{
				// Fade out !!! Don't need to worry about which track the other component is
				// playing !!! It will get default on an attempt to trigger the other track.
				m_fadingOut = true;
				
				m_fadeDuration = fadeTime;
				
				m_fadeElapsed = 0.0f;
				
				m_clipQueued = false;
			}
			else
			{
				m_fadingOut = false;
				m_clipQueued = false;
				m_audioSource.Stop();
			}
		}
	}
	
	public void PlayLast()
	{
		// Falls back to the default track until some PlayClip has run.
		if (m_hasPlayed)
		{
			PlayClip(m_lastClip, 0.5f);
		}
		else
		{
			PlayDefault();
		}
	}
		
	public void PlayDefault()
	{
		PlayClip(m_defaultClipId, 0.5f);
	}
		
	public void PlayClip(MusicID clipID, float fadePreviousClipTime = 0.5f)
	{
		if (m_audioSource.clip != null && m_audioSource.isPlaying)
		{
			// With a clip playing, the new one is only queued; m_lastClip and m_hasPlayed are
			// updated now, though playback starts when the fade ends. A call during a fade
			// restarts the fade and replaces the queued id.
			if (fadePreviousClipTime > 0.0f)
			{
				m_fadingOut = true;
				
				m_fadeDuration = fadePreviousClipTime;
				
				m_fadeElapsed = 0.0f;
				
				m_queuedClipId = clipID;
				
				m_lastClip = clipID;
				m_hasPlayed = true;
				
				m_clipQueued = true;
				
				return;
			}
			else
			{
				// Stop!!
				m_fadingOut = false;
				m_clipQueued = false;
				m_audioSource.Stop();
			}
		}
		
		// Reached only when nothing was playing or the old track was cut without a fade. Clearing
		// this flag keeps the first Update from replacing this clip with the default.
		m_playDefaultClipOnStart = false;
		
		m_playingClip = FindClip(clipID);
		
		m_hasPlayed = true;
		// The id is recorded even when it has no clip, so PlayLast can retry an id that plays
		// nothing.
		m_lastClip = clipID;
		
		// Play it !!!
		if (m_playingClip != null && m_playingClip.clip != null)
		{
			m_audioSource.clip = m_playingClip.clip;
			
			m_audioSource.volume = m_playingClip.m_volume*m_musicVolume;
			
			m_audioSource.ignoreListenerPause = (m_playingClip.m_pausable == false);
			
			m_audioSource.Play();
		}
	}
}
