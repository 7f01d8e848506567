using System;
using UnityEngine;



namespace ProjectileCombat
{
	// Mortar behaviour used by HeroProjectileCombat for throwing mortars
	[Serializable]
	public class MortarAim
	{
		// ----------------------------------------------------------------
		//								Types
		// ----------------------------------------------------------------
		[Serializable]
		public class MortarUnlock
		{
			public string				m_requiredProgressItem;
			public ProjectileType		m_projectileType;
		}
		
		/// <summary>
		/// TouchDownRelative measures the drag from the touch; PlayerRelative measures it from the
		/// hero's screen position.
		/// </summary>
		public enum MortarAimMode
		{
			TouchDownRelative,
			PlayerRelative,
		}
		
		// ----------------------------------------------------------------
		//								Public Members
		// ----------------------------------------------------------------
		public ProjectileType			m_currentProjectileType;

		public float					m_mortarMinVAngle = 10.0f;
		public float					m_mortarMaxVAngle = 45.0f;
		public float					m_mortarAimHScale = 4.0f;
		public float					m_mortarAimVScale = 4.0f;
		public MortarUnlock[]			m_projectileUpgrades;
		public MortarAimMode			m_mortarAimMode;
		
		public float					m_minThrowStrength = 8.0f;
		public float					m_maxThrowStrength = 25.0f;
		
		public float					m_mortarAimMaxHRotate = 65.0f;
		public float					m_mortarAimTimeScale = 0.25f;
		
		public float 					m_curAimDuration = 0.0f;
		public float					m_mortarCharge { get; set; }
		public bool						m_mortarIsActive { get; set; }
		public bool						m_snapMortarToNearbyTargets;
		
        public bool                     mortarAimActive { get { return m_mortarAimActive; } }

        public MortarBase heldMortar { get { return m_heldMortar;} set { m_heldMortar = value; } }

		
		// ----------------------------------------------------------------
		//								Private Members
		// ----------------------------------------------------------------
		private int   						m_mortarAimFingerIndex = -1;
		
		private bool						m_mortarIsUnlocked;
		private bool						m_mortarAimActive = false;
		private Vector2						m_mortarAimNeutralFingerPosition = Vector2.zero;
		private Vector2						m_mortarAimFingerPosition = Vector2.zero;
		private Vector2						m_horizontalMortarLaunchDir = Vector2.one;
		private bool						m_mortarAimValid = false;
		private float                   	m_mortarAngle = 0.0f;
		private float                   	m_mortarSpeed = 0.0f;
		private float						m_mortarAimRotate = 0.0f;
		private HeroProjectileMortarPath	m_mortarPath = null;
		
		public  float						m_maxAimDuration = 2.0f;
		public float						m_mortarChargeTime = 5.0f;
		
		
		private MortarBase					m_heldMortar = null;
		private bool 						bFirstMortarUse = true;
		private bool 						m_cameraPanNeedsFastReturn = false;
		private float 						m_mortarAimEndTime = 0.0f;

		private bool 						m_shouldDischarge = false;

		private HeroProjectileCombat		m_combat = null;
		
		// ----------------------------------------------------------------
		//								Public Methods
		// ----------------------------------------------------------------
		// Called at startup
		public void DoStart(HeroProjectileCombat combat)
		{			
			ApplyMortarUpgrades();
			
			// Start with a full mortar charge
			m_mortarCharge = 1.0f;
			
			m_combat = combat;
			m_mortarPath = m_combat.GetComponent<HeroProjectileMortarPath>();
		}
		
		// Determine what mortar type we have unlocked, based on progress items that the Player may have obtained through the app
		private void ApplyMortarUpgrades()
		{
			m_mortarIsUnlocked = false;
			GameData gameData = GameData.Get();
			// A later completed entry overrides an earlier one, so array order sets priority. With
			// no completed entry the mortar stays locked and gestures are ignored.
			foreach (MortarUnlock theProjectileUpgrade in m_projectileUpgrades)
			{
				ProgressItem progressItem = gameData.GetProgressItem<ProgressItem>(theProjectileUpgrade.m_requiredProgressItem);
				Starship.Assert(progressItem != null, "Couldn't find projectile upgrade's progress item : " + theProjectileUpgrade.m_requiredProgressItem);
				
				if (progressItem.progressState == ProgressItem.ProgressState.Completed)
				{
					m_currentProjectileType = theProjectileUpgrade.m_projectileType;
					m_mortarIsUnlocked = true;
				}
			}
		}
		
		// Called every frame
		public void DoUpdate()
		{
			if (TimingManager.IsPaused) return;

			m_mortarCharge = 1;
			if (m_curAimDuration >= 0)
			{
				// Real time is used so the 0.25 slow motion does not stretch the 2 second limit.
				m_curAimDuration -= TimingManager.realDeltaTime;
				if (m_curAimDuration < 0)
				{
					TimingManager.SetTimeScale(1.0f, 0.5f);
					Singleton<BulletTimeEffects>.Instance.ExitBulletTime();
				}
			}
		}


		
		// Start aiming once we've registered a swipe
		private void BeginMortarAiming(ProjectileType mortar, FingerGestures.Finger finger)
		{
			// If hero isn't holding a mortar and the mortar isn't charged, bail
			if (m_heldMortar == null && m_mortarCharge <= 0.99f)
				return;

			if (bFirstMortarUse)
			{
				// The field caches the saved flag, so SaveData is read at most once per session
				// and the analytics event is sent only once per save.
				bFirstMortarUse = SaveData.GetBool("FirstMortarUse", true);
				if (bFirstMortarUse)
				{
					bFirstMortarUse = false;
					SaveData.SetBool("FirstMortarUse", false);
					analyticsSend.SendEvent(analytics_events.mortar_used);
				}
			}

			m_mortarAimActive = true;
			m_mortarAngle = m_mortarMinVAngle;
			m_mortarAimRotate = 0.0f;

			if (m_mortarAimMode == MortarAimMode.TouchDownRelative)
			{
				// X comes from the touch-down point but Y from the current finger, so the vertical
				// offset starts at zero and the aim starts invalid.
				m_mortarAimNeutralFingerPosition.x = finger.StartPosition.x;
				m_mortarAimNeutralFingerPosition.y = finger.Position.y;
			}
			else
			{
				Vector3 neutralPosition = Camera.main.WorldToScreenPoint(m_combat.m_mortarAimAnchorTransform.position);
				m_mortarAimNeutralFingerPosition.x = neutralPosition.x;
				m_mortarAimNeutralFingerPosition.y = neutralPosition.y;
			}
			m_mortarAimFingerPosition = finger.Position;
			
			// Save the finger so we can track it as it moves
			m_mortarAimFingerIndex = finger.Index;

			m_combat.GetAnimator().ResetTrigger("DoThrow");
			m_combat.GetAnimator().SetTrigger("BeginThrow");
			m_combat.GetAnimator().applyRootMotion = false;

			HeroControlScript hero = Singleton<TheGame>.Instance.hero;
			if (hero.IsInCover())
				hero.ExitCover();

			m_mortarPath.enabled = true;


			// Don't actually discharge your mortar until you've used it, 
			m_shouldDischarge = m_heldMortar == null;
		
			if (!m_heldMortar)
			{
				m_heldMortar = Singleton<TheGame>.Instance.projectileManager.CreateProjectile(mortar, m_combat.gameObject, m_combat.m_rightMortarHoldTransform, null, m_combat.GetPhysics().GetWeaponCollisionColliders()) as MortarBase;
			}

			// Enter bullettime
			TimingManager.SetTimeScale(m_mortarAimTimeScale, 0.5f);
			// Counted down in real seconds in DoUpdate; when it drops below zero, time scale is
			// restored while aiming stays active. -1 means no countdown is running.
			m_curAimDuration = m_maxAimDuration;
			if (Singleton<BulletTimeEffects>.Instance)
				Singleton<BulletTimeEffects>.Instance.EnterBulletTime(true);

			m_mortarAimValid = false;
			
			// UPDATE: set a holding the mortar position so finger position will be referenced from where hero is holding mortar
			if (m_mortarAimMode == MortarAimMode.PlayerRelative)
			{
				Vector3 neutralPosition = Camera.main.WorldToScreenPoint(m_combat.m_rightMortarHoldTransform.position);
				m_mortarAimNeutralFingerPosition.x = neutralPosition.x;
				m_mortarAimNeutralFingerPosition.y = neutralPosition.y;
			}

			m_cameraPanNeedsFastReturn = false;
		}
		
		// Update mortar aiming from relationship between initial position and current position
		public void UpdateMortarAiming()
		{
			if (m_mortarAimActive == false || m_combat == null)
				return;

			var prevLayerState = m_combat.GetAnimState().GetLayerState(AnimState.Layer.Main);
			// Idle means the throw state was dropped and must be requested again. Shot means the
			// throw animation has fired, so the path is hidden and aiming is frozen.
			if (prevLayerState == AnimState.State.Idle)
			{
				// Request anim layer state if the state has reset
				m_combat.GetAnimator().SetTrigger("BeginThrow");
			}
			else if (prevLayerState == AnimState.State.Shot)
			{
				m_mortarPath.enabled = false;
				m_mortarAimValid = false;
				return;
			}

			Vector2 offsetVector = m_mortarAimFingerPosition - m_mortarAimNeutralFingerPosition;
			// Aiming counts as valid only while the finger sits below the neutral point, since
			// Unity screen y grows upward; releasing above it cancels instead of throwing.
			m_mortarAimValid = offsetVector.y < 0;
			
			float horzRelativePos = Mathf.Clamp(-offsetVector.x * m_mortarAimHScale / Screen.height, -1.0f, 1.0f);
			// Offsets are divided by screen height so a drag covers the same share of the screen
			// at any resolution. With a 1000 px screen and a scale of 4, dragging 125 px down
			// gives 0.5 and 250 px saturates at 1. Horizontal is -1..1 and vertical 0..1.
			float vertRelativePos = Mathf.Clamp01(-offsetVector.y * m_mortarAimVScale / Screen.height);
			
			ShootingGalleryCamera cameraInstance = ShootingGalleryCamera.GetActiveInstance();
			if (cameraInstance != null)
			{
				cameraInstance.SetNormalisedPanning(horzRelativePos, vertRelativePos, 0.025f);
				cameraInstance.aimZoom = true;
			}
			
			// Convert relative pos to angle
			float vAngleDiff = m_mortarMaxVAngle - m_mortarMinVAngle;
			// With the defaults and vertRelativePos 0.5, the angle is 10 + 35 * 0.5 = 27.5
			// degrees.
			m_mortarAngle = m_mortarMinVAngle + vAngleDiff * vertRelativePos;
			m_mortarAimRotate = m_mortarAimMaxHRotate * horzRelativePos;
			
			// Express mortar angle back in normalised form for use when computing speed
			float angleAlpha = (m_mortarAngle - m_mortarMinVAngle) / (m_mortarMaxVAngle - m_mortarMinVAngle);
			float speed = m_minThrowStrength + (m_maxThrowStrength - m_minThrowStrength) * angleAlpha;
			m_mortarSpeed = speed;
			
			// Set mortar path to have correct position
			if(m_mortarPath != null && m_heldMortar != null)
			{
				m_mortarPath.enabled = true;
				
				// Set horzMortarLaunchDir
				m_horizontalMortarLaunchDir.x = m_combat.transform.forward.x;
				m_horizontalMortarLaunchDir.y = m_combat.transform.forward.z;
				m_horizontalMortarLaunchDir.Normalize();
				
				// Direction and speed go by ref, so the path may overwrite them, and
				// ThrowAimedMortar launches with whatever values it leaves.
				m_mortarPath.UpdateParabola(0.175f, 8.0f, m_heldMortar.transform.position, ref m_horizontalMortarLaunchDir, m_mortarAngle, ref m_mortarSpeed, m_mortarAimValid, m_snapMortarToNearbyTargets, 0.75f, Color.green, m_combat.gameObject);
			}
			
			// Rotate the character based on the horzRelative..
			Quaternion aimQuat = Quaternion.AngleAxis(m_mortarAimRotate, Vector3.up);
			Singleton<TheGame>.Instance.hero.SetPrefersToFaceDirection(true, (aimQuat * m_combat.desiredOrientation * Vector3.forward), 0.85f);

			// Set the throw strength animation parameter.
			m_combat.GetAnimator().SetFloat("ThrowStrength", angleAlpha);
		}
		
		// Cancel mortar aiming
		public void CancelMortarAiming()
		{
			// We must destroy the Held mortar if it has been created
			if (m_heldMortar != null)
			{
				// Jump to state after throw state
				m_combat.GetAnimator().SetInteger("CatchState", 2);
				m_heldMortar.CancelThrow();
				m_heldMortar = null;
			}

			if (m_mortarAimActive == false)
				return;
			
			m_combat.GetAnimator().SetTrigger("CancelThrow");
			m_combat.GetAnimator().applyRootMotion = true;
			
			
			m_mortarPath.enabled = false;
			
			if (m_combat.GetCurrentNavigationNode())
				Singleton<TheGame>.Instance.hero.SetPrefersToFaceDirection(true, m_combat.GetCurrentNavigationNode().transform.rotation * Vector3.forward, 0.1f);
			else
				Singleton<TheGame>.Instance.hero.SetPrefersToFaceDirection(true, m_combat.desiredOrientation * Vector3.forward, 0.1f);
			
			m_mortarAimActive = false;
			m_mortarAimFingerIndex = -1;
			
			TimingManager.SetTimeScale(1.0f, 0.2f);
			m_curAimDuration = -1;
			if (Singleton<BulletTimeEffects>.Instance)
				Singleton<BulletTimeEffects>.Instance.ExitBulletTime();
			
			ShootingGalleryCamera cameraInstance = ShootingGalleryCamera.GetActiveInstance();
			if (cameraInstance != null)
			{
				cameraInstance.SetNormalisedPanning(0.0f, 0.0f, 0.3f);
				cameraInstance.aimZoom = false;
			}
			
		}

		private void BeginThrowAimedMortar()
		{
			TimingManager.SetTimeScale(1.0f, 0);
			m_curAimDuration = -1;

			m_combat.GetAnimator().SetTrigger("DoThrow");
			m_combat.GetAnimator().applyRootMotion = true;
		}

		// Throw the aimed mortar
		public void ThrowAimedMortar()
		{
			if(m_mortarAimActive == false)
				return;
			
			ShootingGalleryCamera cameraInstance = ShootingGalleryCamera.GetActiveInstance();
			
			// Stop casting our turret ray (shows flight path)
			m_mortarPath.enabled = false;

			if (m_shouldDischarge) {
				m_mortarCharge = 0;
			}

			if (m_heldMortar != null)
			{
				// Rebuilds a 3D direction from the XZ heading. A negative turn about the right
				// axis tilts forward upward, giving (0, sin a, cos a) in heading space.
				Vector3 launchDir = new Vector3(m_horizontalMortarLaunchDir.x, 0, m_horizontalMortarLaunchDir.y);
				launchDir.Normalize();
				launchDir = (Quaternion.LookRotation(launchDir) * Quaternion.AngleAxis(-m_mortarAngle, Vector2.right) * Vector3.forward);


				// Fire away!
				m_heldMortar.ThrowMortar(launchDir, m_mortarSpeed, m_combat.GetPhysics().GetWeaponCollisionColliders(), false);
				
				// Turn on tracking camera
				if (m_combat.missileCameraManager)
				{
					m_combat.missileCameraManager.BeginTrackMortar(m_heldMortar, m_mortarPath, m_mortarSpeed);
				}

				// Rotate the character to the direction we threw the projectile.
				Singleton<TheGame>.Instance.hero.SetPrefersToFaceDirection(true, (m_combat.desiredOrientation * Vector3.forward), 0.1f);

				m_mortarAimActive = false;
				m_mortarAimFingerIndex = -1;
				
				// Cleared so a later CancelMortarAiming cannot cancel a mortar already in flight.
				m_heldMortar = null;
			}
			
			if (Singleton<BulletTimeEffects>.Instance)
				Singleton<BulletTimeEffects>.Instance.ExitBulletTime();
			
			
			if (cameraInstance != null)
			{
				m_cameraPanNeedsFastReturn = true;
				m_mortarAimEndTime = Time.time;
				
				// The slow 5 second return lets the camera linger after a throw; the next gesture
				// shortens it.
				cameraInstance.SetNormalisedPanning(0.0f, 0.0f, 5.0f);
				cameraInstance.aimZoom = false;
			}
		}

		// ----------------------------------------------------------------
		//								Private Methods
		// ----------------------------------------------------------------
		
		// Check for swipes on the screen, if we detect one we run our mortar aiming code, where we aim the mortar in relation to the
		// fling gesture we performed
		public void DoHandleGesture(HeroProjectileCombat combat, Gesture gesture)
		{
			if (m_mortarIsUnlocked == false || CharacterIntroductions.Instance.IsIdle == false)
				return;
			
			// Only a gesture that starts after the throw triggers the quick 0.1 second camera
			// return.
			if(m_cameraPanNeedsFastReturn && gesture.StartTime > m_mortarAimEndTime)
			{
				m_cameraPanNeedsFastReturn = false;
				ShootingGalleryCamera cameraInstance = ShootingGalleryCamera.GetActiveInstance();
				
				if (cameraInstance != null)
				{
					cameraInstance.SetNormalisedPanning(0.0f, 0.0f, 0.1f);
					cameraInstance.aimZoom = false;
				}
			}
			
			// We want to know what the Player is doing when they are throwing a mortar
			HeroControlScript hero = Singleton<TheGame>.Instance.hero;

			var tap = gesture as TapGesture;
			if (tap != null) {
				if (m_mortarAimActive) {
					foreach (FingerGestures.Finger finger in gesture.Fingers) {
						// A tap by the aiming finger cancels the aim.
						if (finger.Index == m_mortarAimFingerIndex) {
							CancelMortarAiming();
							break;
						}
					}
				}
			}
			
			var swipe = gesture as DragGesture;
			if (swipe != null)
			{
				// Check that this isn't a drag-and-drop/pinch type gesture by checking finger count
				if (swipe.Recognizer.RequiredFingerCount != 1) {
					return;
				}

				if (swipe.Phase == ContinuousGesturePhase.Ended)
				{
					if (m_mortarAimActive)
					{
						// If this is the aim launch gesture, then throw it or drop/cancell it			
						if (m_mortarAimValid)
						{
							// Only triggers the throw animation and restores time; aiming stays
							// active until ThrowAimedMortar launches.
							BeginThrowAimedMortar();
						}
						else
						{
							CancelMortarAiming();
						}
					}
				}
				else if (swipe.Phase == ContinuousGesturePhase.Updated || swipe.Phase == ContinuousGesturePhase.Started)
				{
					// If our finger is in flight, then the player is still either aiming the mortar, or waiting for it to land to look around
					if (m_mortarAimActive)
					{
						// Update the mortar's current position, which is also the finger position
						m_mortarAimFingerPosition = swipe.Position;
					}
					else if (hero.IsMovingToPosition() == false && hero.IsRolling() == false && (!hero.shield || !hero.shield.IsShieldActive()))
					{
						if (swipe.Phase == ContinuousGesturePhase.Started)
						{
							// Check if the player tried to start throwing a mortar in an acceptable direction.
							Vector2 swipeVector = swipe.Position - swipe.StartPosition;
							// Accepts swipes within 45 degrees of straight down. (1, -1) gives
							// exactly 45 and is rejected. A zero-length swipe normalises to zero,
							// giving 90. The clamp keeps Acos inside its domain.
							float swipeVectorNorm = Vector2.Dot(swipeVector.normalized, -Vector2.up);
							float swipeAngle = Mathf.Acos(Mathf.Clamp(swipeVectorNorm, -1f, 1f)) * Mathf.Rad2Deg;
							if( swipeAngle < 45 )
							{
								// Throw this as an aiming swipe if the hero isn't moving to a position
								if (hero.IsMovingToPosition() == false || hero.DistanceFromPosition() <= 0.5f)
								{
									// Throw this as an aiming swipe if the hero isn't rolling
									if (hero.IsRolling() == false && hero.IsInCover()==false && hero.GetHeroProjectileCombatController().IsCatching()==false)
									{
										// Make sure we have some mortar to throw, since we only check this upon initial swipe
										if(ProjectileManager.ActiveInstance.CanCreateProjectile( m_currentProjectileType ))
										{
											// When the swipe begins, start aiming the mortar
											BeginMortarAiming(m_currentProjectileType, gesture.Fingers[0]);
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
