/*
 * Each frame, this cuts short the lifetime of this object's particles that lie behind a plane. The
 * plane passes through m_killPlane's position and uses its local up axis as the normal.
 */
using UnityEngine;

public class ParticleKillerScript : MonoBehaviour 
{
	void Start () 
	{
	}
	
	public GameObject m_killPlane;
	
	// Update is called once per frame
	void Update () 
	{
		if (m_killPlane != null)
		{
			Matrix4x4 mat = m_killPlane.transform.localToWorldMatrix;
			Plane plane = new Plane(mat.GetColumn(1), mat.GetColumn(3));
			
			var part = GetComponent( typeof(ParticleSystem) ) as ParticleSystem;
			if (part != null)
			{
				ParticleSystem.Particle[] array = new ParticleSystem.Particle[part.particleCount];
				part.GetParticles(array);
				
				for (int i = 0; i < array.Length; ++i) {
					if (!plane.GetSide(array[i].position))
					{
						// A near-zero remaining lifetime makes the particle expire on the next
						// update.
						array[i].lifetime = 0.0001f;
					}
				}
				
				part.SetParticles(array, array.Length);
			}
		}
	}
}
