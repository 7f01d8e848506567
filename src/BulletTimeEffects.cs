/*
 * Blends a slow-motion look in and out. EnterBulletTime and ExitBulletTime only set a target flag
 * and arm m_needUpdate. Update then moves m_bulletTimeAmount between 0 and 1 each frame and lerps
 * the tonemap settings and the low-pass audio filters by that amount. Update does nothing once the
 * amount reaches the end that matches the flag, so it costs nothing between transitions. Entering
 * also starts two locked sound emitters, which exiting stops and drops.
 */
using System;

using ArabicSupport;


using UnityEngine;

public class BulletTimeEffects : Singleton<BulletTimeEffects> {

	private bool m_inBulletTime;
	private bool m_needUpdate;
	/// <summary>
	/// Blend factor from 0 (normal look) to 1 (full bullet-time look), shared by every lerp in
	/// Update.
	/// </summary>
	private float m_bulletTimeAmount;
	private bool m_doAudio = true;
	/// <summary>
	/// Seconds of TimingManager.realDeltaTime for a full ramp: at 1.0, a frame of 0.016 moves the
	/// amount by 0.016, so about 60 frames.
	/// </summary>
	private float m_bulletTimeChangeTime = 1.0f;
	public float m_bulletTimeVignettePower;
	public float m_bulletTimeVignetteMul;

	private SoundEffectManager.Emitter m_sound1;
	private SoundEffectManager.Emitter m_sound2;

	[Serializable]
	public class FilterData {
		
		public AudioLowPassFilter m_lowPassAudioFilter;
		public float m_lowPassCutoffTarget = 600;

	}

	public MyTonemap m_postFx;
	public float m_bulletTimeSaturation = 1.0f;
	public float m_bulletTimeLumMul = 0.2f;
	public Color m_bulletTimeTintColour = Color.white;

	public FilterData[] m_filterData = new FilterData[0];

	/// <summary>
	/// Cutoff used at amount 0 or with audio off; each filter is lerped from here toward its own
	/// target.
	/// </summary>
	private float m_lowPassCutoffDisabled = 22000;

	void Update () {


		if (!m_needUpdate) {return;}
		
		if (m_inBulletTime) {
			
			m_bulletTimeAmount += (TimingManager.realDeltaTime / m_bulletTimeChangeTime);
			if (m_bulletTimeAmount > 1.0f) {m_bulletTimeAmount = 1.0f;}
			
		} else {
			m_bulletTimeAmount -= (TimingManager.realDeltaTime / m_bulletTimeChangeTime);
			if (m_bulletTimeAmount < 0.0f) {m_bulletTimeAmount = 0.0f;}
		}
		
		m_postFx.Saturation = Mathf.Lerp(m_postFx.originalSaturation,m_bulletTimeSaturation,m_bulletTimeAmount);
		m_postFx.lumMul = Mathf.Lerp(m_postFx.originalLumMul,m_bulletTimeLumMul,m_bulletTimeAmount);
		m_postFx.vignetteMul = Mathf.Lerp(m_postFx.originalVignetteMul,m_bulletTimeVignetteMul,m_bulletTimeAmount);
		m_postFx.tintColor = Color.Lerp(m_postFx.originalTintColor,m_bulletTimeTintColour,m_bulletTimeAmount);
		
		foreach(FilterData fx in m_filterData) {
			if (fx.m_lowPassAudioFilter != null) {
				// Filters run only while some bullet time remains and audio was requested on
				// entry; at amount 0 they are switched off.
				if (m_bulletTimeAmount > 0 && m_doAudio) {
					fx.m_lowPassAudioFilter.enabled = true;
				} else {
					fx.m_lowPassAudioFilter.enabled = false;
				}
				
				// Example: a target of 600 at amount 0.5 gives 22000 + (600 - 22000) * 0.5 =
				// 11300.
				fx.m_lowPassAudioFilter.cutoffFrequency = m_doAudio ? Mathf.Lerp(m_lowPassCutoffDisabled,fx.m_lowPassCutoffTarget,m_bulletTimeAmount) : m_lowPassCutoffDisabled;
			}
		}
		
		
		
		// Stop updating once the amount has reached the end matching the current flag; the next
		// Enter or Exit re-arms it.
		if (m_inBulletTime == false && m_bulletTimeAmount <= 0f) {
			m_needUpdate = false;
		} else if (m_inBulletTime == true && m_bulletTimeAmount >= 1f) {
			m_needUpdate = false;
		}
	}
	
	public void EnterBulletTime(bool doAudio = true) {
		
		if (m_inBulletTime == true) {return;}
		// Without a tonemap, entry is refused and no flag changes.
		if (m_postFx == null) {return;}
		
		m_inBulletTime = true;
		m_needUpdate = true;
		
		// Kept for the whole episode; Update also reads it during the fade-out after exit.
		m_doAudio = doAudio;
		
		if (m_doAudio) {
			m_sound1 = Singleton<SoundEffectManager>.instance.PlayClip("bullet_time_start");
			// stay on for duration ( HACK )
			if (m_sound1 != null) {
				m_sound1.isLocked = true;
			}
			m_sound2 = Singleton<SoundEffectManager>.instance.PlayClip("bullet_time_loop",1.0f,true);
			// stay on for duration ( HACK )
			if (m_sound2 != null) {
				m_sound2.isLocked = true;
			}
		}
		
		
	}
	
	public bool IsInBulletTime() {
		return m_inBulletTime;
	}
	
	public void ExitBulletTime() {
		if (m_inBulletTime == false) {return;	}
		
		if (m_sound1 != null) {
			Singleton<SoundEffectManager>.instance.StopClip(m_sound1,0.25f);
			m_sound1 = null;
			
		}
		
		if (m_sound2 != null) {
			Singleton<SoundEffectManager>.instance.StopClip(m_sound2,0.75f);
			m_sound2 = null;
		}
		
		
		
		// Re-arms Update so the amount ramps back to 0 and the filters end up switched off.
		m_needUpdate = true;
		m_inBulletTime = false;
	}
}
