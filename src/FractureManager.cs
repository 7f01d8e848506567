/*
 * Scene singleton holding the dust particle prefab that each fractured chunk clones.
 */
using UnityEngine;

public class FractureManager : Singleton<FractureManager>
{
	public ParticleSystem m_dustParticlesPrefab;
}
