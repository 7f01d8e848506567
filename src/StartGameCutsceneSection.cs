/*
 * Reacts to named animation events fired by the intro cutscene. A fullscreen play-cloud event
 * expands the thought bubble and starts a per-frame saturation ramp. Other events despawn the
 * player or start both foot thrusters, and anything unrecognised goes to the base class.
 * BeginSection clears the ramp flag and the lock timer. OnUpdate raises saturation and, once the
 * one-second lock runs out, calls GoFullscreen a second time with 0.
 */
using UnityEngine;

/// <summary>
/// Implements the animation events necessary for the intro cutscene.
/// </summary>
public class StartGameCutsceneSection : TreehouseSectionAnimationBase
{
	public ThoughtBubbleTouchControls m_thoughtBubble;
	public MyTonemap m_tonemap;
	public HeroFootThruster m_leftFootThruster;
	public HeroFootThruster m_rightFootThruster;

	private bool m_doTonemapSaturate = false;

	// hack: hit it again if we start before the cloud has animated.
	private float m_fullscreenThoughtBubbleLockTimer = 0f;


	public override void HandleAnimationEvent(string ev)
	{
		Starship.Log("StartGameCutsceneSection anim event : " + ev);

		switch (ev)
		{
		case "fullscreen_playcloud":
			m_thoughtBubble.GoFullscreen(0.993f);	// 0.993
			// Arms a one-second countdown; when it expires, OnUpdate issues a second
			// GoFullscreen(0f) call.
			m_fullscreenThoughtBubbleLockTimer = 1f;
			m_doTonemapSaturate = true;
			break;

		case "despawn_player":
			SpawnEffect despawnEffects = anim.GetComponent<SpawnEffect>();
			if (despawnEffects)
			{
				// The static flag is set before Despawn is called on the animated object's
				// SpawnEffect.
				SpawnEffect.doSpawnEffects = true;
				despawnEffects.Despawn(false);
			}
			break;

		case "thrusters_start":
			if (m_leftFootThruster)
			{
				m_leftFootThruster.ActivateThruster(true);
			}
			if (m_rightFootThruster)
			{
				m_rightFootThruster.ActivateThruster(true);
			}
			break;

		default:
			base.HandleAnimationEvent(ev);
			break;
		}
	}

	public override void BeginSection() 
	{
		m_fullscreenThoughtBubbleLockTimer = 0f;
		m_doTonemapSaturate = false;

		base.BeginSection();
	}



	protected override void OnUpdate()
	{
		if (m_doTonemapSaturate)
		{
			// Saturation climbs by one unit per second of game time and is capped at 1, so from 0
			// it is full after one second. It keeps being clamped every frame until BeginSection
			// clears the flag.
			m_tonemap.Saturation = Mathf.Min(m_tonemap.Saturation + Time.deltaTime, 1f);
		}

		if (m_fullscreenThoughtBubbleLockTimer > 0f)
		{
			// The lock counts down with TimingManager.realDeltaTime, whereas the saturation ramp
			// above uses Time.deltaTime.
			m_fullscreenThoughtBubbleLockTimer -= TimingManager.realDeltaTime;
			if (m_fullscreenThoughtBubbleLockTimer <= 0f)
			{
				m_fullscreenThoughtBubbleLockTimer = 0f;
				m_thoughtBubble.GoFullscreen(0f);
			}
		}

		base.OnUpdate();
	}
}
