/*
 * Runs a queue of camera cutaways to target objects as a pushed section, through one static
 * instance set in OnAwake. ShowObject enqueues a target and, if no cutaway is running, calls
 * FadeAndPushSection on the current section with this one. BeginSection dequeues one target, and
 * when its cutaway finishes, OnUpdate re-enters this section while targets remain. A target's own
 * cutaway camera takes priority over the section camera; it is pushed when the section begins and
 * popped when it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TreehouseShowTargetObject : SectionBase
{
	private static TreehouseShowTargetObject m_instance;

	private bool m_isShowingCutaway;
	private CutawayCameraBase m_defaultCutawayCam;
	private CutawayCameraBase m_currentCutawayCam;
	private CameraCutTargetObj m_targetObject;
	private bool m_isEnding = false;
	private bool m_hasPushedCamera = false;

	private Queue<CameraCutTargetObj> m_targetObjectQueue = new Queue<CameraCutTargetObj>();

	protected override void OnAwake()
	{
		m_instance = this;
		m_defaultCutawayCam = sectionCamera as ObjectHighlightCam;
	}
	
	public static bool IsShowingCutaway
	{
		get
		{
			return m_instance ? m_instance.m_isShowingCutaway : false;
		}
	}

	public static void ShowObject(CameraCutTargetObj targetObject)
	{
		if (m_instance == null)
		{
			Starship.LogError("ShowObject called with no instance available");
			return;
		}
		
		Starship.Log("ShowObject - fading to cutaway camera");

		m_instance.m_targetObjectQueue.Enqueue(targetObject);

		// Targets queued while a cutaway runs are not pushed again; OnUpdate picks them up.
		if (!m_instance.m_isShowingCutaway)
		{
			m_instance.m_isShowingCutaway = true;

			Singleton<TheGame>.Instance.level.currentSection.FadeAndPushSection(m_instance);
		}
	}

	public override void BeginSection()
	{
		// Dequeues without checking, so entering the section relies on ShowObject having queued a
		// target.
		m_targetObject = m_targetObjectQueue.Dequeue();

		m_currentCutawayCam = m_defaultCutawayCam;
		if (m_targetObject.m_cutawayCamera != null)
		{
			m_currentCutawayCam = m_targetObject.m_cutawayCamera;
		}

		m_currentCutawayCam.StartCutAway(m_targetObject);

		base.BeginSection();

		if( m_currentCutawayCam != sectionCamera )
		{
			Singleton<CameraManager>.Instance.PushCamera(m_currentCutawayCam);
			m_hasPushedCamera = true;
		}
		else
		{
			m_hasPushedCamera = false;
		}

		m_isEnding = false;
	}
	
	public override void EndSection()
	{
		if (m_hasPushedCamera)
		{
			Singleton<CameraManager>.Instance.PopCamera();
		}

		Starship.Log("Show highlight section ending");

		base.EndSection();
	}

	public override void HandleGesture(Gesture gesture)
	{
		// A double or higher tap skips the running cutaway, unless the section is already fading
		// or ending.
		if (!m_fadingToNextSection
		    && gesture is TapGesture
		    && (gesture as TapGesture).Taps >= 2
		    && !m_isEnding
		    && m_currentCutawayCam != null
		    && !m_currentCutawayCam.CutawayIsFinished())
		{
			m_currentCutawayCam.CancelCutaway();
		}
	}

	protected override void OnUpdate ()
	{
		base.OnUpdate();

		if (!m_isEnding
		    && m_currentCutawayCam.CutawayIsFinished())
		{
			m_isEnding = true;
			Starship.Log("Fading out highligh section");

			if (m_targetObjectQueue.Count > 0)
			{
				// Setting nextSection to this makes the fade re-enter the section, and its
				// BeginSection takes the next target.
				nextSection = this;
			}
			else
			{
				m_isShowingCutaway = false;
				nextSection = null;
			}

			FadeAndGoToNextSection();
		}
	}

	/// <summary>
	/// Clears the static reference so ShowObject and IsShowingCutaway stop using this instance.
	/// </summary>
	public static void EndOfScene_Destroy()
	{
		Starship.Log("OutlineManager.EndOfScene_Destroy");
		m_instance = null;
	}
}
