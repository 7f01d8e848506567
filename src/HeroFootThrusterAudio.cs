/*
 * Keeps a thruster sound going for hover and flight by alternating two emitters.
 * TriggerFlightSound switches to the other slot, stops what that slot held and plays a random clip
 * from the current mode's set. Update calls it again once the active emitter is half of
 * m_soundDuration in, so consecutive clips overlap. StartHovering and StartFlying change mode
 * through Stop and play a transition clip when coming from the other mode; flight can also delay
 * its loop with Invoke. Pause or ducked music drops both emitters without leaving the mode, so
 * playback restarts on the next unpaused Update.
 */
using UnityEngine;

public class HeroFootThrusterAudio : MonoBehaviour
{
	public string[] m_hoverSounds;
	public string[] m_flightSounds;

	public string[] m_hoverToFlightSounds;
	public string[] m_flightToHoverSounds;

	/// <summary>
	/// Two slots let a new clip start while the previous one is still playing; m_emitterIndex
	/// points at the newest one.
	/// </summary>
	private SoundEffectManager.Emitter[] m_emitters = new SoundEffectManager.Emitter[2];

	private float m_timer = 0.0f;
	
	public float m_soundDuration = 1.0f;

	public enum Mode
	{
		Stopped,
		Hovering,
		Flying
	}

	private Mode m_mode = Mode.Stopped;
	private int m_emitterIndex = 0;

	private bool m_waitingForJetFlightSounds = false;

	void Awake()
	{
	}

	void OnDisable()
	{
		Stop();
	}

	public bool IsStopped()
	{
		return (m_mode == Mode.Stopped);
	}

	public void Stop()
	{
		// Cancels a delayed start queued by StartFlying so it cannot fire after the stop.
		CancelInvoke("TriggerFlightSound");

		if (m_emitters[0] != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_emitters[0], 0.1f);
			m_emitters[0] = null;
		}
			
		if (m_emitters[1] != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_emitters[1], 0.1f);
			m_emitters[1] = null;
		}

		m_mode = Mode.Stopped;
		m_emitterIndex = 0;
	}

	public void StartHovering()
	{
		if (m_mode == Mode.Hovering)
			return;

		Mode prevMode = m_mode;

		// Stop resets m_mode to Stopped, which is why the previous mode is saved first and the new
		// mode is set afterwards.
		Stop();

		if (prevMode == Mode.Flying)
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_flightToHoverSounds, 1.0f, false, transform, true);
		}

		m_mode = Mode.Hovering;

		m_timer = 0.0f;

		m_waitingForJetFlightSounds = false;

		TriggerFlightSound();
	}

	public void StartFlying(float delayJetSounds = 0.8f)
	{
		if (m_mode == Mode.Flying)
			return;

		Mode prevMode = m_mode;

		Stop();

		if (prevMode == Mode.Hovering)
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_hoverToFlightSounds, 1.0f, false, transform, true);
		}

		m_mode = Mode.Flying;
		m_timer = 0.0f;

		// While waiting, m_waitingForJetFlightSounds keeps Update from starting the loop early;
		// TriggerFlightSound clears it when the Invoke fires.
		if (delayJetSounds > 0.0f)
		{
			m_waitingForJetFlightSounds = true;

			Invoke ("TriggerFlightSound", delayJetSounds);
		}
		else
		{
			TriggerFlightSound();
		}
	}

	public void Update()
	{
		if (m_mode == Mode.Stopped)
			return;

		if (TimingManager.IsPaused || TutorialMessage.musicDucked)
		{
			// The mode is kept, so once unpaused the null slot makes Update trigger a fresh clip.
			if (m_emitters[0] != null)
			{
				Singleton<SoundEffectManager>.Instance.StopClip(m_emitters[0], 0.1f);
				m_emitters[0] = null;
			}

			if (m_emitters[1] != null)
			{
				Singleton<SoundEffectManager>.Instance.StopClip(m_emitters[1], 0.1f);
				m_emitters[1] = null;
			}

			return;
		}

		if (m_mode == Mode.Hovering)
		{
			// When the mode has no clips nothing is triggered, so Update never hands
			// PlayRandomClip an empty set.
			if (m_hoverSounds == null || m_hoverSounds.Length < 1)
			{
				return;
			}
		}
		else
		{
			if (m_flightSounds == null || m_flightSounds.Length < 1)
			{
				return;
			}
		}

		if (m_waitingForJetFlightSounds)
		{
			return;
		}

		if (m_emitters[m_emitterIndex] == null)
		{
			TriggerFlightSound();
		}
		else
		{
			AudioSource source = m_emitters[m_emitterIndex].source;

			// Half the duration, in samples. With m_soundDuration 1.0 and a 44100 Hz clip, the
			// next clip starts at 22050 samples.
			float samples = m_soundDuration*0.5f*source.clip.frequency;

			if (source.timeSamples >= (int)samples)
			{
				TriggerFlightSound();
			}
		}
	}

	void TriggerFlightSound()
	{
		if (m_mode == Mode.Stopped)
		{
			return;
		}

		m_waitingForJetFlightSounds = false;

		// After Stop the index is 0, so the first clip goes into slot 1.
		m_emitterIndex = m_emitterIndex == 0? 1 : 0;

		if (m_emitters[m_emitterIndex] != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_emitters[m_emitterIndex], 0.1f);
		}

		if (m_mode == Mode.Hovering)
		{
			m_emitters[m_emitterIndex] = Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_hoverSounds, 1.0f, false, transform, true);
		}
		else
		{
			m_emitters[m_emitterIndex] = Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_flightSounds, 1.0f, false, transform, true);
		}

		// PlayRandomClip can return null, and the slot then stays empty until the next Update
		// retries.
		if (m_emitters[m_emitterIndex] != null)
		{
			m_emitters[m_emitterIndex].isLocked = true;
		}
	}
}
