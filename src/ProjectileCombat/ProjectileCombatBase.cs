/*
 * Base combat component for a character. It caches its animator, physics, health, collider and
 * shield, and stays disabled until BeginCombat enables it. The Update and LateUpdate hooks for
 * subclasses run only while the in-combat flag is set. BeginCombat and EndCombat bracket a combat
 * session: beginning resets animation speed, state flags, locomotion parameters and physics mode
 * and subscribes to animation state changes, and ending unsubscribes. The state queries read
 * layers of AnimState, and combat sounds are looked up by CombatSound id.
 */
using UnityEngine;
using System;

namespace ProjectileCombat
{
	[RequireComponent(typeof(CharacterPhysics))]
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(CharacterHealth))]
    [RequireComponent(typeof(AnimState))]
    public class ProjectileCombatBase : MonoBehaviour
    {
		public enum CombatSound
		{
			Shoot,
			Ouch,
			Death,
			Evaporate
		}
		
		/// <summary>
		/// Maps one CombatSound to a set of clip ids; PlayCombatSound plays a random one of them.
		/// </summary>
		[System.Serializable]
		public class CombatSoundData
		{
			public CombatSound soundId;
			public string[] clipIds;
		}

		/// <summary>
		/// Bit flags, combined with SetGeneralState and removed with ClearGeneralState.
		/// </summary>
		[System.Flags]
		public enum GeneralState
		{
			None		= 0,
			Invulnerable= 1 << 0,
		}

		[Group("Sounds")]
		public CombatSoundData[] combatSoundData;

		protected Animator m_anim;
        protected AnimState m_animState;
		protected CharacterPhysics m_physics;
		protected CharacterHealth m_health;
        protected Collider m_collider;
		protected GeneralState m_generalState;
		protected ProjectileCombatBase m_lastAttackTarget;
		private bool m_inCombat;
		private bool m_combatPaused;
		protected HeroShield m_shield;

        public HeroShield shield
        {
            get { return m_shield; }
        }

        public virtual void OnAwake() {}
		public virtual void OnStart() {}
		public virtual void OnUpdate() {}
		public virtual void OnLateUpdate() {}
        public virtual bool OnProcessAnimationEvent(string ev) { return false; }

		public Animator GetAnimator()
		{
			return m_anim;
		}
		
		public CharacterPhysics GetPhysics()
		{
			return m_physics;
		}

		public AnimState GetAnimState()
		{
			return m_animState;
		}
		
		/// <summary>
		/// The first entry with a matching id decides the result. If its clip list is empty the
		/// search stops and null is returned, even when later entries match. The sound is attached
		/// to target when one is given, otherwise to this object.
		/// </summary>
		public virtual SoundEffectManager.Emitter PlayCombatSound(CombatSound sound, 
		                                                          float volume = 1.0f, 
		                                                          bool loop = false,
		                                                          GameObject target = null)
		{
			// Play a sound for the given combat type
			foreach (CombatSoundData data in combatSoundData)
			{
				if (data.soundId == sound)
				{
					if (data.clipIds.Length > 0)
					{
						return Singleton<SoundEffectManager>.Instance.PlayRandomClip(data.clipIds, 
						                                                           volume,
						                                                           loop,
						                                                           target == null ? transform : target.transform,
						                                                           true);
					}
					break;
				}
			}
			return null;
		}

		/// <summary>
		/// The opponent is not used here; subclasses may override this overload.
		/// </summary>
		public virtual void BeginCombat(ProjectileCombatBase other)
		{
			BeginCombat();
		}

		/// <summary>
		/// Enabling the component lets Update and LateUpdate run. Resetting m_generalState clears
		/// Invulnerable. Each call adds a state-change handler, so pair every BeginCombat with an
		/// EndCombat.
		/// </summary>
		public virtual void BeginCombat()
		{
			m_inCombat = true;
			m_combatPaused = false;
			enabled = true;

			m_animState.SetAnimSpeed(1.0f);
			m_animState.ResetSpeedControl();

			m_generalState = GeneralState.None;

			m_anim.SetFloat("Speed", 0.0f);
			m_anim.SetFloat("Direction", 0.0f);
			
			if (m_physics)
			{
				m_physics.EnableSimplePhysics(false);
				m_physics.DisableRagDoll();
			}

			if (m_animState == null)
			{
				m_animState = GetComponent<AnimState>();

				if (m_animState == null)
				{
					Starship.LogError("ProjectileCombatBase component requires an AnimState");
				}
			}

			m_animState.OnStateChanged += HandleAnimStateChange;
		}

		public virtual void UpdateCombat()
		{
		}

		/// <summary>
		/// Acts only during combat, so extra calls do not remove the handler twice.
		/// </summary>
		public virtual void EndCombat()
		{
			if (IsInCombat())
			{
				m_animState.OnStateChanged -= HandleAnimStateChange;
				
				m_inCombat = false;
				m_combatPaused = false;
				enabled = false;
				if (!IsDead() && m_physics)
				{
					m_physics.EnableSimplePhysics(false);
				}
			}
		}
		
		/// <summary>
		/// Only sets a flag; OnUpdate still runs, so subclasses must check IsCombatPaused
		/// themselves.
		/// </summary>
		public virtual void PauseCombat()
		{
			m_combatPaused = true;
		}
		
		public virtual void ResumeCombat()
		{
			m_combatPaused = false;
		}
		
		public virtual bool IsInCombat()
		{
			return m_inCombat;
		}
		public virtual bool IsCombatPaused()
		{
			return m_combatPaused;
		}
		
        /// <summary>
        /// Disables itself so per-frame hooks stay off until BeginCombat, and starts with the
        /// ragdoll off.
        /// </summary>
        private void Awake()
        {
            if (m_animState == null)
            {
                m_animState = GetComponent<AnimState>();

                if (m_animState == null)
                {
                    Starship.LogError("ProjectileCombatBase component requires an AnimState");
                }
            }

			m_anim = GetComponentInChildren<Animator>();
			m_physics = GetComponentInChildren<CharacterPhysics>();
            m_health = GetComponentInChildren<CharacterHealth>();
			m_collider = gameObject.GetComponent<Collider>();

            m_shield = GetComponentInChildren<HeroShield>();

			enabled = false;
			if (m_physics)
			{
				m_physics.DisableRagDoll();
				m_physics.EnableSimplePhysics(false);
			}

			OnAwake();
        }

		private void Start()
		{
			OnStart();
		}
		
		private void Update()
		{
			if (!m_inCombat) return;
			OnUpdate();
		}
		private void LateUpdate()
		{
			if (!m_inCombat) return;
			OnLateUpdate();
		}
		
		public void HandleAnimStateChange(object sender, AnimState.StateChangedEventArgs args)
		{
		}
		
		//Processing of animation events
		public void OnAnimationEvent(string ev)
        {
            bool handled = true;

            switch (ev)
            {
				case "TODO":
				break;

                default:
                    handled = false;
                    break;
            }

			if (!handled)
			{
			}

            // Process state specific events.
            bool processedAnimationEvent = OnProcessAnimationEvent(ev);
            if (!processedAnimationEvent)
            {
            }
        }

		protected void SetGeneralState(GeneralState state)
		{
			m_generalState |= state;
		}
		
		/// <summary>
		/// For example, with the state at Invulnerable (1), clearing Invulnerable gives 1 &amp; ~1
		/// = 0.
		/// </summary>
		protected void ClearGeneralState(GeneralState state)
		{
			m_generalState &= ~state;
		}
		
        /// <summary>
        /// Relies on a CharacterHealth found in Awake; RequireComponent places one on this object.
        /// </summary>
        protected bool IsDead()
        {
            return m_health.isDead;
        }

        public bool IsInCover()
        {
            return m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Cover;
        }

        public bool IsShot()
        {
            return m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Shot;
        }

        public bool IsRunning()
        {
            return m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Running;
        }

        /// <summary>
        /// True if either upper-body override layer is in GunAim.
        /// </summary>
        public bool IsAiming()
        {
            if (m_animState.GetLayerState(AnimState.Layer.LeftUpperOverride) == AnimState.State.GunAim)
            {
                return true;
            }

            if (m_animState.GetLayerState(AnimState.Layer.RightUpperOverride) == AnimState.State.GunAim)
            {
                return true;
            }

            return false;
        }

        public bool IsThrowing()
        {
            if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.ThrowAim)
            {
                return true;
            }

            if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Throwing)
            {
                return true;
            }

            return false;
        }

        public bool IsShooting()
        {
            if (m_animState.GetLayerState(AnimState.Layer.LeftUpperOverride) == AnimState.State.Shooting)
            {
                return true;
            }

            if (m_animState.GetLayerState(AnimState.Layer.RightUpperOverride) == AnimState.State.Shooting)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Masks out the Invulnerable bit and tests it, ignoring any other flags.
        /// </summary>
        public bool IsInvulnerable()
        {
			return (m_generalState & GeneralState.Invulnerable) == GeneralState.Invulnerable;
        }
    }
}
