/*
 * Swaps an intact scenery object for its prebuilt physics chunks. Awake pre-creates each chunk's
 * dust particles. ReplaceStaticMeshWithFractured later clears decals on the intact collider, hands
 * every chunk to the runtime root with the configured drag, then hides the intact object.
 */
using UnityEngine;

public class FracturableScenery : MonoBehaviour
{
	public FracturedSceneryChunk[] m_chunks;

	public bool m_doFractureParticles = true;

	public float m_physicsDrag = 0.5f;

	private void Awake()
	{
		if (m_doFractureParticles)
		{
			foreach (FracturedSceneryChunk fracturedSceneryChunk in m_chunks)
			{
				if ((bool)fracturedSceneryChunk)
				{
					fracturedSceneryChunk.InstantiateParticles();
				}
			}
		}
	}

	public bool ReplaceStaticMeshWithFractured(Vector3 impactOrigin = default(Vector3), bool useImpactOrigin = false, bool destroyChunks = true)
	{
		if (base.gameObject.activeSelf)
		{
			if (DecalManager.Get() != null)
			{
				MeshCollider meshCollider = base.gameObject.GetComponent<MeshCollider>();
				if (meshCollider != null)
				{
					DecalManager.Get().ClearDecalsForCollider(meshCollider);
				}
			}
			GameObject rootObject = RuntimeObjects.GetRootObject();
			foreach (FracturedSceneryChunk fracturedSceneryChunk in m_chunks)
			{
				if ((bool)fracturedSceneryChunk)
				{
					fracturedSceneryChunk.Activate(rootObject.transform, m_physicsDrag, m_doFractureParticles, impactOrigin, useImpactOrigin, destroyChunks);
				}
			}
			// Deactivating the intact object makes any further call return false, so the chunks
			// are not activated again unless the object is reactivated.
			base.gameObject.SetActive(false);
			return true;
		}
		return false;
	}
}
