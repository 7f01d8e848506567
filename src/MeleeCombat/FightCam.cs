using UnityEngine;
using System.Collections.Generic;

namespace MeleeCombat {
	/// <summary>
	/// Maps an attack to a location the camera travels to, over time seconds, following
	/// velocityCurve.
	/// </summary>
	[System.Serializable]
	public class AttackCameraModifier {
		public CombatAttack attackID = CombatAttack.NoAttack;
		public Transform location;
		public float time = 3.0f;
		public bool hold = false;
		public AnimationCurve velocityCurve;
		public float m_bulletTime = 1f;
	}
	
	public class FightCam : CameraBase {
		
		[Group("Target")]
		public Transform target;
		
		[Group("Attack Modifiers")]
		public List<AttackCameraModifier> attackModifiers;
		private AttackCameraModifier currentModifier;
		private float elapsedTime;
		private Vector3 lastPosition;
		private bool holding;
		
		[Group("Noise")]
		public bool addNoise;
		[Group("Noise")]
		public float noiseAmplitude = 0.01f;
		[Group("Noise")]
		public float noiseFrequency = 1.7f;
		[Group("Noise")]
		private float noiseTime;
		
		public override void OnStart () {
			gameObject.SetActive(false);
			cameraName = "FightCam";
			currentModifier = null;
			lastPosition = gameObject.transform.position;
			holding = false;
		}

		public override void CameraMakeActive () {
			currentModifier = null;
			lastPosition = GetCameraPosition();
			base.CameraMakeActive();
		}
		
		public override void SetTarget (Transform newTarget) {
			target = newTarget;
		}
		
		public void SetAttack(CombatAttack attack) {
			foreach (AttackCameraModifier i in attackModifiers) {
				// A NoAttack entry acts as a fallback. Each match restarts the move and may set
				// the time scale. Only an exact match stops the search, so a later fallback entry
				// overrides an earlier one.
				if(i.attackID == attack || i.attackID==CombatAttack.NoAttack) {
					// Cut away to the new mod
					lastPosition = GetCameraPosition();
					currentModifier = i;
					elapsedTime = 0.0f;
					holding= i.hold;
					if (i.m_bulletTime>0) {
						// A bullet time of zero or less leaves the time scale alone.
						TimingManager.SetTimeScale(i.m_bulletTime, 1f);
					}
					// Abort search on a strong match
					if(i.attackID == attack)
                        return;
				}
			}
		}
		
		public void SetHeavyAttackRelease() {
			holding = false;
		}
		
		public void SetHit(CombatReactions hitID) {
			holding = false;
		}
		
		public override void CameraUpdate() {
			// make sure we use the actual gameobject position, not the (blended) position reported by BaseCam
			Vector3 pos = gameObject.transform.position;
			
			if(currentModifier != null) {
				if (holding) {
					// evaluate curve at current position
					float normalisedCurrent = Mathf.Clamp01((elapsedTime)/currentModifier.time);
					float outputCurrent = currentModifier.velocityCurve.Evaluate(normalisedCurrent);
					// evaluate curve at position with another time increment added
					float normalisedNext = Mathf.Clamp01((elapsedTime+TimingManager.realDeltaTime)/currentModifier.time);
					float outputNext = currentModifier.velocityCurve.Evaluate(normalisedNext);
					// only advance while this time increment increases the camera influence
					if (outputNext>outputCurrent) {
						elapsedTime += TimingManager.realDeltaTime;
					}
				}
				else {
					// Real time is used, so bullet time doesn't slow the camera move.
					elapsedTime += TimingManager.realDeltaTime;
				}
				// calculate normalised position (t) along the curve
				float fixedLerp = Mathf.Clamp01(elapsedTime/currentModifier.time);
				// lerp between start and source
				pos = Vector3.Lerp(lastPosition, gameObject.transform.position, fixedLerp);
				// lerp between start+source and destination
				float track = currentModifier.velocityCurve.Evaluate(fixedLerp);
				pos = Vector3.Lerp(pos, currentModifier.location.position, track);
				
				// END
				if (fixedLerp>=1.0) {
					// The next frame uses the transform position directly, so a curve ending above
					// 0 makes the camera jump back.
					currentModifier = null;
				}
			}
			
			// rotation needs to look at the target if there is one, otherwise keep the rotation as is.
			Vector3 targetPos = Vector3.zero;
			if (target!=null)
				targetPos = target.position;
			
			if (addNoise) {
				noiseTime += TimingManager.realDeltaTime;
				
				// Summed sines at non-integer frequency ratios keep the pattern from repeating
				// quickly. The offset per axis stays within 1.5 times the amplitude.
				float xOff = Mathf.Sin(noiseFrequency * noiseTime) * noiseAmplitude;
				float yOff = Mathf.Sin((noiseFrequency*0.297f) * noiseTime + 0.33f) * noiseAmplitude;
				xOff += Mathf.Cos((noiseFrequency*0.37f) * noiseTime) * (noiseAmplitude*0.5f);
				yOff -= Mathf.Cos((noiseFrequency*0.41f) * noiseTime + 0.54f) * (noiseAmplitude*0.5f);
				
				targetPos.x += xOff;
				targetPos.y += yOff;
			}
			// Aims from currentPosition, the last set position, not the newly computed pos.
			Quaternion rotation = Quaternion.LookRotation(targetPos - currentPosition);
			
			SetCameraPositionAndRotation(pos, rotation);
			base.CameraUpdate();
		}
	}
}
