/*
 * Plays groups of random sound effects from a child locator's position when the trigger fires,
 * each after its own delay and for its own length. Trigger stops anything still playing, resets
 * every entry's timer and makes all entries active. Update starts each sound once its timer passes
 * the delay, and later releases or stops it. TriggerExit stops only the entries flagged for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioTrigger : WorldTrigger
{
	[Serializable]
	public class SoundToTrigger
	{
		public string[] m_randomSoundIds;
		public float m_delay = 0.0f;
		/// <summary>
		/// A negative value lets the sound run until its source stops by itself; otherwise it is
		/// stopped m_delay + m_duration seconds after the trigger.
		/// </summary>
		public float m_duration = -1.0f;
		public bool m_loop = false;
		
		public bool m_stopOnTriggerExit = false;
		
		[HideInInspector]
		public float m_timer = 0.0f;
		
		[HideInInspector]
		public SoundEffectManager.Emitter m_emitter;
	}
	
	[SerializeField]	
	public SoundToTrigger[] m_soundsToTrigger = new SoundToTrigger[] { new SoundToTrigger() };
	public bool m_autoTriggerOnStart = false;

	List<SoundToTrigger> m_activeSounds = null;

	/// <summary>
	/// Transform of the first AudioTriggerLocator found on this object or its children; every sound
	/// is played from it.
	/// </summary>
	AudioTriggerLocator m_locator;
	
	protected override void Awake()
	{
		base.Awake();
		
		m_color = new Color(1.0f, 0.5f, 0.0f);

		m_activeSounds = new List<SoundToTrigger>();
		
		AudioTriggerLocator[] locators = GetComponentsInChildren<AudioTriggerLocator>();
		if(locators.Length > 0)
		{
			m_locator = locators[0];
		}
		else
		{
			Starship.LogError("AudioTrigger " + name + " has no AudioTriggerLocator as a child");
		}
	}

	protected override void Start()
	{
		base.Start();
		
		if(m_autoTriggerOnStart)
		{
			Trigger();
		}
	}
	
	protected override void Update()
	{
		base.Update();

		if(m_activeSounds.Count > 0)
		{
			for(int i = 0; i < m_activeSounds.Count; i++)
			{
				SoundToTrigger sound = m_activeSounds[i];

				// Taken before the timer advances, so the start branch runs on exactly one frame:
				// the one on which the timer crosses m_delay.
				bool isPlaying = sound.m_timer > sound.m_delay;

				sound.m_timer += TimingManager.gameDeltaTime;
				
				// Example: a delay of 0.5 and a duration of 2 start the clip when the timer passes
				// 0.5 and stop it once the timer reaches 2.5.
				if(isPlaying == false && sound.m_timer > sound.m_delay)
				{
					sound.m_emitter = Singleton<SoundEffectManager>.Instance.PlayRandomClip(sound.m_randomSoundIds, 1.0f, sound.m_loop, m_locator.transform, false);
					if(sound.m_emitter != null)
					{
						sound.m_emitter.isLocked = true;
					}
				}
				else if(sound.m_duration < 0.0f)
				{
					if(sound.m_emitter != null && sound.m_emitter.source != null && sound.m_emitter.source.isPlaying == false)
					{
						// The emitter is locked while this trigger holds it and unlocked before
						// the reference is dropped.
						sound.m_emitter.isLocked = false;
						sound.m_emitter = null;
						m_activeSounds.RemoveAt(i);
						--i;
					}
				}
				else if(sound.m_timer >= sound.m_delay + sound.m_duration)
				{
					if(sound.m_emitter != null)
					{
						Singleton<SoundEffectManager>.Instance.StopClip(sound.m_emitter, 0.0f);
						sound.m_emitter = null;
					}

					m_activeSounds.RemoveAt(i);
					--i;
				}
			}
		}
	}

	protected override void Trigger()
	{
		base.Trigger();

		m_activeSounds.Clear();
		foreach(SoundToTrigger sound in m_soundsToTrigger)
		{
			if(sound.m_emitter != null)
			{
				Singleton<SoundEffectManager>.Instance.StopClip(sound.m_emitter, 0.0f);
				sound.m_emitter = null;
			}

			sound.m_timer = 0.0f;
			m_activeSounds.Add(sound);
		}
	}

	protected override void TriggerExit()
	{
		base.TriggerExit();

		for(int i = 0; i < m_activeSounds.Count; i++)
		{
			SoundToTrigger sound = m_activeSounds[i];

			if(sound.m_stopOnTriggerExit)
			{
				if(sound.m_emitter != null)
				{
					Singleton<SoundEffectManager>.Instance.StopClip(sound.m_emitter, 0.0f);
					sound.m_emitter = null;
				}
				
				m_activeSounds.RemoveAt(i);
				--i;
			}			
		}
	}
}
