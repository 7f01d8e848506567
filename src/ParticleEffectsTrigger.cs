using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleEffectsTrigger : WorldTrigger
{
	[SerializeField]
	public EffectToTrigger[] m_effectsToTrigger = new EffectToTrigger[] { new EffectToTrigger() };
	
	/// <summary>
	/// List of the particle effects currently being triggered by this class
	/// </summary>
	private List<EffectToTrigger> m_activeEffects;

	//=========================================================================

	protected override void Awake()
	{
		base.Awake();

		m_color = Color.blue;

		m_activeEffects = new List<EffectToTrigger>();

		foreach (EffectToTrigger effect in m_effectsToTrigger)
		{
			// Emitter lists are created here and reused by every trigger.
			effect.m_emitters = new List<SoundEffectManager.Emitter>(effect.m_soundEffectsOnTrigger.Length);

			// If no effect location is specified, set it to the trigger's position
			if (effect.m_triggerLocation == null)
			{
				effect.m_triggerLocation = this.transform;
			}
		}
	}

	protected override void Update()
	{
		base.Update();

		// Stepping index back after RemoveAt keeps the next effect from being skipped.
		for (int index = 0; index < m_activeEffects.Count; index++)
		{
			EffectToTrigger effect = m_activeEffects[index];
	
			// Determines whether the effect is done playing
			if (effect.m_timer >= effect.m_initialDelay + effect.m_duration)
			{
				// Destroy the effect's instance
				if (effect.m_instance)
				{
					Destroy(effect.m_instance);
					effect.m_instance = null;
				}

				// Stop any playing sound effects
				foreach(SoundEffectManager.Emitter emitter in effect.m_emitters)
				{
					Singleton<SoundEffectManager>.Instance.StopClip(emitter, 0f);
				}

				// Remove the effect from the active list
				effect.m_emitters.Clear();
				m_activeEffects.RemoveAt(index);
				index--;
	
			}
			else
			{
				// If the particle effect is still active, increment its timer
				// and instantiate its instance if its past its initial delay
				if (effect.m_instance == null && effect.m_timer >= effect.m_initialDelay)
				{
					// The spawned instance is parented to the trigger location and follows it.
					effect.m_instance = Instantiate(effect.m_effectPrefab, effect.m_triggerLocation.position, effect.m_triggerLocation.rotation) as GameObject;
					effect.m_instance.transform.parent = effect.m_triggerLocation.transform;
					effect.m_instance.SetActive(true);
					effect.m_timer = effect.m_initialDelay;
					effect.m_emitters.Clear();

					// Play the effect's sound effects
					foreach (String sound in effect.m_soundEffectsOnTrigger)
					{
						SoundEffectManager.Emitter emitter = Singleton<SoundEffectManager>.Instance.ProcessAnimationAudioEvent(sound, effect.m_instance);
						effect.m_emitters.Add(emitter);
					}
				}

				// Increment the effect's timer
				effect.m_timer += TimingManager.gameDeltaTime;
			}
		}
	}

	/// <summary>
	/// Retriggering while an effect runs restarts its timer and keeps its instance; the sounds it
	/// already started are no longer stopped when it ends.
	/// </summary>
	protected override void Trigger()
	{
		base.Trigger();

		foreach (EffectToTrigger effect in m_effectsToTrigger)
		{
			if (effect.m_effectPrefab != null)
			{
				effect.m_timer = 0f;
				effect.m_emitters.Clear();
				if (!m_activeEffects.Contains(effect))
				{
					m_activeEffects.Add(effect);
				}
			}
		}
	}

	[Serializable]
	public class EffectToTrigger
	{
		public GameObject m_effectPrefab;
		public Transform m_triggerLocation;
		public float m_initialDelay;
		public float m_duration = 10;
		public string[] m_soundEffectsOnTrigger;

		[HideInInspector]
		public GameObject m_instance;

		[HideInInspector]
		public float m_timer;

		[HideInInspector]
		public List<SoundEffectManager.Emitter> m_emitters;
	}
}
