/*
 * Plays a cutscene animation, with an optional streamed audio clip kept in step with it. OnStart
 * caches every renderer under the animator, plus its CutsceneMeshInfo. BeginSection hides all of
 * those renderers, then re-enables only the mesh sets named in m_cutsceneMeshSetsToEnable and
 * applies their material swaps. AnimStarted starts the clip, OnUpdate seeks the audio to match the
 * animation time, and FadeAndGoToNextSection or EndSection stops it. Background music is stopped
 * and restarted when m_pauseBackgroundMusic is set.
 */
using UnityEngine;

public class CutsceneSection : SectionAnimationBase
{
	private Renderer[] m_allRenderers = null;
	private CutsceneMeshInfo m_meshInfo = null;
    public string[] m_cutsceneMeshSetsToEnable;

    //for audio sync
	protected SoundEffectManager.Emitter m_streamingSoundEmitter = null;
	/// <summary>
	/// Added to the animation time when computing the audio target: 64/480 is about 0.133 s.
	/// </summary>
	public float m_streamingAudioLatencyCompensation = 64.0f/480.0f;
	[System.Serializable]
	public class EntityMaterialSwap
	{
		public string m_meshSetName = null;
		public Material m_material = null;
		/// <summary>
		/// Index into the matching set's m_renderers; an out-of-range index or a null entry leaves
		/// the materials unchanged.
		/// </summary>
		public int m_targetRendererIndex;

	}
	public EntityMaterialSwap[] m_cutsceneEntityMaterialSwaps = null;

	public string m_streamingSoundId = null;
	protected bool m_autoStartSound = true;
	/// <summary>
	/// Becomes true once the audio is within 1/30 s of the animation, and resets on AnimStarted or
	/// when drift exceeds 0.1 s.
	/// </summary>
	protected bool m_synced = false;
	public bool m_pauseBackgroundMusic = false;
	override protected void OnAwake()
	{
		base.OnAwake();
	}

	override protected void OnStart()
	{
		base.OnStart();
		m_streamingSoundEmitter = null;
		if (m_anim != null)
		{
			m_allRenderers = m_anim.gameObject.GetComponentsInChildren<Renderer>(true);
            m_meshInfo = m_anim.gameObject.GetComponent<CutsceneMeshInfo>();

		}
	}

	override public void HandleAnimationEvent(string ev)
	{
		base.HandleAnimationEvent(ev);
	}

    public override void FadeAndGoToNextSection()
	{
		if (m_streamingSoundEmitter != null)
		{
			SoundEffectManager.Instance.StopClip(m_streamingSoundEmitter, 1.0f);
			m_streamingSoundEmitter = null;
		}

        base.FadeAndGoToNextSection();
	}

	override protected void OnUpdate()
	{
		base.OnUpdate();

		if (m_anim != null && m_streamingSoundEmitter != null)
		{
			AnimatorStateInfo animInfo = m_anim.GetCurrentAnimatorStateInfo(0);
			if (animInfo.length > 0.0f)
			{
				// For example, a 10 s state at normalizedTime 0.5 gives 5 s + 0.133 = 5.133 s.
				float audioTime = animInfo.length * animInfo.normalizedTime + m_streamingAudioLatencyCompensation;

				float syncDiff = m_streamingSoundEmitter.source.time - audioTime;
				if (!m_synced)
				{
					// Uses two thresholds: the audio is seeked while it is more than 1/30 s off,
					// and once synced it only seeks again past 0.1 s, which avoids a seek on every
					// frame.
					if (Mathf.Abs(syncDiff) > (1.0f/30.0f))
					{
	                    // Converts seconds to a sample index and truncates it: 5.133 s at 44100 Hz
	                    // gives sample 226365.
	                    float samples = (audioTime) * m_streamingSoundEmitter.source.clip.frequency;
	                    m_streamingSoundEmitter.source.timeSamples = (int)samples;
					}
					else
					{
						m_synced = true;
					}
				}
				else
				{
					if (Mathf.Abs(syncDiff) > 0.1f)
					{
						m_synced = false;
	                    float samples = (audioTime) * m_streamingSoundEmitter.source.clip.frequency;
	                    m_streamingSoundEmitter.source.timeSamples = (int)samples;
					}
				}
			}
		}
	}

	public override void BeginSection()
	{
		base.BeginSection();

		//first disable everything
		if (m_allRenderers != null)
		{
			// Hides every renderer and forces its foot shadow off, so only the chosen sets become
			// visible.
			foreach (Renderer r in m_allRenderers)
			{
				if (r == null) { continue; }
				r.enabled = false;
                FootShadowObj fs = r.GetComponent<FootShadowObj>();
                if (fs != null)
                    fs.ForceDisable(true);
			}
		}

		if (m_meshInfo != null)
		{
			foreach (CutsceneMeshInfo.MeshSet set in m_meshInfo.m_meshSets)
			{
				bool found = false;
				for (int i = 0; i < m_cutsceneMeshSetsToEnable.Length; ++i)
				{
					if (m_cutsceneMeshSetsToEnable[i] == set.m_name)
					{
						found = true;
						break;
					}
				}
				if (found)
				{
					for (int i = 0; i < set.m_renderers.Length; ++i)
					{
						Renderer r = set.m_renderers[i];
						if (r == null) { continue; }
						r.enabled = true;
                        FootShadowObj fs = r.GetComponent<FootShadowObj>();
                        if (fs != null)
                            fs.ForceDisable(false);
					}

					//swap materials if needed
					if (m_cutsceneEntityMaterialSwaps != null)
					{
						foreach (EntityMaterialSwap swap in m_cutsceneEntityMaterialSwaps)
						{
							if (swap.m_meshSetName == set.m_name)
							{
                                if (swap.m_targetRendererIndex >= 0 && swap.m_targetRendererIndex < set.m_renderers.Length && set.m_renderers[swap.m_targetRendererIndex] != null)
                                    set.m_renderers[swap.m_targetRendererIndex].sharedMaterial = swap.m_material;
								// Only the first swap entry whose name matches the set is applied.
								break;
							}
						}
					}
				}
			}
		}

		if (m_pauseBackgroundMusic)
		{
			MusicManager.Instance.Stop(0.5f);
		}
		// Dropped here so that OnUpdate does not sync a stale emitter; AnimStarted assigns the new
		// one.
		m_streamingSoundEmitter = null;
	}

	override protected void AnimStarted()
	{
		// An empty id skips the audio; the id must not be null.
		if (m_streamingSoundId.Length > 0 && m_autoStartSound)
		{
			m_streamingSoundEmitter = SoundEffectManager.Instance.PlayClip(m_streamingSoundId, 1.0f, false, null, false);
            if (m_streamingSoundEmitter != null)
            {
                m_streamingSoundEmitter.isLocked = true;
            }
        }
		m_synced = false;
	}

	public override void EndSection()
	{
		base.EndSection();
		if (m_streamingSoundEmitter != null)
		{
			// Uses a 0.1 s fade, shorter than the 1 s fade in FadeAndGoToNextSection.
			SoundEffectManager.Instance.StopClip(m_streamingSoundEmitter, 0.1f);
			m_streamingSoundEmitter = null;
		}
		if (m_pauseBackgroundMusic)
		{
			//restart background music
			MusicManager.Instance.PlayLast();
		}
	}
}
