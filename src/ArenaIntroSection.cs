/*
 * Arena intro cutscene section that drives the hero's foot thrusters, landing effects and spawn
 * from animation event strings. OnAwake finds the thrusters and spawn effect on anim once,
 * switches the thrusters off and shrinks the root bone. HandleAnimationEvent then runs the base
 * handler and reacts to four event names, ignoring any other.
 */
using UnityEngine;

public class ArenaIntroSection: CutsceneSection
{
	private HeroFootThruster [] m_thrusterEffects;

	public GameObject m_landingEffectsPrefab;
	public Transform m_landingEffectsTransform;

	private SpawnEffect m_heroSpawnEffects;

	protected override void OnAwake () {
		base.OnAwake ();

		if (anim != null) {
			// Passing true includes inactive children, so thrusters on disabled objects are
			// collected too.
			m_thrusterEffects = anim.GetComponentsInChildren <HeroFootThruster> (true);
			foreach (HeroFootThruster ft in m_thrusterEffects) {
				ft.DeactivateThruster ();
			}
			m_heroSpawnEffects = anim.GetComponent <SpawnEffect> ();
			if (m_heroSpawnEffects) {
				// Shrinks the hero to 0.001 scale before its spawn.
				m_heroSpawnEffects.m_rootBone.transform.localScale = new Vector3 (0.001f, 0.001f, 0.001f);
			}

		}

	}

	public override void HandleAnimationEvent (string ev) {
		base.HandleAnimationEvent (ev);
		switch (ev) {
			
		case "hero_land":
			// Null when anim was missing at awake, hence the guard in each thruster case.
			if (m_thrusterEffects != null) {
				foreach (HeroFootThruster ft in m_thrusterEffects) {
					ft.DeactivateThruster ();
				}
			}


			if (m_landingEffectsPrefab != null && m_landingEffectsTransform != null) {
				GameObject landEffect = Instantiate (m_landingEffectsPrefab.gameObject, m_landingEffectsTransform.position, m_landingEffectsTransform.rotation) as GameObject;
				landEffect.transform.parent = RuntimeObjects.GetRootObject ().transform;
				// The effect is parented under the runtime root and removed after 7 seconds.
				Destroy (landEffect, 7f);
			}

			// destroy fractured pieces that might be in the area : 
			if (m_landingEffectsTransform != null) {
				// Fracturable scenery active within 10 units of the landing point is swapped for
				// its fractured version.
				Collider[] overlappedShards = Physics.OverlapSphere(m_landingEffectsTransform.position, 10f);  
				for (int i = 0; i < overlappedShards.Length; i ++) {
					FracturableScenery fs = overlappedShards[i].gameObject.GetComponent <FracturableScenery>();
					if (fs && fs.gameObject.activeSelf) {
						fs.ReplaceStaticMeshWithFractured(new Vector3(), false, true);
					}
				}
			}
			break;


		case "BigThrustStart":
			if (m_thrusterEffects != null) {
				foreach (HeroFootThruster ft in m_thrusterEffects) {
					ft.EnableBigThrust ();
				}
			}
			break;

		case "BigThrustStop":
			if (m_thrusterEffects != null) {
				foreach (HeroFootThruster ft in m_thrusterEffects) {
					ft.DisableBigThrust ();
				}
			}
			break;

		case "spawn_player":
			if (m_heroSpawnEffects) {
				// The static flag is raised only around this Spawn call and lowered right after.
				SpawnEffect.doSpawnEffects = true;
				m_heroSpawnEffects.Spawn ();
				SpawnEffect.doSpawnEffects = false;
			}
			break;
		default:
			break;
		}
	}
}
