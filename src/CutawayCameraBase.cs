/*
 * Runs a timed reveal of a target object. StartCutAway must be called first to set the target and
 * arm three countdowns. Each CameraUpdate then ticks the countdowns and advances sequence time up
 * to the target's duration, after which it marks the cutaway finished and calls OnCutawayFinished.
 * When a countdown expires, it makes the target's children visible, enables their outlines or
 * fires the reveal particle effect. CancelCutaway fires whatever is still pending and finishes at
 * once.
 */
using UnityEngine;

public class CutawayCameraBase : CameraBase
{
	protected float m_cutawaySequenceTime;
	protected CameraCutTargetObj m_cutawayTarget;
	protected bool m_cutawayFinished;

	float m_makeVisibleTimer;
	float m_showHightlightTimer;
	float m_triggerParticleTimer;

	public virtual void StartCutAway(CameraCutTargetObj targetObject)
	{
		Starship.Assert(targetObject != null, "Cutaway camera has a null target!");
		m_cutawayTarget = targetObject;
		m_cutawaySequenceTime = 0;
		m_cutawayFinished = false;

		m_makeVisibleTimer = 0;
		m_showHightlightTimer = 0;
		m_triggerParticleTimer = 0;

		// The particle fires 0.8 s before visibility: a makeVisibleTime of 1.5 gives 0.7 s, and at
		// 0.8 or less it fires immediately. The 0.01 floor keeps the timer positive so it stays
		// armed.
		if (m_cutawayTarget.m_makeVisibleTime > 0.8f)
		{
			m_triggerParticleTimer = Mathf.Max(0.01f, m_cutawayTarget.m_makeVisibleTime - 0.8f);
		}
		else
		{
			TriggerParticle();
		}
	
		// A zero or negative time leaves that step unarmed, so the timers never fire it.
		m_makeVisibleTimer = m_cutawayTarget.m_makeVisibleTime;
		m_showHightlightTimer = m_cutawayTarget.m_activateHighlightTime;
	}

	void CheckTimers(bool forceTriggering)
	{
		// Each positive timer is reduced by the frame time and fires on the frame it reaches zero;
		// with forceTriggering, every timer still pending fires now.
		float dt = Time.deltaTime;
		if (m_makeVisibleTimer > 0)
		{
			m_makeVisibleTimer -= dt;
			if(m_makeVisibleTimer<=0 || forceTriggering)
			{
				MakeVisible();
			}
		}
		if (m_showHightlightTimer > 0)
		{
			m_showHightlightTimer -= dt;
			if(m_showHightlightTimer<=0 || forceTriggering)
			{
				ShowHighlight();
			}
		}
		if (m_triggerParticleTimer > 0)
		{
			m_triggerParticleTimer -= dt;
			if(m_triggerParticleTimer<=0 || forceTriggering)
			{
				TriggerParticle();
			}
		}
	}

	void TriggerParticle()
	{
		CraftMaterialSpawnManager.TriggetRevealEffect(m_cutawayTarget.gameObject);
	}

	public virtual void OnCutawayFinished()
	{
	}

	public virtual void CancelCutaway()
	{
		CheckTimers(true);
		m_cutawayFinished = true;
		OnCutawayFinished();
	}

	void MakeVisible()
	{
		MakeVisible(m_cutawayTarget);
	}

	void ShowHighlight()
	{
		ShowHighlight(m_cutawayTarget);
	}

	public float GetNormalisedTime()
	{
		if (m_cutawayTarget == null)
		{
			return 0;
		}
		// Example: 3 s into a 6 s cutaway gives 0.5; it returns 0 before any target is set.
		return Mathf.Clamp01(m_cutawaySequenceTime / m_cutawayTarget.m_cutawayDuration);
	}

	static void MakeVisible(CameraCutTargetObj target)
	{
		// The true argument includes inactive children, since hidden objects are what this step
		// reveals.
		foreach (CutawayMakeVisible cmv in target.gameObject.GetComponentsInChildren<CutawayMakeVisible>(true))
		{
			cmv.MakeVisible();
		}
	}

	static void ShowHighlight(CameraCutTargetObj target)
	{
		foreach (ObjectOutline oo in target.gameObject.GetComponentsInChildren<ObjectOutline>(true))
		{
			oo.EnableOutline = true;
		}
	}

	public override void CameraUpdate()
	{
		if (m_cutawayFinished)
		{
			return;
		}
		CheckTimers(false);
		m_cutawaySequenceTime += Time.deltaTime;
		// Time is capped at the duration so GetNormalisedTime ends at exactly 1.
		if (m_cutawaySequenceTime > m_cutawayTarget.m_cutawayDuration)
		{
			m_cutawaySequenceTime = m_cutawayTarget.m_cutawayDuration;
			m_cutawayFinished = true;
			OnCutawayFinished();
		}
	}

	public virtual bool CutawayIsFinished()
	{
		return m_cutawayFinished;
	}

	/// <summary>
	/// Reveals a target at once, without a camera or timers.
	/// </summary>
	public static void ForceVisibleImmediate(CameraCutTargetObj targetObj)
	{
		ShowHighlight(targetObj);
		MakeVisible(targetObj);
    }
}
