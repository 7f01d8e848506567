using UnityEngine;
using System.Collections.Generic;

namespace MeleeCombat
{
	/// <summary>
	/// The hero's side of a fist fight. The player's swipes become attacks on the current opponent
	/// through MeleeCombatData: the screen half the swipe starts on picks the fist, its direction
	/// the punch and its length light or heavy. A tap throws a light punch, and a swiped blow that
	/// would take the opponent's last health becomes the finisher.
	/// </summary>
	public class HeroMeleeCombat : MeleeCombatBase
	{
		// Swipes at least this long, as a share of the screen height, are heavy attacks.
		public float m_heavySwipeLength = 0.4f;

		private List<BadGuyInterface> m_combatants;
		private BadGuyInterface m_currentCombatant;

		public void SetCombatants(List<BadGuyInterface> combatants)
		{
			m_combatants = combatants;
			m_currentCombatant = null;
			SelectCombatant();
		}

		public BadGuyInterface GetCurrentCombatant()
		{
			return m_currentCombatant;
		}

		// Moves on to the first opponent still standing; the last one is kept once all are down.
		private void SelectCombatant()
		{
			if (m_combatants == null || (m_currentCombatant != null && !m_currentCombatant.GetMeleeCombat().isDead))
			{
				return;
			}

			foreach (BadGuyInterface badGuy in m_combatants)
			{
				if (!badGuy.GetMeleeCombat().isDead)
				{
					m_currentCombatant = badGuy;
					return;
				}
			}

			if (m_currentCombatant == null && m_combatants.Count > 0)
			{
				m_currentCombatant = m_combatants[0];
			}
		}

		public override void BeginCombat()
		{
			base.BeginCombat();
			// Fight box sections pass no gestures on, so the hero listens for them while fighting.
			FingerGestures.OnGestureEvent += OnGesture;
		}

		public override void EndCombat()
		{
			FingerGestures.OnGestureEvent -= OnGesture;
			m_chargingHeavyAttack = false;
			base.EndCombat();
		}

		private void OnGesture(Gesture gesture)
		{
			if (!IsInCombat() || isDead || TimingManager.IsPaused)
			{
				return;
			}

			SelectCombatant();
			MeleeCombatBase target = (m_currentCombatant != null) ? m_currentCombatant.GetMeleeCombat() : null;
			if (target == null || target.isDead)
			{
				return;
			}

			SwipeGesture swipe = gesture as SwipeGesture;
			if (swipe != null)
			{
				Vector2 move = swipe.Move;
				SwipeDirection direction = SwipeDirection.Side;
				if (Mathf.Abs(move.y) >= Mathf.Abs(move.x))
				{
					direction = (move.y > 0f) ? SwipeDirection.Up : SwipeDirection.Down;
				}
				SwipeSide side = (swipe.StartPosition.x < Screen.width * 0.5f) ? SwipeSide.Left : SwipeSide.Right;
				SwipeForce force = (move.magnitude >= m_heavySwipeLength * Screen.height) ? SwipeForce.Heavy : SwipeForce.Light;

				CombatAttack attack = m_combatData.GetCombatAttackFromSwipe(direction, side, force);
				if (attack == CombatAttack.NoAttack)
				{
					return;
				}
				if (m_combatData.CanFinish() && target.damage <= target.GetDamage(this, attack))
				{
					attack = CombatAttack.Finisher1;
				}

				if (DoAttack(attack, target) && GetAttackClass(attack) == AttackClass.Heavy)
				{
					m_chargingHeavyAttack = true;
					PlayCombatSound(CombatSound.HeavyChargeStart);
				}
			}
			else if (gesture is TapGesture && m_combatData.CanTapAttack())
			{
				DoLightAttack(target);
			}
		}

		public override void OnUpdate()
		{
			SelectCombatant();
			if (m_currentCombatant != null)
			{
				MeleeCombatBase foe = m_currentCombatant.GetMeleeCombat();
				HUDSettings.SetFightboxHealth(damage / hitPoints, foe.damage / foe.hitPoints);
			}
		}

		public override bool OnProcessAnimationEvent(string ev)
		{
			if (ev.StartsWith("impact_on"))
			{
				m_chargingHeavyAttack = false;
			}
			return false;
		}

		public override void ProcessAnimStateChange(AnimState.StateChangedEventArgs args)
		{
			if (args.m_newState != AnimState.State.MeleeAttack)
			{
				m_chargingHeavyAttack = false;
			}
		}

		protected override void ProcessAttackImpactAsTarget(MeleeCombatBase attacker, AttackImpactResult attackResult, CombatAttack attackId, AttackSide side, bool wasHeavy)
		{
			base.ProcessAttackImpactAsTarget(attacker, attackResult, attackId, side, wasHeavy);
			// The hero goes down when a blow takes the last of his health; the fight box then ends
			// the fight as lost.
			if (attackResult == AttackImpactResult.Success && damage <= 0 && !m_isDead)
			{
				m_isDead = true;
				m_anim.SetTrigger("BeginKnockDown");
				PlayCombatSound(CombatSound.Death);
			}
		}
	}
}
