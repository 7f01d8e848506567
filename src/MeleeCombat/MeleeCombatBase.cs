/*
 * A Unity base component for melee fighters. It drives an Animator through triggers and integer
 * parameters, keeps a small bitmask of short-lived combat flags, and settles hits between two
 * fighters. An attack starts in DoAttack, which records the target, the attack id and the frame,
 * sets AttackCommited and tells the target's state machine. The hit itself lands later, when the
 * animation sends an impact event to OnAnimationEvent. There the target rates the impact, then the
 * attacker and the target each react in turn: recoil, sounds, particles, damage and hit
 * animations. BeginCombat must run first: it subscribes to animation state changes, enables the
 * component and sets the in-combat flag that Update and LateUpdate check. EndCombat undoes that,
 * and every change of animation state clears the flags and glow effects.
 */
using UnityEngine;
using System;

namespace MeleeCombat {
/// <summary>
/// A base class to be derived from for any melee opponent.
/// </summary>
[RequireComponent(typeof(CharacterPhysics))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimState))]
public class MeleeCombatBase : MonoBehaviour {	
	/// <summary>
	/// PlayCombatSound scans this array in order and uses only the first entry whose soundId
	/// matches; an entry with no clip ids plays nothing.
	/// </summary>
	[Group("Sounds")]
	public CombatSoundData[] combatSoundData;

	[Group("Combat Modifiers")]
	public float hitPoints = 100;
	[Group("Combat Modifiers")]
	public float attackMultiplier = 1;
	[Group("Combat Modifiers")]
	public float defenseThreshold = 0;
	[Group("Combat Modifiers")]
	public float defenseMultiplier = 1;
	[Group("Combat Modifiers")]
	public float blockThreshold = 10000;
	[Group("Combat Modifiers")]
	public float damage;
	[Group("Combat Modifiers")]
	public MeleeCombatData m_combatData;

	/// <summary>
	/// Maps one combat sound to its candidate clip ids; one of them is picked at random each time
	/// it plays.
	/// </summary>
	[Serializable] public class CombatSoundData {
		public CombatSound soundId;
		public string[] clipIds;
	}

	public Transform cameraTarget;
	
	public enum CombatSound {
		NormalSwing,
		HeavySwing,
		HeavyChargeStart,
		NormalImpact,
		HeavyImpact,
		BlockedImpact,
		ReactLight,
		ReactHeavy,
		Death,
		Evaporate,
		HeavyChargeLoop,
		HitFloor,
	}
	
	// status
	private float m_stunnedTime = 0;

	// common components
	protected Animator m_anim;
	protected AnimState m_animState;
	protected CharacterPhysics m_physics;
	protected MeleeCombatStateMachine m_stateMachine;
	
	// combat state
	protected MeleeCombatBase m_lastAttackTarget = null;
	protected CombatAttack m_lastAttackId = CombatAttack.NoAttack;
	/// <summary>
	/// Time.frameCount at the last DoAttack; Reset sets int.MaxValue, which is later than any real
	/// frame, for the invulnerability tie-break in EvaluateAttackImpact.
	/// </summary>
	protected int m_lastAttackTimestamp = int.MaxValue;
	/// <summary>
	/// In this class only Reset writes it; while it is true and the fighter is attacking, Update
	/// charges both glow fists every frame.
	/// </summary>
	protected bool m_chargingHeavyAttack = false;
	protected bool m_wasHeavyAttack = false;
	private bool m_inCombat = false;
	protected bool m_isDead = false;

	/// <summary>
	/// Bits are combined with SetGeneralState and removed with ClearGeneralState; All covers every
	/// defined bit, so All &amp; ~X clears all but X.
	/// </summary>
	[Flags] public enum GeneralState {
		None =				0,
		Invulnerable =		1<<0,
		ParryActive =		1<<1,
		AttackCommited =	1<<2,
		All =				0xffff,
	}
	protected GeneralState m_generalState;
	
	/// <summary>
	/// Emitter of the last swing sound; the next PlayCombatSound call of any kind fades it out over
	/// 0.05 before playing.
	/// </summary>
	private SoundEffectManager.Emitter m_swingSound;
	[SerializeField] public CombatGlowFist m_leftGlowFist;
	[SerializeField] public CombatGlowFist m_rightGlowFist;
	
	// Custom event handlers
	virtual public void OnAwake() {}
	/// <summary>
	/// These empty virtual hooks, along with OnAwake, are called from Awake, Start, Update,
	/// LateUpdate, OnAnimationEvent and HandleAnimStateChange; the Update and LateUpdate hooks run
	/// only while in combat.
	/// </summary>
	virtual public void OnStart() {}
	virtual public void OnUpdate() {}
	virtual public void OnLateUpdate() {}
	/// <summary>
	/// OnAnimationEvent ignores the returned value.
	/// </summary>
	virtual public bool OnProcessAnimationEvent(string ev) {return false;}
	virtual public void ProcessAnimStateChange(AnimState.StateChangedEventArgs args) {}
	
	/// <summary>
	/// These lookups pass straight to m_combatData, so it must be assigned before any of them is
	/// called.
	/// </summary>
	public AttackAttributes GetCombatAttrib(CombatAttack attackId) {
		return m_combatData.GetCombatAttrib(attackId);
	}
	
	public AttackSide GetSideFromAttack(CombatAttack attackId) {
		return m_combatData.GetSideFromAttack(attackId);
	}
	
	public AttackClass GetAttackClass(CombatAttack attackId) {
		return m_combatData.GetAttackClass(attackId);
	}
	
	public float GetAttackDamage(CombatAttack attackId) {
		return m_combatData.GetAttackDamage(attackId);
	}
	
	public CombatReactions GetReaction(CombatAttack attackId) {
		return m_combatData.GetReaction(attackId);
	}
	
	public bool isDead { get { return m_isDead; } }
	
	public Transform GetCameraTarget() {
		return cameraTarget;
	}
	
	public Animator GetAnimator() {
		return m_anim;
	}
	
	/// <summary>
	/// Falls back to normal speed 1.0 when no AnimState was found.
	/// </summary>
	public float GetAnimSpeed() {
		if (m_animState != null) {
			return m_animState.GetAnimSpeed();
		}
		
		return 1.0f;
	}

	public void SetAnimSpeed(float animSpeed) {
		if (m_animState != null) {
			m_animState.SetAnimSpeed(animSpeed);
		}
	}

	/// <summary>
	/// Play a sound for a particular combat event.
	/// </summary>
	/// <param name="sound">The combat sound/event ID.</param>
	/// <param name="volume">Play volume.</param>
	/// <param name="loop">If set to <c>true</c> the sound will loop.</param>
	/// <param name="target">The object the sound plays at; defaults to this fighter.</param>
	virtual public SoundEffectManager.Emitter PlayCombatSound(CombatSound sound, float volume = 1, bool loop = false, GameObject target = null) {
		
		// The pending swing sound is cut before the lookup, so an impact or reaction sound always
		// ends the swing, even when the requested sound has no clips.
		if (m_swingSound != null) {
			Singleton<SoundEffectManager>.Instance.StopClip(m_swingSound, 0.05f);
			m_swingSound = null;
		}

		foreach (CombatSoundData data in combatSoundData) {
			if (data.soundId == sound) {
				// The break after this ensures that a matching entry with an empty clip list ends
				// the search, so later entries for the same sound are never tried.
				if (data.clipIds.Length > 0) {
					// Plays at the given object's transform, or at this fighter's when target is
					// null.
					return Singleton<SoundEffectManager>.Instance.PlayRandomClip(
						data.clipIds, volume, loop, (target == null) ? transform : target.transform, true);
				}
				break;
			}
		}
		
		// Reached when no entry matches or the matching entry has no clips.
		return null;
	}
	
	/// <summary>
	/// Flipped before each use, so from a fresh instance the first light attack is StraightRight,
	/// then JabLeft, and so on.
	/// </summary>
	bool lightAttackSide = false;  // false=left, true=right

	/// <summary>
	/// Perform a light attack. Alternates right/left automatically.
	/// </summary>
	/// <param name="target">The target of the attack.</param>
	/// <returns><c>true</c>, if light attack was successfully started, false otherwise.</returns>
	public bool DoLightAttack(MeleeCombatBase target) {
		// The side flips even when DoAttack then refuses, so a refused attack still shifts the
		// next side.
		lightAttackSide = !lightAttackSide;
		
		if (lightAttackSide) {
			return DoAttack(CombatAttack.StraightRight, target);			
		}
		
		return DoAttack(CombatAttack.JabLeft, target);			
		
	}
		
	/// <summary>
	/// Perform an explicitly named attack.
	/// </summary>
	/// <param name="attackID">An attack ID.</param>
	/// <param name="target">The target of the attack.</param>
	/// <returns><c>true</c>, if attack was successfully started, false otherwise.</returns>
	public bool DoAttack(CombatAttack attackID, MeleeCombatBase target) {
		// No new attack while dead, in a hit reaction or stunned.
		if (isDead || IsHit() || IsStunned()) {
			return false;
		}
		
		// AttackCommited stays set until the impact event, a hit taken or a change to a non-attack
		// animation state clears it, so one swing cannot be started twice.
		if (IsAttackCommited()) {
			return false;
		}
		
		// Kept for the impact, where it picks heavy or normal impact sounds and particles.
		m_wasHeavyAttack = m_combatData.GetAttackClass(attackID) == AttackClass.Heavy;
		
		// Both fists must exist; any side other than Left or Right lights both trails.
		if (m_leftGlowFist != null && m_rightGlowFist != null) {
			AttackSide side = m_combatData.GetSideFromAttack(attackID);
			switch (side) {
			case AttackSide.Left:
				m_leftGlowFist.EnableTrails();
				break;
			case AttackSide.Right:
				m_rightGlowFist.EnableTrails();
				break;
			default:
				m_leftGlowFist.EnableTrails();
				m_rightGlowFist.EnableTrails();
				break;
			}
			// Heavy attacks also switch the fist glow on, which Update then charges.
			if (m_wasHeavyAttack) {
				switch (side) {
				case AttackSide.Left:
					m_leftGlowFist.On();
					break;
				case AttackSide.Right:
					m_rightGlowFist.On();
					break;
				default:
					m_leftGlowFist.On();
					m_rightGlowFist.On();
					break;
				}
			}
		}
		
		m_lastAttackTarget = target;
		m_lastAttackId = attackID;
		// Frame number used by EvaluateAttackImpact to decide which of two invulnerable attackers
		// started first.
		m_lastAttackTimestamp = Time.frameCount;
		
		m_anim.SetInteger("AttackID", (int)attackID);
		m_anim.SetTrigger("BeginAttack");
		
		// The target is told at wind-up, well before the impact event resolves the hit.
		if (target != null) {
			if (target.m_stateMachine != null) {
				target.m_stateMachine.UnderAttack(this, attackID);
			}
		}
		
		// Set last, after every check has passed and the animator has been triggered.
		SetGeneralState(GeneralState.AttackCommited);
		return true;
	}

	// Play swing and floor sounds for audio animation events.
	virtual public void OnCombatAudioEvent(string ev) {
		// Swing sounds keep their emitter so the next sound can cut them off; hit_floor does not
		// replace it.
		switch (ev) {
		case "light_swipe":
			m_swingSound = PlayCombatSound(CombatSound.NormalSwing);
			break;
		case "heavy_swipe":
			m_swingSound = PlayCombatSound(CombatSound.HeavySwing);
			break;
		case "hit_floor":
			PlayCombatSound(CombatSound.HitFloor);
			break;
		}
	}

	// Perform a universal hit reaction: guard break.
	virtual public bool DoHitReaction() {
		// Called on the target when an attack is blocked; dead fighters do nothing and return
		// false.
		if (isDead) {
			return false;
		}

		m_anim.SetTrigger("BeginBlockedHitReact");
		return true;
	}
	
	// Take a hit.
	virtual public bool DoHit(CombatReactions hitID, bool wasHeavy) {
		if (isDead) {
			return false;
		}
		
		// Being hit drops this fighter's own committed attack, so DoAttack can run again once the
		// hit state ends.
		ClearGeneralState(GeneralState.AttackCommited);
		
		m_anim.SetInteger("HitID", (int)hitID);
		m_anim.SetTrigger("BeginHit");
		
		// Through PlayCombatSound this also cuts off any swing sound still playing.
		PlayCombatSound(wasHeavy?CombatSound.ReactHeavy:CombatSound.ReactLight);
		return true;
	}
	
	// Perform a universal recoil.
	public void DoRecoil(CombatAttack attackID, bool wasParried, AttackSide side) {
		if (isDead) {
			return;
		}

		// RecoilID receives the numeric value of the attack side.
		m_anim.SetInteger("RecoilID", (int)side);
		m_anim.SetTrigger("BeginRecoil");
		// A parry stuns: EndStunned is reset so an old trigger cannot end the stun at once, and
		// the timer restarts for Update; an unparried recoil resets BeginStunned so a pending stun
		// does not fire.
		if (wasParried) {
			m_anim.SetTrigger("BeginStunned");
			m_anim.ResetTrigger("EndStunned");
			m_stunnedTime = 0;
		} else {
			m_anim.ResetTrigger("BeginStunned");
		}
	}

	public void StartBlock(CombatBlocks blockID) {
		// A block cannot start during a committed attack or a stun; EndBlock below has no such
		// guard.
		if (isDead || IsAttackCommited() || IsStunned()) {
			return;
		}
		
		m_anim.SetInteger("BlockID", (int)blockID);
		m_anim.SetTrigger("BeginBlock");
		// Drops any pending EndBlock so it cannot cancel this new block at once.
		m_anim.ResetTrigger("EndBlock");
	}
	
	public void EndBlock() {
		m_anim.SetTrigger("EndBlock");
	}

	// Start the combat. If we can, set the initial attacker, otherwise just do the defult
    virtual public void BeginCombat(MeleeCombatBase other){
        // BeginCombat runs first because it enables and unpauses the state machine before the
        // initial attacker is set.
        BeginCombat();
        if (m_stateMachine) m_stateMachine.SetInitialAttacker(other);
    }

    // This sets some defaults and callbacks due to start a fight
    virtual public void BeginCombat() {
		m_inCombat = true;
		enabled = true;
		
		m_generalState = GeneralState.None;

		// Each call adds one subscription and EndCombat removes one, so BeginCombat and EndCombat
		// calls need to be paired.
		m_animState.OnStateChanged += new AnimState.StateChangedEventHandler(HandleAnimStateChange);
		m_animState.SetAnimSpeed(1f);
		m_animState.ResetSpeedControl();
		
		m_anim.SetFloat("Speed", 0);
		m_anim.SetFloat("Direction", 0);
		m_anim.SetBool("InCombat", true);
		// Restores full health for the new fight.
		damage = hitPoints;
		m_isDead = false;

		if (m_stateMachine) {
			m_stateMachine.enabled = true;
		}

		// Clears any earlier pause on the state machine.
		PauseCombat(false);

		if (m_physics) {
			m_physics.DisableSimplePhysics();
			m_physics.DisableRagDoll();
		}
	}
	
	/// <summary>
	/// Holds the last value given to PauseCombat; Reset sets it back to false.
	/// </summary>
	private bool paused = false;

    // Hook for derived classes to update their combat state.
	virtual public void UpdateCombat() {
	}

    // Used to pause any combat state machines we end up creating
    public void PauseCombat(bool pause) {
		paused = pause;

		if (m_stateMachine) {
			m_stateMachine.Pause(pause);
		}
	}
	
    // Ends combat. Derived classes need to call this first thing in their own EndCombat stuff.
	virtual public void EndCombat() {
		// Removing a new delegate works because C# delegate equality compares target and method.
		m_animState.OnStateChanged -= new AnimState.StateChangedEventHandler(HandleAnimStateChange);
		m_inCombat = false;
		enabled = false;
		
		m_animState.SetAnimSpeed(1f);
		
		m_anim.SetBool("InCombat", false);
		
		if (m_stateMachine) {
			m_stateMachine.enabled = false;
		}
		
		// Dead fighters skip simple physics.
		if (!isDead && m_physics) {
			m_physics.EnableSimplePhysics(false);
		}
	}

	virtual public bool IsInCombat() {
		return m_inCombat;
	}

	/// <summary>
	/// AnimState is only looked up if not already set; Animator, physics and state machine come
	/// from this object or its children, then OnAwake runs before Reset disables the component.
	/// </summary>
	void Awake() {
		if (m_animState == null) {
			m_animState = GetComponent<AnimState>();
			if (m_animState == null) {
				// Only logs; later calls through m_animState will fail if it stays null.
				Starship.LogError("MeleeCombatBase component requires an AnimLayerState");
			}
		}
		m_anim = GetComponentInChildren<Animator>();
		m_physics = GetComponentInChildren<CharacterPhysics>();

		m_stateMachine = gameObject.GetComponentInChildren<MeleeCombatStateMachine>();
		
		OnAwake();
		Reset();
	}
	
	/// <summary>
	/// Reset the MeleeCombatBase.
	/// Call this when you do master object respawns
	/// </summary>
	virtual public void Reset() {
		// Clears combat state only; it does not unsubscribe from AnimState or touch the animator,
		// so EndCombat is still needed to detach a fighter that is in combat.
		if (m_stateMachine) {
			m_stateMachine.enabled = false;
		}

		m_stunnedTime = 0;
		m_lastAttackTarget = null;

		m_lastAttackId = CombatAttack.NoAttack;
		m_lastAttackTimestamp = int.MaxValue;
		m_chargingHeavyAttack = false;
		m_wasHeavyAttack = false;

		m_inCombat = false;
		m_isDead = false;

		m_generalState = GeneralState.None;
		
		paused = false;
		
		// Disabled until BeginCombat sets enabled again, so Update and LateUpdate stop running.
		enabled = false;
	}
	
	void Start() {
		OnStart();
	}

	/// <summary>
	/// Charges the glow fists during a heavy attack and ends the stun once it has lasted long enough.
	/// </summary>
	void Update() {
		// The guard also covers the case where the component is enabled from elsewhere outside
		// combat.
		if (!m_inCombat) {
			return;
		}
		
		if (IsAttacking() && m_chargingHeavyAttack) {
			if (m_leftGlowFist != null && m_rightGlowFist != null) {
				m_leftGlowFist.IncreaseCharge();
				m_rightGlowFist.IncreaseCharge();
			}
		}
		
		// Example: with a stun duration of 1.5 and a delta of 0.5, EndStunned first fires on the
		// third stunned frame, then again every frame until the state leaves MeleeStunned.
		if (IsStunned()) {
			m_stunnedTime += TimingManager.gameDeltaTime;
			if (m_stunnedTime >= m_combatData.m_parryStunDuration) {
				m_anim.SetTrigger("EndStunned");
			}
		}
		
		OnUpdate();
	}
	
	void LateUpdate() {
		if (!m_inCombat) {
			return;
		}
		OnLateUpdate();
	}
	
	public void HandleAnimStateChange(object sender, AnimState.StateChangedEventArgs args) {
		
		// Entering an attack keeps AttackCommited; any other state clears every flag, including
		// parry and invulnerability.
		switch (args.m_newState) {
		case AnimState.State.MeleeAttack:
			ClearGeneralState(GeneralState.All & ~GeneralState.AttackCommited);
			break;
		default:
			ClearGeneralState(GeneralState.All);
			break;
		}
		
		// Outside the attack state the fists go dark, trails stop and speed control goes back to
		// its default.
		if (args.m_newState != AnimState.State.MeleeAttack) {
			if (m_leftGlowFist != null && m_rightGlowFist != null) {
				m_leftGlowFist.Off();
				m_rightGlowFist.Off();
				m_leftGlowFist.DisableTrails();
				m_rightGlowFist.DisableTrails();
			}
			
			m_animState.ResetSpeedControl();
		}
		
		if (args.m_newState != AnimState.State.MeleeAttack && 
		    args.m_newState != AnimState.State.MeleeNone) {
			if (m_leftGlowFist != null && m_rightGlowFist != null) {
				m_leftGlowFist.DisableTrails();
				m_rightGlowFist.DisableTrails();
			}
		}
		
		// Derived handling runs last, after the base cleanup.
		ProcessAnimStateChange(args);
	}
	
	/// <summary>
	/// Respond to animation events by handling certain custom events and
	/// passing on the rest.
	/// </summary>
	/// <param name="ev">The animation event name.</param>
	public void OnAnimationEvent(string ev) {
		// Each flag event only counts while the main layer is in the matching state, so an event
		// arriving in another state changes nothing.
		switch (ev) {
			
		case "parry_on":
			if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeParry) {
				SetGeneralState(GeneralState.ParryActive);
			}
			break;
		case "parry_off":
			if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeParry) {
				ClearGeneralState(GeneralState.ParryActive);
			}
			break;
		case "attack_invuln_off":
			if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeAttack) {
				ClearGeneralState(GeneralState.Invulnerable);
			}
			break;
		case "attack_invuln_on":
			if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeAttack) {
				SetGeneralState(GeneralState.Invulnerable);
			}
			break;
		case "hit_invuln_off":
			if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeHit) {
				ClearGeneralState(GeneralState.Invulnerable);
			}
			break;
		case "hit_invuln_on":
			if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeHit) {
				SetGeneralState(GeneralState.Invulnerable);
			}
			break;
				
		// Impact counts only during MeleeAttack; clearing AttackCommited here lets the next attack
		// start.
		case "impact_on":
		case "impact_on_left":
		case "impact_on_right":
			if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeAttack) {
				ClearGeneralState(GeneralState.AttackCommited);
				
				if (CameraShake.Get() != null) {
					bool heavy = m_combatData.GetAttackClass(m_lastAttackId) == AttackClass.Heavy;
					// Heavy attacks shake three times as strongly: 0.75 against 0.25.
					CameraShake.Get().TriggerShake(heavy ? 0.75f : 0.25f, transform.position, true);
				}
				
				// Unity's bool conversion also treats a destroyed target as absent.
				if (m_lastAttackTarget) {
					AttackSide side;
					// The side named in the event overrides the attack's listed side; plain
					// impact_on uses the side from the attack data.
					if (ev == "impact_on_left") {
						side = AttackSide.Left;
					} else if (ev == "impact_on_right") {
						side = AttackSide.Right;
					} else {
						side = m_combatData.GetSideFromAttack(m_lastAttackId);
					}
					// The target rates the hit, but Finisher1 always succeeds, even against a
					// dead, blocking or invulnerable target; the attacker then reacts before the
					// target does.
					AttackImpactResult result = m_lastAttackTarget.EvaluateAttackImpact(this, m_lastAttackId);
					if (m_lastAttackId == CombatAttack.Finisher1) {
						result = AttackImpactResult.Success;
					}
					ProcessAttackImpactAsAttacker(m_lastAttackTarget, result, m_lastAttackId, side, m_wasHeavyAttack);
					m_lastAttackTarget.ProcessAttackImpactAsTarget(this, result, m_lastAttackId, side, m_wasHeavyAttack);
				}
				
				if (m_leftGlowFist != null && m_rightGlowFist != null) {
					m_leftGlowFist.Off();
					m_rightGlowFist.Off();
				}
			}
			break;

		case "hero_knockdown_hit_ground":
			// A weak way to allow this event to get through if not handled in subclasses.
			break;
		
		default:
			break;
		}
		
		// Called for every event, including those already handled above.
		OnProcessAnimationEvent(ev);
	}

	protected void SetGeneralState(GeneralState state) {
		m_generalState |= state;
	}
	
	protected void ClearGeneralState(GeneralState state) {
		m_generalState &= ~state;
	}
	
	public bool IsAttacking() {
		return m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeAttack;
	}
	
	public bool IsAttackCommited() {
		// True only when the AttackCommited bit is set; the other bits have no effect.
		return (m_generalState & GeneralState.AttackCommited) == GeneralState.AttackCommited;
	}
	
	public bool IsHit() {
		return m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeHit;
	}
	
	/// <summary>
	/// A parry also counts as blocking, so it gets blockThreshold and the block branch in
	/// EvaluateAttackImpact.
	/// </summary>
	public bool IsBlocking() {
		if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeBlock) {
			return true;
		}		
		if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeParry) {
			return true;
		}
		return false;
	}
	
	public bool IsStunned() {
		return m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.MeleeStunned;
	}
	
	public bool IsParryActive() {
		return (m_generalState & GeneralState.ParryActive) == GeneralState.ParryActive;
	}
	
	public bool IsInvulnerable() {
		return (m_generalState & GeneralState.Invulnerable) == GeneralState.Invulnerable;
	}
	
	/// <summary>
	/// Example: base damage 10 with attacker multiplier 1.5 gives 15, divided by defense multiplier
	/// 2 gives 7.5, minus threshold 2 gives 5.5; blocking with the default blockThreshold goes
	/// negative and clamps to 0.
	/// </summary>
	public float GetDamage(MeleeCombatBase attacker, CombatAttack attackId) {
		AttackAttributes attackAttrib = attacker.GetCombatAttrib(attackId);
		float totalDamage = attackAttrib.damage;
		totalDamage *= attacker.attackMultiplier;
		totalDamage /= defenseMultiplier;
		totalDamage -= defenseThreshold;
		if (IsBlocking()) {
			totalDamage -= blockThreshold; 
		}
		if (totalDamage < 0) {
			totalDamage = 0;
		}
		
		return totalDamage;
	}
			
	public enum AttackImpactResult {
		Success				= 0,
		FailBecauseParried	= 1,
		FailBecauseBlocked	= 2,
		FailBecauseInvuln	= 3,
		FailBecauseDead		= 4,
		FailBecauseNotStrongEnough = 5,
	};
	
	/// <summary>
	/// Reasons are checked in priority order: dead, then blocking (parry if the parry window is
	/// active), then zero damage, then invulnerable; the first that applies wins.
	/// </summary>
	protected virtual AttackImpactResult EvaluateAttackImpact(MeleeCombatBase attacker, CombatAttack attackId) {
		AttackImpactResult result = AttackImpactResult.Success;
				
		float totalDamage = GetDamage(attacker, attackId);

		// Priority of reasons to fail:
		if (isDead) {
			result = AttackImpactResult.FailBecauseDead;
		} else if (IsBlocking()) {
			if (IsParryActive()) {
				result = AttackImpactResult.FailBecauseParried;
			} else {
				result = AttackImpactResult.FailBecauseBlocked;
			}
		} else if (totalDamage <= 0) {
			result = AttackImpactResult.FailBecauseNotStrongEnough;
		} else if (IsInvulnerable()) {
			result = AttackImpactResult.FailBecauseInvuln;

			// special case: if both fighters are in invincible frames due to the previous attack, check to see who did it first
			// (i.e. have a higher time stamp)
			if (IsAttacking() && attacker != null && attacker.IsInvulnerable() && attacker.IsAttacking()) {
				if (m_lastAttackTimestamp > attacker.m_lastAttackTimestamp) {
					result = AttackImpactResult.Success;
				} else if (m_lastAttackTimestamp == attacker.m_lastAttackTimestamp) {
					// HACK: this is a workaround to avoid the hero simultaneously attacking and being attacked by boss 
					// on the 1-frame boss counter-attack transition.
					HeroMeleeCombat hero = this as HeroMeleeCombat;
					if (hero == null) {
						// Neither of these cases matter for enemies because the hero always does first hit
						result = AttackImpactResult.Success;
					}
				}
			}
		}
		
		return result;
	}
	
	protected virtual void ProcessAttackImpactAsAttacker(MeleeCombatBase target, 
	                                                     AttackImpactResult attackResult, 
	                                                     CombatAttack attackId, 
	                                                     AttackSide side, bool wasHeavy) {
		// Success freezes the impact when the current level section is a SectionFightBox and plays
		// particles on the fist or fists of the attack side.
		switch (attackResult) {
		case AttackImpactResult.Success:
			SectionFightBox fightBox = Singleton<TheGame>.Instance.level.currentSection as SectionFightBox;
			if (fightBox) {
				fightBox.StartImpactFreeze();
			}
			switch (side) {
			case AttackSide.Left:
				if (m_leftGlowFist != null) {
					m_leftGlowFist.DoImpactParticles(m_wasHeavyAttack);
				}
				break;
			case AttackSide.Right:
				if (m_rightGlowFist != null) {
					m_rightGlowFist.DoImpactParticles(m_wasHeavyAttack);
				}
				break;
			default:
				if (m_leftGlowFist != null) {
					m_leftGlowFist.DoImpactParticles(m_wasHeavyAttack);
				}
				if (m_rightGlowFist != null) {
					m_rightGlowFist.DoImpactParticles(m_wasHeavyAttack);
				}
				break;
			}
			break;
		case AttackImpactResult.FailBecauseBlocked:
			DoRecoil(m_lastAttackId, false, side);
			break;
		case AttackImpactResult.FailBecauseParried:
			DoRecoil(m_lastAttackId, true, side);
			break;
		case AttackImpactResult.FailBecauseNotStrongEnough:
			DoRecoil(m_lastAttackId, false, side);
			break;
		case AttackImpactResult.FailBecauseInvuln:
			break;
		}
		
		// Every result except a dead target plays a sound at the target: heavy or normal impact on
		// success, BlockedImpact otherwise.
		if (attackResult != AttackImpactResult.FailBecauseDead) {
			CombatSound sound = CombatSound.BlockedImpact;
			if (attackResult == AttackImpactResult.Success) {
				sound = wasHeavy ? CombatSound.HeavyImpact : CombatSound.NormalImpact;
			}
			PlayCombatSound(sound, 1, false, target.gameObject);
		}
	}
	
	protected virtual void ProcessAttackImpactAsTarget(MeleeCombatBase attacker, 
	                                                   AttackImpactResult attackResult, 
	                                                   CombatAttack attackId, 
	                                                   AttackSide side, bool wasHeavy) {
		// Damage is applied before the hit animation starts; blocked hits only play the
		// guard-break reaction, and the other failures do nothing to the target.
		switch (attackResult) {
		case AttackImpactResult.Success:
			ApplyDamage(attacker, attackId);
			
			DoHit(m_combatData.GetReaction(attackId), wasHeavy);
			
			if (m_leftGlowFist != null && m_rightGlowFist != null) {
				m_leftGlowFist.Off();
				m_rightGlowFist.Off();
				m_leftGlowFist.DisableTrails();
				m_rightGlowFist.DisableTrails();
			}			
			break;
		case AttackImpactResult.FailBecauseBlocked:
			DoHitReaction();
			break;
		case AttackImpactResult.FailBecauseParried:
			break;
		case AttackImpactResult.FailBecauseNotStrongEnough:
			break;
		case AttackImpactResult.FailBecauseInvuln:
			break;
		}
	}
	
	// Subtracts the damage of an attack, never going below zero.
	protected void ApplyDamage(MeleeCombatBase attacker, CombatAttack attackId) {
		// Recomputes the same value EvaluateAttackImpact used, from the current blocking state and
		// multipliers.
		float totalDamage = GetDamage(attacker, attackId);
		damage -= totalDamage;
		if (damage <= 0) {
			damage = 0;
		}
	}
}

/// <summary>
/// One row of attack data, returned by GetCombatAttrib; GetDamage uses its damage as the base
/// value.
/// </summary>
[Serializable] public class AttackAttributes {
	public AttackClass 		attackClass;
	public CombatAttack 	attackID = CombatAttack.NoAttack;
	public CombatReactions	reactionID = CombatReactions.NoHit;
	public AttackSide		attackSide = AttackSide.Unknown;
	public float			damage = 10;
	
	public AttackAttributes(	CombatAttack aID, 
								CombatReactions rID, 
								AttackSide side,
								AttackClass aClass,
								float dam) {
		attackID = aID;
		reactionID = rID;
		attackSide = side;
		attackClass = aClass;
		damage = dam;							
	}
};

}
