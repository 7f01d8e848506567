using UnityEngine;

namespace ProjectileCombat
{
	/// <summary>
	/// The hero's throw in the recycling mini-game: he holds the next item from the garbage pile
	/// and an upward swipe throws it towards the bins. The swipe's sideways lean turns the throw and
	/// its length sets the throw's speed.
	/// </summary>
	public class HeroThrowGarbage : MonoBehaviour
	{
		// Thrown items by colour, in the garbage pile's order: blue, green, red.
		public Garbage[] m_garbagePrefabs;
		public Transform m_holdTransform;
		public float m_throwAngle = 30f;
		public float m_maxThrowYaw = 30f;
		public float m_minThrowSpeed = 4f;
		public float m_maxThrowSpeed = 12f;
		// A swipe this long, as a share of the screen height, throws at full speed.
		public float m_fullSwipeLength = 0.5f;
		// Time from a throw until the next item is in the hand.
		public float m_reloadTime = 0.5f;

		private Quaternion m_desiredOrientation = Quaternion.identity;
		private bool m_throwing;
		private Garbage m_heldGarbage;
		private float m_reloadTimeLeft;

		// The direction of a straight throw: towards the bins.
		public Quaternion desiredOrientation
		{
			get { return m_desiredOrientation; }
			set { m_desiredOrientation = value; }
		}

		public void BeginThrow()
		{
			m_throwing = true;
			PickUpGarbage();
		}

		public void ForceEndThrow()
		{
			m_throwing = false;
			m_reloadTimeLeft = 0f;
			if (m_heldGarbage != null)
			{
				Destroy(m_heldGarbage.gameObject);
				m_heldGarbage = null;
			}
		}

		public bool ThrowInProgress()
		{
			return m_reloadTimeLeft > 0f;
		}

		public void HandleGesture(Gesture gesture)
		{
			SwipeGesture swipe = gesture as SwipeGesture;
			if (!m_throwing || m_heldGarbage == null || swipe == null || swipe.Move.y <= 0f)
			{
				return;
			}

			Vector2 move = swipe.Move;
			float yaw = Mathf.Clamp(Mathf.Atan2(move.x, move.y) * Mathf.Rad2Deg, -m_maxThrowYaw, m_maxThrowYaw);
			float speed = Mathf.Lerp(m_minThrowSpeed, m_maxThrowSpeed, move.magnitude / (m_fullSwipeLength * Screen.height));
			Vector3 direction = m_desiredOrientation * (Quaternion.Euler(-m_throwAngle, yaw, 0f) * Vector3.forward);

			CharacterPhysics physics = Singleton<TheGame>.Instance.hero.GetComponentInChildren<CharacterPhysics>();
			m_heldGarbage.ThrowProjectile(direction, speed, (physics != null) ? physics.GetAllColliders() : null);
			m_heldGarbage = null;
			GetGarbagePile().GarbageThrown();
			m_reloadTimeLeft = m_reloadTime;
		}

		void Update()
		{
			if (m_reloadTimeLeft > 0f)
			{
				m_reloadTimeLeft -= TimingManager.gameDeltaTime;
				if (m_reloadTimeLeft <= 0f && m_throwing)
				{
					PickUpGarbage();
				}
			}
		}

		private GarbagePile GetGarbagePile()
		{
			TreehouseRecycleMiniGame miniGame = Singleton<TheGame>.Instance.level.currentSection as TreehouseRecycleMiniGame;
			return (miniGame != null) ? miniGame.m_currentGarbagePile : null;
		}

		// Takes the next item off the pile into the hand; nothing when the pile is empty.
		private void PickUpGarbage()
		{
			GarbagePile pile = GetGarbagePile();
			int colour = (pile != null) ? pile.RemoveGarbageItem() : -1;
			if (colour < 0)
			{
				return;
			}

			m_heldGarbage = Instantiate(m_garbagePrefabs[colour]) as Garbage;
			m_heldGarbage.HoldGarbage((m_holdTransform != null) ? m_holdTransform : transform);
		}
	}
}
