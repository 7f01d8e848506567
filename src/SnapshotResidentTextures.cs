/*
 * Shows an on-screen Snapshot button. The next Update after a press measures runtime mesh memory
 * for each listed root, split into static, skinned and collider meshes. It then adds a remainder
 * for all loaded meshes found under no root and shows the report in the label.
 */
using UnityEngine;

public class SnapshotResidentTextures : MonoBehaviour {

	public GameObject[] m_reportRoots;
	/// <summary>
	/// Set by OnGUI and consumed in Update, so the measuring happens once per press, outside the
	/// GUI pass.
	/// </summary>
	private bool m_doSnapshot;

	private string m_texString = "TextureInfo";

	void OnGUI()
	{
		if (GUI.Button(new Rect(25, 25, 200, 100), "Snapshot"))
		{
			m_doSnapshot = true;
		}

		GUI.Label( new Rect( 25, 135, 500, 500), m_texString);
	}
	
	// Update is called once per frame
	void Update () {

		if(m_doSnapshot)
		{
			m_texString = string.Empty;
			m_doSnapshot = false;

			// Spans all roots, so a mesh seen under any root is left out of the remainder.
			System.Collections.Generic.HashSet<Mesh> analysedMeshs = new System.Collections.Generic.HashSet<Mesh>();

			// Find the selected items in the level
			foreach(GameObject go in m_reportRoots)
			{
				int meshMem = 0;
				int skmeshMem = 0;
				int colmeshMem = 0;

				// These are sets, so a mesh shared by many renderers counts once per root, though
				// a mesh used under two roots is counted for both.
				System.Collections.Generic.HashSet<Mesh> usedMeshes = new System.Collections.Generic.HashSet<Mesh>();
				System.Collections.Generic.HashSet<Mesh> colMeshes = new System.Collections.Generic.HashSet<Mesh>();
				System.Collections.Generic.HashSet<Mesh> skmeshes = new System.Collections.Generic.HashSet<Mesh>();

				MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>(true);
				foreach(MeshRenderer r in renderers)
				{
					MeshFilter mf = r.gameObject.GetComponent<MeshFilter>();
					if(mf == null)
					{
						continue;
					}

					usedMeshes.Add(mf.sharedMesh);
					analysedMeshs.Add(mf.sharedMesh);
				}

				SkinnedMeshRenderer[] skmr = go.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				foreach(SkinnedMeshRenderer sr in skmr)
				{
					skmeshes.Add(sr.sharedMesh);
					analysedMeshs.Add(sr.sharedMesh);
				}

				MeshCollider[] mc = go.GetComponentsInChildren<MeshCollider>(true);
				foreach(MeshCollider c in mc)
				{
					// Collider meshes that also render under this root are skipped here, so their
					// memory appears only in the static figure.
					if(usedMeshes.Contains(c.sharedMesh))
					{
						continue;
					}

					colMeshes.Add(c.sharedMesh);
					analysedMeshs.Add(c.sharedMesh);
				}

				foreach(Mesh m in usedMeshes)
				{
					meshMem += Profiler.GetRuntimeMemorySize(m);
				}

				foreach(Mesh m in skmeshes)
				{
					skmeshMem += Profiler.GetRuntimeMemorySize(m);
				}

				foreach(Mesh m in colMeshes)
				{
					colmeshMem += Profiler.GetRuntimeMemorySize(m);
				}

				// Bytes divided by 1024*1024 give megabytes to two decimals; for example, 3145728
				// bytes prints 3.00.
				m_texString += go.name + " stm=" + (meshMem/(1024.0f*1024.0f)).ToString("0.00") + " skm=" + (skmeshMem/(1024.0f*1024.0f)).ToString("0.00") + " cm= " + (colmeshMem/(1024.0f*1024.0f)).ToString("0.00") + "\n"; 
			}

			int remainingMesh = 0;
			// FindObjectsOfTypeAll returns every loaded Mesh, including meshes that belong to no
			// scene object.
			Mesh[] allMeshes = Resources.FindObjectsOfTypeAll<Mesh>();
			foreach(Mesh m in allMeshes)
			{
				if(analysedMeshs.Contains(m) == false)
				{
					remainingMesh += Profiler.GetRuntimeMemorySize(m);
				}
			}

			m_texString += "Remainder : " + (remainingMesh/(1024.0f*1024.0f)).ToString("0.00") + "\n"; 
		}
	}
}
