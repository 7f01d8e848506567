/*
 * Runs a cutscene section where the player must tap a target, with animation events and taps
 * moving it through its steps. Animation events open the tap window with a looping sound stream,
 * spawn a held mortar and show a target HUD that follows the crane target, detonate the mortar,
 * show the menu and fire the thrusters. A tap on a pickable object while the window is open fires
 * the "DoPlayerInteraction" trigger, swaps to a one-shot stream and hides the HUD. BeginSection
 * resets the two interaction flags and creates the HUD instance, and EndSection destroys it.
 */
using UnityEngine;
using System;

public class BossRail1EndPhaseCutscene : CutsceneSection
{
	/// <summary>
	/// Stream played on a loop while the tap window is open; an empty id plays nothing.
	/// </summary>
	public string m_streamingSoundIdLoop;
	public string m_streamingSoundId2;
	
	/// <summary>
	/// Set by "enable_interaction" and cleared by a successful tap; HandleGesture ignores taps
	/// while it is false.
	/// </summary>
	private bool m_interactionEnabled;
	/// <summary>
	/// Latches to false after a successful tap, so later "enable_interaction" events in the same
	/// run cannot reopen the window.
	/// </summary>
	private bool m_canEnableInteraction;

	/// <summary>
	/// Kept between events so "detonate_projectile" can reach the mortar spawned by
	/// "spawn_projectile".
	/// </summary>
	private MortarProjectile m_mortarProjectile;
	
	public Transform m_projectileTransform;

	public Transform m_craneTargetTransform;
	public GauntletMenu m_menu;
	public GameObject m_TargetHUD;
	private GameObject m_TargetHUDObject;
	private WelvalioTargetHUD m_TargetHUDScript;
	/// <summary>
	/// Three slots filled in order with the corners, inner circle and circle animators, so spawn
	/// and tap can play one state on all of them together.
	/// </summary>
	private Animator[] m_TargetAnimators = new Animator[3];
	/// <summary>
	/// Starts empty so the thruster loops do nothing when anim is null.
	/// </summary>
	protected HeroFootThruster[] m_thrusterEffects = new HeroFootThruster[0];
	protected override void OnAwake()
	{
		base.OnAwake();
		
		if( anim != null )
		{
			// The true argument also collects thrusters on inactive children.
			m_thrusterEffects = anim.GetComponentsInChildren<HeroFootThruster>( true );
		}
	}
	
	public override void BeginSection()
	{
		base.BeginSection();
		
		m_interactionEnabled = false;
		m_canEnableInteraction = true;
		
		if( anim != null )
		{
			// Clears a trigger that may still be set from an earlier run, so the animator does not
			// take the interaction branch before a tap.
			anim.ResetTrigger("DoPlayerInteraction");
		}

		if(m_TargetHUD)
		{
			m_TargetHUDObject = GameObject.Instantiate(m_TargetHUD) as GameObject;
			// Parented under the runtime root and kept hidden until "spawn_projectile" shows it.
			m_TargetHUDObject.transform.SetParent(RuntimeObjects.GetRootObject().transform);
			m_TargetHUDObject.SetActive(false);
			m_TargetHUDScript = m_TargetHUDObject.GetComponent<WelvalioTargetHUD>();
			m_TargetAnimators[0] = m_TargetHUDScript.m_Corners.GetComponent<Animator>();
			m_TargetAnimators[1] = m_TargetHUDScript.m_InnerCircle.GetComponent<Animator>();
			m_TargetAnimators[2] = m_TargetHUDScript.m_Circle.GetComponent<Animator>();
		}

		foreach(HeroFootThruster thruster in m_thrusterEffects)
		{
			// Starts every thruster with the false argument; "big_thrust" calls it again with
			// true.
			thruster.ActivateThruster(false);
		}
	}

	public override void EndSection()
	{
		if(m_TargetHUDObject != null)
		{
			// References are nulled as well, so OnUpdate and later events skip the HUD once it is
			// gone.
			UnityEngine.Object.Destroy(m_TargetHUDObject);
			m_TargetHUDObject = null;
			m_TargetHUDScript = null;
			m_TargetAnimators[0] = null;
			m_TargetAnimators[1] = null;
			m_TargetAnimators[2] = null;
		}
		
		base.EndSection();
	}
	
	protected override void OnUpdate()
	{
		if (m_TargetHUDScript != null && m_TargetHUDScript.m_Panel && m_craneTargetTransform)
		{
			// Converts the world position to screen pixels every frame so the panel stays over the
			// crane target as the camera moves.
			Vector3 position = Camera.main.WorldToScreenPoint(m_craneTargetTransform.position);
			m_TargetHUDScript.m_Panel.transform.position = position;
		}

		base.OnUpdate();
	}
	
	public override void HandleAnimationEvent( string ev )
	{
		switch(ev)
		{
			case "enable_interaction":
				// Only the first event opens the window; repeats are ignored while it is open and
				// after a tap.
				if(m_canEnableInteraction && m_interactionEnabled == false)
				{
					m_interactionEnabled = true;
					
					if( m_streamingSoundEmitter != null )
					{
						// The current stream fades out over 0.1 before the loop starts, so only
						// one emitter is held in m_streamingSoundEmitter.
						Singleton<SoundEffectManager>.Instance.StopClip( m_streamingSoundEmitter, 0.1f );
						m_streamingSoundEmitter = null;
					}
					
					if( m_streamingSoundIdLoop.Length > 0 )
					{
						m_synced = false;
						m_streamingSoundEmitter = Singleton<SoundEffectManager>.Instance.PlayClip( m_streamingSoundIdLoop, 1f, true, null );
						
						if( m_streamingSoundEmitter != null )
						{
							m_streamingSoundEmitter.isLocked = true;
						}
					}
				}
				
				break;
			
			case "spawn_projectile":
			
				if(m_projectileTransform)
				{
					Collider[] ignoreColliders = new Collider[0];
					
					GameData gd = GameData.Get();
					// Level 1 mortar by default; level 2 is used only when
					// "Upgrade_SecondaryFire_Lvl2" is Completed.
					ProjectileType pType = ProjectileType.PlayerMortarLvl1;
					
					ProgressItem item = gd.GetProgressItem<ProgressItem>( "Upgrade_SecondaryFire_Lvl2" );
					if ( item.progressState == ProgressItem.ProgressState.Completed )
					{
						pType = ProjectileType.PlayerMortarLvl2;							
					}
					
					m_mortarProjectile = ProjectileManager.ActiveInstance.CreateProjectile(pType, base.gameObject, m_projectileTransform, m_projectileTransform, ignoreColliders) as MortarProjectile;
					
					if( m_mortarProjectile )
					{
						// The lifetime of -1 and HoldMortar keep the mortar at
						// m_projectileTransform until "detonate_projectile".
						m_mortarProjectile.m_lifeTime = -1;
						m_mortarProjectile.HoldMortar( m_projectileTransform );
						m_mortarProjectile.EnableTrail();
					}

					if( m_TargetHUDObject )
					{
						foreach(Animator animator in m_TargetAnimators)
						{
							// Puts each HUD animator back to "Default", undoing a "Hide" played by
							// an earlier tap.
							animator.Play("Default");
						}
					}
				}
				// The HUD is shown even when m_projectileTransform is unset and no mortar spawns.
				if(m_TargetHUDObject)
				{
					m_TargetHUDObject.SetActive(true);
				}
					
				break;
				
			case "detonate_projectile":
			
				if( m_mortarProjectile )
				{
					// Clears dontKillPlayer before the mortar detonates.
					m_mortarProjectile.dontKillPlayer = false;
					m_mortarProjectile.Detonate();
				}
				
				break;
				
			case "show_menu":
				if( m_menu != null )
				{
					m_menu.Show();
					m_menu.Lock();
				}
				break;
			case "big_thrust":
				foreach( HeroFootThruster thruster in m_thrusterEffects )
				{
					thruster.ActivateThruster(true);
				}
				break;

			default:
			
				break;
		}
		
		// The base class still receives every event, including the ones handled here.
		base.HandleAnimationEvent( ev );
	}
	
	public override void HandleGesture( Gesture gesture )
	{
		if ( gesture is TapGesture && m_interactionEnabled == true )
		{
			PickableObject pickTarget = Singleton<ObjectPicker>.Instance.PickObject( gesture.Position );
			if ( pickTarget != null )
			{
				// Both flags close, so one tap triggers the interaction once.
				m_interactionEnabled = false;
				m_canEnableInteraction = false;
				
				if( anim != null )
				{
					// The trigger and sound swap need anim, but the HUD below hides either way.
					anim.SetTrigger("DoPlayerInteraction");
					
					if( m_streamingSoundEmitter != null )
					{
						Singleton<SoundEffectManager>.Instance.StopClip( m_streamingSoundEmitter, 0.1f );
						m_streamingSoundEmitter = null;
					}
					
					if( m_streamingSoundId2.Length > 0 )
					{
						m_synced = false;
						// The false argument plays the second stream once rather than on a loop.
						m_streamingSoundEmitter = Singleton<SoundEffectManager>.Instance.PlayClip( m_streamingSoundId2, 1f, false, null );
						
						if( m_streamingSoundEmitter != null )
						{
							m_streamingSoundEmitter.isLocked = true;
						}
					}
				}
				if(m_TargetHUDObject)
				{
					
					foreach(Animator animator in m_TargetAnimators)
					{
						animator.Play("Hide");
					}
				}
			}
		}
		
		base.HandleGesture(gesture);
	}
}
