/*
 * Fills a creature's bone chain with copies of a particle effect and switches them all on or off
 * together. Start walks every bone under the root except the root itself, and drops effect
 * instances along the segment from each bone's parent to the bone. It then gathers every legacy
 * ParticleEmitter and ParticleSystem inside those instances into two lists. Freeze and thaw
 * messages, and direct calls to KillParticles and StartParticles, toggle everything in those
 * lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireGruntParticleController : MonoBehaviour {
	public GameObject m_effectsTemplate;
	public GameObject m_fireGruntBoneRoot;
	
	private GameObject[] m_effectInstances;
	/// <summary>
	/// Both lists are only built in Start when the bone root and the template are both assigned.
	/// </summary>
	private List<ParticleEmitter> m_particleEmitters;
	private List<ParticleSystem> m_particleSystems;
	
	void Start ()
	{
		if(m_fireGruntBoneRoot != null
		   && m_effectsTemplate != null)
		{
			Transform[] bones = m_fireGruntBoneRoot.GetComponentsInChildren<Transform> ();
			List<GameObject> all = new List<GameObject>();
			foreach (Transform bone in bones)
			{
				// The root is skipped because each segment is measured from a bone's parent, and
				// the root's parent lies outside this chain.
				if(bone == m_fireGruntBoneRoot.transform)
				{
					continue;
				}
				
				Transform parent = bone.parent;
				Vector3 diff = bone.position - parent.position;
				float dist = diff.magnitude;
				Vector3 dir = diff.normalized;
				
				// Instances are spaced 0.25 units apart, starting at the parent. For example, a
				// 0.6-unit segment gets instances at 0, 0.25 and 0.5.
				for (float i = 0; i < dist; i += 0.25f)
				{
					Vector3 emitterPos = parent.position + dir * i;
					
					GameObject inst = Instantiate(m_effectsTemplate, emitterPos, Quaternion.identity) as GameObject;
					inst.SetActive (true);
					// Parenting to the bone's parent makes the effect follow that bone as it
					// animates.
					inst.transform.parent = parent;
					all.Add(inst);
				}
			}
			
			m_effectInstances = all.ToArray();
			
			m_particleEmitters = new List<ParticleEmitter>();
			m_particleSystems = new List<ParticleSystem>();
			
			foreach (GameObject obj in m_effectInstances)
			{
				// Passing true also collects emitters on inactive children, so disabled parts of
				// the template can still be toggled later.
				ParticleEmitter[] components = obj.GetComponentsInChildren<ParticleEmitter>( true );
				
				foreach (ParticleEmitter component in components)
				{
					m_particleEmitters.Add( component );
				}
				
				ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>( true );

                foreach (ParticleSystem system in systems)
				{
					m_particleSystems.Add(system);
				}
			}
		}
	}

	public void OnFreeze(IceMortar mortar)
	{
		BadGuy badGuy = GetComponent<BadGuy>();
		// Particles are also stopped when the object has no BadGuy component at all.
		if (badGuy == null || badGuy.CanBeFrozen())
		{
			KillParticles();
		}
	}

	public void OnThaw(object sender)
	{
		StartParticles ();
	}

	public void StartParticles()
	{
        foreach (ParticleEmitter em in m_particleEmitters)
        {
            // Legacy emitters are toggled through emit, while ParticleSystems are toggled with
            // Play and Stop.
            em.emit = true;
        }

        foreach (ParticleSystem sys in m_particleSystems)
        {
            sys.Play();
        }
	}
	
	public void KillParticles()
	{
        foreach (ParticleEmitter em in m_particleEmitters)
        {
            em.emit = false;
        }

        foreach (ParticleSystem sys in m_particleSystems)
        {
            sys.Stop();
        }
	}
}
