using ArabicSupport;


using UnityEngine;

public class EffectsPrefabPoolInstance : Singleton<EffectsPrefabPool>
{
    public int m_sourcePrefabId;
	ParticleSystem[] m_particleSystems;
    
    // called when the script is added
    void Awake()
    {
		// Cached once; particle systems added later are not reset or cleared.
		m_particleSystems = GetComponentsInChildren<ParticleSystem>();
    }
    
    // called to restart
    public void Start() {

		for(int ii=0;ii<m_particleSystems.Length;ii++) {
			ParticleSystem pe = m_particleSystems[ii];
			// Only rewinds time; whether the systems play depends on the prefab settings when
			// activated.
			pe.time=0;
		}
    }
    
    // called to stop, clear, etc
    public void Stop() {
		for(int ii=0;ii<m_particleSystems.Length;ii++) {
			ParticleSystem pe = m_particleSystems[ii];
			// false clears only this system, not its children, but every child system is already
			// in the array.
			pe.Clear(false);
		}
    }

}
