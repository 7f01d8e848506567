/*
 * Drives a flying enemy that follows a spline while facing a focus target, and dies when it gets
 * close to the hero, touches environment geometry or takes lethal projectile damage. OnUpdate
 * checks the distance to the hero and times out the popped remains. OnLateUpdate feeds a smoothed
 * local-space velocity into the animator's direction parameters. Die kills health and fires the
 * Die trigger, and the animator's "explode" event then swaps in the popped mesh, releases orbs,
 * spawns effects and frees the simple rigidbodies. Reset undoes that swap so the object can be
 * reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class AerialBadGuy : BadGuy
{
	// cache pre-popped things for faster popping
	SkinnedMeshRenderer[] m_allSkinnedRenderers = null;
	/// <summary>
	/// Hidden on awake and on reset and shown only by the "explode" event; the popped phase and its
	/// destroy timer start only when this is assigned.
	/// </summary>
	public SkinnedMeshRenderer m_poppedMeshRenderer = null;
	/// <summary>
	/// Taken from the effects pool on explode only when medium particles are enabled, parented to
	/// this enemy and returned after 2.5 seconds.
	/// </summary>
	public GameObject m_popEffectsPrefab = null;

	/// <summary>
	/// Read in OnLateUpdate; relative mode takes effect only when a focus target is also set,
	/// otherwise the raw tracked velocity is used.
	/// </summary>
	public bool useRelativeVelocity { set { m_useRelativeVelocity = value; } }

	// used in following spline
	AnimationCurve m_splineSpeedMultCurve = null;
	float m_splineSpeedMultCurveTime = 0;
	float m_splineSpeed = 1f;
	/// <summary>
	/// Distance travelled along the spline. It starts at 0 going forwards or at the spline length
	/// going backwards, and is divided by the length to get a fraction.
	/// </summary>
	float m_splineDistOffset = 0;
	GameObject m_focusTarget = null;
	Vector3 m_lastFocusPos;

	/// <summary>
	/// Low-pass filtered local-space velocity with each component kept within ±1; cleared on awake
	/// and reset so a reused enemy starts from rest.
	/// </summary>
	Vector3 m_smoothedAnimVel;

	VelocityTracker m_velTracker;

	SoundEffectManager.Emitter m_travelSfx;

	/// <summary>
	/// Animator parameter hashes, filled in OnAwake.
	/// </summary>
	[System.NonSerialized]
	int animId_float_dir_lr;
	[System.NonSerialized]
	int animId_float_dir_ud;
	[System.NonSerialized]
	int animId_float_dir_bf;
	[System.NonSerialized]
	int animId_float_blend_hv;
	[System.NonSerialized]
	int animId_RandomReactionBlend;
	[System.NonSerialized]
	int animId_BeginShotReaction;
	[System.NonSerialized]
	int animId_Die;

	protected override void OnAwake()
	{
		base.OnAwake();
		m_snapToFloor = false;
		m_smoothedAnimVel = Vector3.zero;

		// Inactive children are included so the popped swap hides every skinned renderer, not only
		// the active ones.
		m_allSkinnedRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		if (m_poppedMeshRenderer != null)
		{
			m_poppedMeshRenderer.enabled = false;
		}
		m_velTracker = GetComponent<VelocityTracker>();

		animId_float_dir_lr = Animator.StringToHash("float_dir_lr");
		animId_float_dir_ud = Animator.StringToHash("float_dir_ud");
		animId_float_dir_bf = Animator.StringToHash("float_dir_bf");
		animId_float_blend_hv = Animator.StringToHash("float_blend_hv");
		animId_RandomReactionBlend = Animator.StringToHash("RandomReactionBlend");
		animId_BeginShotReaction = Animator.StringToHash("BeginShotReaction");
		animId_Die = Animator.StringToHash("Die");
	}

	protected override void Reset()
	{
		base.Reset();
		m_snapToFloor = false;
		m_smoothedAnimVel = Vector3.zero;
		if (m_poppedMeshRenderer != null)
		{
			m_poppedMeshRenderer.enabled = false;
		}
		// Reverses the explode event: the full body is visible again, the popped phase is cleared,
		// and the simple rigidbodies become kinematic and gravity-free again.
		if (m_allSkinnedRenderers != null)
		{
			for (int i = 0; i < m_allSkinnedRenderers.Length; ++i)
			{
				m_allSkinnedRenderers[i].enabled = true;
			}
		}
		m_popped = false;
		m_poppedCollided = false;

		Rigidbody[] simpleBodies = m_physics.GetSimplePhysicsRigidbodies();
		if (simpleBodies != null)
		{
			foreach (Rigidbody rigID in simpleBodies)
			{
				rigID.isKinematic = true;
				rigID.useGravity = false;
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Looping hover sound attached to this transform, kept until Die or OnDisable stops it.
		m_travelSfx = Singleton<SoundEffectManager>.Instance.PlayClip("gubble_hover",1f,true,transform,true);
		if (m_travelSfx != null) { m_travelSfx.isLocked = true; }
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (m_travelSfx != null) {
			Singleton<SoundEffectManager>.Instance.StopClip(m_travelSfx, 0);
			m_travelSfx = null;
		}
	}

	void OnCollisionEnter(Collision collision) {
		// While dead, a contact counts only after the first 0.1 seconds of the popped phase, and a
		// counted contact cuts the lifetime of the remains to 1.5 seconds in OnUpdate.
		if (m_health && m_health.isDead) {
			// do not hit the walls while dying, or it will weird out the mesh gibs
			if (m_poppedDuration > .1f) {
				m_poppedCollided = true;
			}
			return;
		}
		foreach (ContactPoint contact in collision.contacts) {
			Collider other = contact.otherCollider;
			SfAttributes sfa = other.GetComponentInParent<SfAttributes>();
			if (sfa != null) {
				// Only environment objects are lethal; contacts with anything else, or with no
				// attributes, are ignored.
				if (sfa.SF_ObjectType == SfAttributes.ObjectType.StaticEnvironment ||
				     sfa.SF_ObjectType == SfAttributes.ObjectType.DynamicEnvironment ) {
					// hit a wall, explode.
					if (m_health && !m_health.isDead) {
						Singleton<TheGame>.Instance.hero.KilledBadGuy();
						Die(Vector3.zero);
					}
					// stop checking collisions
					break;
				}
			}
		}
	}

	bool m_useRelativeVelocity = false;

	protected override void OnUpdate()
	{
		if (!m_health || !m_health.isDead) {
			// Compared squared to avoid a square root: 1.25 squared is 1.5625, so a hero 1.2 units
			// away (1.44) triggers the explosion and one 1.3 units away (1.69) does not.
			Vector3 vDelta = Singleton<TheGame>.Instance.hero.transform.position - GetTransform().position;
			if (vDelta.sqrMagnitude < ( 1.25f * 1.25f )) 
			{ // if hero is within sphere of radius 1.25, then explode.
				Die(m_velTracker.velocity);
				Singleton<TheGame>.Instance.hero.HandleImpact(gameObject,true);
			}
		}

		// accounting for popped mode.
		if (m_popped && !IsDestroying())
		{
			// Remains are destroyed 1.5 seconds after popping if they have hit something,
			// otherwise after 8 seconds.
			m_poppedDuration += TimingManager.gameDeltaTime;
			if (m_poppedCollided && m_poppedDuration > 1.5f)
			{
				DestroyCharacter(0f);
			} else if (m_poppedDuration > 8f)
			{
				DestroyCharacter(0f);
			}
		}
		base.OnUpdate();
	}

	protected override void OnLateUpdate()
	{
		base.OnLateUpdate();
		// Skipped while game time is paused, which also avoids dividing by a zero delta below.
		if (TimingManager.gameDeltaTime > 0)
		{
			Vector3 v;
			// this is used by aerial2 to offset the sway force with the
			// target motion.
			if (m_focusTarget != null && m_useRelativeVelocity)
			{
				Vector3 focusNow = m_focusTarget.transform.position;
				Vector3 focusVel = m_velTracker.velocity;
				Vector3 focusDelta = (focusNow - m_lastFocusPos);
				// Own tracked velocity minus the focus target's displacement per second, so a
				// target moving alongside the enemy at the same velocity gives zero and the flight
				// pose stays neutral.
				v = (focusVel - focusDelta / TimingManager.gameDeltaTime);
				m_lastFocusPos = focusNow;
			}
			else
			{
				v = m_velTracker.velocity;
			}
			UpdateFlightAnimationFromVelocity(v);
		}
	}

	public void Die(Vector3 deathVelocity)
	{
		if (m_health)
		{
			m_health.KillMeQuick();
		}
		if (m_travelSfx != null) {
			Singleton<SoundEffectManager>.Instance.StopClip(m_travelSfx,0f);
			m_travelSfx = null;
		}

		// Clears any pending flinch trigger so the shot reaction cannot play over the death
		// animation.
		m_animator.ResetTrigger(animId_BeginShotReaction);
		m_animator.SetTrigger(animId_Die);
		// Leaves the live list as soon as it dies, while its remains may still exist for several
		// seconds.
		LiveEnemies.Remove(gameObject);
	}

	bool m_popped = false;
	bool m_poppedCollided = false;
	float m_poppedDuration = 0;
	protected override void HandleAnimationEvent(string ev)
	{
		switch (ev)
		{
			case "explode":
				{
					// Orbs drop at the current position; the body swap and the popped timer happen
					// only when a popped mesh is assigned.
					Singleton<OrbManager>.Instance.ReleaseTheOrbs(gameObject.transform.position, m_numberOfOrbsHeld, 0f);
					if (m_poppedMeshRenderer != null)
					{
						if (m_allSkinnedRenderers != null)
						{
							for (int i = 0; i < m_allSkinnedRenderers.Length; ++i)
							{
								m_allSkinnedRenderers[i].enabled = false;
							}
						}
						m_poppedMeshRenderer.enabled = true;
						m_popped = true;
						m_poppedCollided = false;
						m_poppedDuration = 0;
					}
					if (m_popEffectsPrefab != null)
					{
						if (QualityDetection.enableMediumParticles)
						{
							if (Singleton<EffectsPrefabPool>.Exists())
							{
								GameObject pEffInstance = Singleton<EffectsPrefabPool>.Instance.GetInstance(m_popEffectsPrefab.gameObject);
								pEffInstance.transform.position = this.transform.position;
								pEffInstance.transform.rotation = this.transform.rotation;
								pEffInstance.transform.parent = this.transform;		// match orientation and parenting with enemy
								Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(pEffInstance, 2.5f);
							}
						}
					}
					
					// The rigidbodies are released to physics from zero velocity with a random
					// torque of up to 10 on each axis, so the remains tumble as they fall.
					Rigidbody[] simpleBodies = m_physics.GetSimplePhysicsRigidbodies();
					foreach (Rigidbody rigID in simpleBodies)
					{
						rigID.isKinematic = false;
						rigID.useGravity = true;
						rigID.velocity = Vector3.zero;
						rigID.AddTorque(new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)));
					}
				}
				break;
		}
		base.HandleAnimationEvent(ev);
	}


	private void UpdateFlightAnimationFromVelocity(Vector3 vel)
	{
		// Once dead, the direction parameters keep their last values so the death animation is not
		// disturbed.
		if (m_health.isDead) { 
			// death animations get priority
			return;
		}

		const float sensitivity = 5f;
		const float linLerp = 0.1f;    // low pass filter
		// Worked example: a speed of 10 along world x becomes (2,0,0) and is normalized to
		// (1,0,0); one frame from rest the smoothed value is 0.1. A speed of 2.5 keeps its
		// proportion and gives 0.5.
		vel = vel * (1 / sensitivity);

		// normalize and cap at 1 so most of the animation is relative,
		if (vel.sqrMagnitude > 1f) vel.Normalize();
		// vel = controller space
		vel = GetTransform().InverseTransformDirection(vel);


		// apply a low pass filter
		m_smoothedAnimVel = Vector3.Lerp(m_smoothedAnimVel, vel, linLerp);

		m_animator.SetFloat(animId_float_dir_lr, m_smoothedAnimVel.x);
		m_animator.SetFloat(animId_float_dir_ud, m_smoothedAnimVel.y);
		m_animator.SetFloat(animId_float_dir_bf, m_smoothedAnimVel.z);

		// The vertical share of motion is used as a 0..1 blend weight, whether the enemy is moving
		// up or down.
		m_animator.SetFloat(animId_float_blend_hv, Mathf.Abs(m_smoothedAnimVel.y));
	}

	override public void BeginFollowSpline(Spline spline, float velocity, WrapMode wrap, BadGuy.Direction direction, bool set2DPos = false)
	{
		// Generic spline requests map onto the aerial follow with no speed curve and the hero as
		// focus target; set2DPos is not used.
		BeginFollowAerialSpline(spline, velocity, null, wrap, direction, Singleton<TheGame>.Instance.hero.gameObject);
	}

	public void BeginFollowAerialSpline(Spline spline, float speed, AnimationCurve speedMultCurve, WrapMode wrap, Direction direction, GameObject focusTarget)
	{
		// Nothing changes if the state change is refused, so the enemy keeps its current movement.
		if (SetState(BadGuyState.AerialBadGuyFollowSpline))
		{ 
			m_splineDirection = direction;
			m_snapToFloor = false;
			m_wrapMode = wrap;
			m_splinePosition = 0;
			m_targetSpline = spline;
			m_reachedEndOfSpline = false;
			m_focusTarget = focusTarget;
			m_splineSpeedMultCurve = speedMultCurve;
			m_splineSpeedMultCurveTime = 0;
			m_splineSpeed = speed;
			m_splineDistOffset = (direction == Direction.Backwards) ? m_targetSpline.Length : 0f;
			Vector3 pos = m_targetSpline.GetPositionOnSpline(m_splineDistOffset);
			GetTransform().position = pos;
			if (m_focusTarget != null)
			{
				m_lastFocusPos = m_focusTarget.transform.position;
			}
		}
	}

	protected void AerialBadGuyFollowSpline_EnterState()
	{
	}

	protected void AerialBadGuyFollowSpline_ExitState()
	{
	}

	/// <summary>
	/// Does nothing after death, so a dying enemy stops moving along the path.
	/// </summary>
	protected void AerialBadGuyFollowSpline_LateUpdate()
	{
		if (m_health.isDead)
		{
			return;
		}
		bool reachedEnd = true;
		if (m_targetSpline != null)
		{
			m_splineSpeedMultCurveTime += TimingManager.gameDeltaTime;
			// With no curve the speed is constant; for example, speed 4 with a curve value of 0.5
			// at the current time advances 2 units per second.
			float speedModifier = m_splineSpeedMultCurve != null ? m_splineSpeedMultCurve.Evaluate(m_splineSpeedMultCurveTime) : 1f;
			float finalSpeed = m_splineSpeed * speedModifier;
			if (m_splineDirection == Direction.Backwards)
			{
				m_splineDistOffset -= finalSpeed * TimingManager.gameDeltaTime;
			} else { 
				m_splineDistOffset += finalSpeed * TimingManager.gameDeltaTime;
			}
			// Distance is turned into a fraction and then wrapped by the wrap mode; for example,
			// length 20 and distance 10 give 0.5.
			float p = m_splineDistOffset / m_targetSpline.Length;
			p = SplineHelpers.WrapValue(p, 0f, 1f, m_wrapMode);
			Vector3 newPos = m_targetSpline.GetPositionOnSpline(p);
			GetTransform().position = newPos;
			Quaternion newOrientation;
			if (m_focusTarget != null)
			{
				// force the gubble to look at the focus target
				newOrientation = Quaternion.LookRotation((m_focusTarget.transform.position - newPos).normalized);

			}
			else
			{
				newOrientation = m_targetSpline.GetOrientationOnSpline(m_splinePosition);
			}
			// Turns at most 360 degrees per second, so a change of orientation is smoothed instead
			// of snapping.
			transform.rotation = Quaternion.RotateTowards(transform.rotation, newOrientation, 360f * TimingManager.gameDeltaTime);
			// Thresholds are used because the fraction may never land exactly on 0 or 1; length 20
			// and distance 19.99 give 0.9995, which counts as the end going forwards.
			reachedEnd = (m_splineDirection == Direction.Backwards) ? p < 0.001f : p > 0.999f;
		}
		// With no spline, reachedEnd stays true. Clamp and Once then stop the enemy, flag the end
		// and notify m_path if it is set, while other wrap modes keep moving.
		if (reachedEnd)
		{
			if (m_wrapMode == WrapMode.Clamp || m_wrapMode == WrapMode.Once)
			{
				SetState(BadGuyState.BadGuyInactive);
				m_reachedEndOfSpline = true;
				if (m_path)
				{
					m_path.ReachedEndOfSpline();
				}
			}
		}
	}

	static Dictionary<string, int> gt;
	public override void HandleProjectileImpact(ProjectileBase.ProjectileImpactData data)
	{
		// Hits on an enemy that is already dead are ignored entirely, including sounds.
		if (m_health && !m_health.isDead) {
			if (data.m_damage) {
				m_health.DoDamage(data.m_damage.m_impactDamage);
			}

			// play the dying animations
			if (m_health.isDead) {
				Singleton<TheGame>.Instance.hero.KilledBadGuy();
				// The death velocity points against the impact normal, scaled by 8.
				Die(-data.m_normal * 8f);

				// sound
				string[] allsounds= new string[]{"Gubble_Explode_1","Gubble_Explode_2"};
				Singleton<SoundEffectManager>.Instance.PlayRandomClip(allsounds,1f,false,transform,false);
            }
			else // flinch
			{
				// flinching on impact
				if (m_animState.GetLayerState(AnimState.Layer.Main) != AnimState.State.Shot)
				{
					m_animator.SetFloat(animId_RandomReactionBlend, Random.Range(0f, 1f));
					m_animator.SetTrigger(animId_BeginShotReaction);
				}
				// sound
				Singleton<SoundEffectManager>.Instance.PlayClip("gubble_impact",1f,false,transform,false);
			}
		}
    }

	public override void Despawn()
	{
		base.Despawn();
	}

}
