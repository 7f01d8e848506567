using UnityEngine;
using System.Collections.Generic;

namespace ProjectileCombat
{
	/// <summary>
	/// The hero in an arena: swipes left and right move him between the arena's navigation nodes
	/// (taking cover at cover nodes), taps shoot at what they pick, a tapped enemy missile is caught
	/// to be thrown back, and a downward drag aims and throws a mortar (MortarAim).
	/// </summary>
	public class HeroProjectileCombat : ProjectileCombatBase
	{
		public MissileCameraManager missileCameraManager;
		// Where enemies aim their missiles at the hero.
		public Transform m_mortarTarget;
		public Transform m_mortarAimAnchorTransform;
		public Transform m_rightMortarHoldTransform;
		public MortarAim m_mortarAim = new MortarAim();
		// A missile being caught is in the hand once it is this close to it.
		public float m_catchRadius = 1.0f;

		private NavigationNode m_currentNode;
		private List<NavigationNode> m_navigationQueue = new List<NavigationNode>();
		private MortarBase m_catchingMortar;
		private Quaternion m_desiredOrientation = Quaternion.identity;

		// The direction the hero faces when he has nothing else to face (the arena's forwards).
		public Quaternion desiredOrientation
		{
			get { return m_desiredOrientation; }
			set { m_desiredOrientation = value; }
		}

		public override void OnAwake()
		{
			if (missileCameraManager == null)
			{
				missileCameraManager = GetComponentInChildren<MissileCameraManager>();
			}
		}

		public override void OnStart()
		{
			m_mortarAim.DoStart(this);
		}

		public override void BeginCombat()
		{
			base.BeginCombat();

			// Arena moves between nodes are dashes; their end carries on the queued navigation.
			HeroControlScript hero = Singleton<TheGame>.Instance.hero;
			hero.allowJump = false;
			hero.allowDash = true;
			hero.rollIntoCover = true;
			hero.SetPrefersToFaceDirection(true, m_desiredOrientation * Vector3.forward);
			if (m_currentNode != null)
			{
				MoveToNode(m_currentNode);
			}
		}

		public override void EndCombat()
		{
			CancelMortarAiming();
			ClearCatch();
			ClearNavigationQueue();
			base.EndCombat();
		}

		public NavigationNode GetCurrentNavigationNode()
		{
			return m_currentNode;
		}

		// The hero goes to it when combat begins.
		public void SetStartNavigationNode(NavigationNode node)
		{
			ClearNavigationQueue();
			m_currentNode = node;
		}

		public void ClearNavigationQueue()
		{
			m_navigationQueue.Clear();
		}

		// Starts the next queued move once the hero has stopped.
		public void UpdateNavigation()
		{
			HeroControlScript hero = Singleton<TheGame>.Instance.hero;
			if (m_navigationQueue.Count == 0 || hero.IsMovingToPosition() || hero.IsRolling())
			{
				return;
			}

			NavigationNode node = m_navigationQueue[0];
			m_navigationQueue.RemoveAt(0);
			MoveToNode(node);
		}

		private void MoveToNode(NavigationNode node)
		{
			HeroControlScript hero = Singleton<TheGame>.Instance.hero;
			m_currentNode = node;
			if (node.m_isCoverNode)
			{
				hero.MoveToPosition(node.transform.position);
				hero.EnterCover(node.transform.rotation, false);
			}
			else
			{
				hero.ExitCover();
				hero.MoveToPosition(node.transform.position);
			}
		}

		public void HandleGesture(Gesture gesture)
		{
			if (!IsInCombat() || IsCombatPaused() || IsDead())
			{
				return;
			}

			m_mortarAim.DoHandleGesture(this, gesture);
			if (m_mortarAim.mortarAimActive)
			{
				return;
			}

			SwipeGesture swipe = gesture as SwipeGesture;
			if (swipe != null)
			{
				// Swipes made while moving queue up from where the hero will be.
				NavigationNode from = (m_navigationQueue.Count > 0) ? m_navigationQueue[m_navigationQueue.Count - 1] : m_currentNode;
				NavigationNode to = null;
				if (from != null && swipe.Direction == FingerGestures.SwipeDirection.Left)
				{
					to = from.GetNodeToLeft();
				}
				else if (from != null && swipe.Direction == FingerGestures.SwipeDirection.Right)
				{
					to = from.GetNodeToRight();
				}

				if (to != null && to.m_active)
				{
					m_navigationQueue.Add(to);
					UpdateNavigation();
				}
				return;
			}

			if (gesture is TapGesture && !Singleton<TheGame>.Instance.tapToShootDisabled)
			{
				PickableObject picked = Singleton<ObjectPicker>.Instance.PickObject(gesture.Position);
				HeroAutoTargeting weapon = Singleton<TheGame>.Instance.hero.activeAutoTargetingWeapon;
				if (picked != null && weapon != null)
				{
					weapon.BeginAutoTargeting(picked.gameObject);
				}
			}
		}

		// An enemy missile can be caught while the hero's hands are free.
		public bool CanTapMissile()
		{
			return IsInCombat() && !IsCombatPaused() && !IsDead()
				&& m_catchingMortar == null && m_mortarAim.heldMortar == null && !m_mortarAim.mortarAimActive;
		}

		public void CatchMissile(ProjectileBase projectile)
		{
			MortarBase mortar = projectile as MortarBase;
			if (mortar == null || !CanTapMissile())
			{
				return;
			}

			m_catchingMortar = mortar;
			ClearNavigationQueue();
			Singleton<TheGame>.Instance.hero.ExitCover();
			m_anim.SetInteger("CatchState", 1);
		}

		public bool IsCatching()
		{
			return m_catchingMortar != null;
		}

		public void ClearCatch()
		{
			if (m_catchingMortar != null)
			{
				m_catchingMortar = null;
				m_anim.SetInteger("CatchState", 0);
			}
		}

		public void CancelMortarAiming()
		{
			m_mortarAim.CancelMortarAiming();
		}

		// The missile becomes the hero's own held mortar when it reaches his hand; it is then aimed
		// and thrown like any mortar.
		private void UpdateCatch()
		{
			if (m_catchingMortar == null)
			{
				return;
			}

			MortarBase mortar = m_catchingMortar;
			if (!mortar.gameObject.activeInHierarchy || mortar.hasDetonated)
			{
				ClearCatch();
			}
			else if ((mortar.GetTransform().position - m_rightMortarHoldTransform.position).magnitude <= m_catchRadius)
			{
				m_catchingMortar = null;
				LiveEnemies.Remove(mortar.gameObject);
				mortar.Create(gameObject, m_rightMortarHoldTransform, null, m_physics.GetWeaponCollisionColliders());
				mortar.HoldMortar(m_rightMortarHoldTransform);
				mortar.GetComponent<Rigidbody>().velocity = Vector3.zero;
				m_mortarAim.heldMortar = mortar;
			}
		}

		public override void OnUpdate()
		{
			UpdateCatch();
			UpdateNavigation();
			m_mortarAim.UpdateMortarAiming();
			m_mortarAim.DoUpdate();
		}

		// The throw animation lets go of the mortar.
		public override bool OnProcessAnimationEvent(string ev)
		{
			if (ev == "ReleaseProjectile")
			{
				m_mortarAim.ThrowAimedMortar();
				return true;
			}
			return false;
		}
	}
}
