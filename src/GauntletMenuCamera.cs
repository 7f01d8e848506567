/*
 * Drives the wrist camera for the gauntlet menu: StartTween takes the current pose and blends
 * toward endPosition and endRotation on real time, and IsIdle reports completion, which
 * GauntletMenu waits for.
 */
using UnityEngine;

public class GauntletMenuCamera : CameraBase 
{
	private enum State
	{
		Idle,
		Tween,
	};

	public AnimationCurve m_VelocityCurve;

	State					m_eState = State.Idle;

	Vector3					m_vStartPosition;
	Quaternion				m_vStartRotation;

	float					m_fTimer	= 0.0f;

	public void StartTween()
	{
		m_vStartPosition = currentPosition;
		m_vStartRotation = currentRotation;
		m_eState = State.Tween;
		m_fTimer = 0.0f;
	}

	// Use this for initialization
	public override void OnStart () {
		gameObject.SetActive(false); // only active while in use
		m_RealTimeClock = true;
		m_velocity = Vector3.zero;
	}

	public bool IsIdle
	{
		get
		{
			return m_eState == State.Idle;
		}
	}
	// Update is called once per frame
	public override void CameraUpdate () {
		m_fTimer += TimingManager.realDeltaTime;

		switch(m_eState)
		{
		case State.Idle:
			break;
		case State.Tween:
			if ( m_fTimer >= smoothTime )
			{
				currentPosition = endPosition;
				currentRotation = endRotation;
				m_eState = State.Idle;
			}
			else
			{
				float dt = TimingManager.realDeltaTime;

				// Position follows the velocity curve over normalized time, while rotation turns
				// at most smoothAngle degrees per second and may lag; once the timer reaches
				// smoothTime, both snap to the end pose.
				currentPosition = Vector3.Lerp( m_vStartPosition, endPosition, m_VelocityCurve.Evaluate( m_fTimer / smoothTime ) );
				float maxAngle = smoothAngle * dt;
				currentRotation = Quaternion.RotateTowards( currentRotation, endRotation, maxAngle );
			}
			break;
		}
	}

	public override void CameraMakeActive()
	{
	}

	public Quaternion GetRotation()
	{
		return currentRotation;
	}
}
