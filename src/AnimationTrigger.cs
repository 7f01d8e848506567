/*
 * Plays configured Animator clips when the trigger fires and shuts them off again after a timed
 * duration. Awake hides the GameObject of every clip that has an animator. Trigger activates each
 * such animator, restarts its clip from normalized time zero, sends each of its sound effect names
 * as OnAnimationAudioEvent messages, and adds the clip to m_activeClips. Update advances each
 * active clip's timer with game time and deactivates the clip once the timer reaches its duration.
 * OnDisable deactivates everything still active.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class AnimationTrigger : WorldTrigger
{
	[Serializable]
	public class ClipToTrigger
	{
		public string m_clipName = "Default";
		public Animator m_animator;
		
		public string[] m_soundEffectsOnTrigger;

		/// <summary>
		/// Copied into m_duration on each trigger; it is the seconds of game time before the
		/// animator is stopped and hidden.
		/// </summary>
		public float m_customDuration = 10.0f;

		[HideInInspector]
		public float m_duration;
		
		[HideInInspector]
		public float m_timer;
	}
	
	private List<ClipToTrigger> m_activeClips;
	
	[SerializeField]
	public ClipToTrigger[] m_clipsToTrigger = new ClipToTrigger[] { new ClipToTrigger() };
	
	protected override void Awake()
	{
		base.Awake();
		
		m_color = Color.yellow;
		
		foreach(ClipToTrigger clip in m_clipsToTrigger)
		{
			if(clip.m_animator != null)
			{
				clip.m_animator.StopPlayback();
				clip.m_animator.gameObject.SetActive(false);
			}
		}

		m_activeClips = new List<ClipToTrigger>();
	}
	
	protected void OnDisable()
	{
		for(int i = 0; i < m_activeClips.Count; i++)
		{
			ClipToTrigger clip = m_activeClips[i];

			if(clip.m_animator == null)
			{
				continue;
			}

			clip.m_animator.StopPlayback();
			clip.m_animator.gameObject.SetActive(false);
		}

		m_activeClips.Clear();
	}
	
	protected override void Update()
	{
		base.Update();
		
		if(m_activeClips.Count > 0)
		{
			for(int i = 0; i < m_activeClips.Count; i++)
			{
				ClipToTrigger clip = m_activeClips[i];
				
				clip.m_timer += TimingManager.gameDeltaTime;
				
				if(clip.m_timer >= clip.m_duration)
				{
					clip.m_animator.StopPlayback();
					clip.m_animator.gameObject.SetActive(false);
					
					// Stepping i back makes sure the clip that shifts into this index is not
					// skipped.
					m_activeClips.RemoveAt(i);
					--i;
				}
			}
		}
	}
	
	protected override void Trigger()
	{
		base.Trigger();
		
		foreach(ClipToTrigger clip in m_clipsToTrigger)
		{		
			// Unity's boolean test skips clips whose animator is unassigned or destroyed, so only
			// clips with a live animator ever enter m_activeClips.
			if(clip.m_animator)
			{
				// Retriggering restarts a clip that is already active instead of adding it again.
				if(!m_activeClips.Contains(clip))
				{
					m_activeClips.Add(clip);
				}
				clip.m_timer = 0.0f;
				clip.m_animator.gameObject.SetActive(true);
				clip.m_animator.Play(clip.m_clipName, 0, 0.0f);

				foreach(string e in clip.m_soundEffectsOnTrigger)
				{
				    clip.m_animator.gameObject.SendMessage("OnAnimationAudioEvent", e);
				}
				
				clip.m_duration = clip.m_customDuration;
			}
		}
	}
}
