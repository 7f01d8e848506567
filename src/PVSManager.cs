/*
 * Turns parts of the environment on or off based on camera position, using one of two paths chosen
 * in Start. If the processed environment root carries BakedPVSData, the nearest baked sample's bit
 * mask enables or disables the mesh renderers of name-sorted nodes, rewriting only nodes whose
 * state changed. Otherwise each PVSNode is paired with view volumes under a same-named child of
 * "View Volumes", and a node stays active while the camera lies inside any of its volumes. In
 * either path, the mode can force everything on or off.
 */
using System.Linq;
using UnityEngine;

public class PVSManager : MonoBehaviour
{
	public enum Mode
	{
		Enabled,
		AlwaysOn,
		AlwaysOff
	}

	/// <summary>
	/// Pairs a node with the world-to-local matrices of its view volumes; only the volume path uses
	/// it.
	/// </summary>
	private struct PVSChunk
	{
		public PVSNode rootNode;

		public Matrix4x4[] viewVolumeMatrices;
	}

	public ProcessedEnvironmentRoot m_processedEnvironmentRoot;

	public bool m_ignoreFatalErrors = true;

	private Transform m_viewTransform;

	public Mode m_currentMode;

	private PVSChunk[] m_pvsChunks;

	private BakedPVSData m_bakedPVSData;

	private GameObject[] m_rootPVSNodes;

	/// <summary>
	/// Renderers are stored per node in the same order as m_rootPVSNodes, so bit k of a mask maps
	/// to entry k.
	/// </summary>
	private System.Collections.Generic.List<MeshRenderer[]> m_nodeMeshRenderers;

	private bool[] m_nodePreviouslyVisible;

	private bool[] m_nodeCurrentlyVisible;

	/// <summary>
	/// Stays false until the first baked update, which forces every node's renderers to be set once
	/// whatever the previous-state array holds.
	/// </summary>
	private bool m_visibilityTested;

	private void Start()
	{
		m_bakedPVSData = null;
		m_rootPVSNodes = null;
		m_viewTransform = Singleton<CameraManager>.Instance.theCamera.transform;
		System.Collections.Generic.List<PVSChunk> list = new System.Collections.Generic.List<PVSChunk>();
		if (m_processedEnvironmentRoot == null)
		{
			Starship.LogError("PVSManager hasn't got a processedEnvironmentRoot");
		}
		else
		{
			// Baked data takes precedence. The chunk list is then never built, and LateUpdate
			// never reads it because m_bakedPVSData is set.
			if (m_processedEnvironmentRoot.GetComponent<BakedPVSData>() != null)
			{
				SetupNewPVSData();
				return;
			}
			Transform transform = base.transform.Find("View Volumes");
			Starship.Assert(m_ignoreFatalErrors || transform != null, "PVS Manager 'View Volumes' child node is missing");
			PVSNode[] componentsInChild = m_processedEnvironmentRoot.GetComponentsInChildren<PVSNode>(true);
			foreach (PVSNode pVSNode in componentsInChild)
			{
				Transform transform2 = transform.Find(pVSNode.name);
				Starship.Assert(m_ignoreFatalErrors || transform2 != null, "Could not find PVS View Volumes for " + pVSNode.name);
				if (transform2 == null)
				{
					Starship.LogError("Missing PVS volumes for " + pVSNode.name);
					continue;
				}
				PVSViewVolume[] componentsInChildren = transform2.gameObject.GetComponentsInChildren<PVSViewVolume>(true);
				// Nodes without any view volume are left out of the chunks, so LateUpdate never
				// toggles them.
				if (componentsInChildren.Length == 0)
				{
					continue;
				}
				Matrix4x4[] array2 = new Matrix4x4[componentsInChildren.Length];
				for (int j = 0; j < componentsInChildren.Length; j++)
				{
					array2[j] = componentsInChildren[j].transform.worldToLocalMatrix;
				}
				list.Add(new PVSChunk
				{
					rootNode = pVSNode,
					viewVolumeMatrices = array2
				});
			}
		}
		m_pvsChunks = list.ToArray();
	}

	private void SetupNewPVSData()
	{
		m_bakedPVSData = m_processedEnvironmentRoot.GetComponent<BakedPVSData>();
		System.Collections.Generic.List<GameObject> list = new System.Collections.Generic.List<GameObject>();
		PVSNode[] componentsInChild = m_processedEnvironmentRoot.GetComponentsInChildren<PVSNode>(true);
		foreach (PVSNode pVSNode in componentsInChild)
		{
			list.Add(pVSNode.gameObject);
		}
		// Sorting by name fixes each node's bit position. The list is expected to hold 32 nodes,
		// or 33 with "Default PVS Node" last, which is removed so its renderers are never toggled.
		System.Collections.Generic.List<GameObject> list2 = new System.Collections.Generic.List<GameObject>(list.OrderBy((GameObject item) => item.name));
		if (list2.Count == 33)
		{
			Starship.Assert(list2[32].name == "Default PVS Node", "Had 33 PVS nodes, but the last wasn't called 'Default PVS Node'");
			list2.RemoveAt(32);
		}
		else
		{
			Starship.Assert(list2.Count == 32, "Expected 32 PVS nodes, but had " + list2.Count);
		}
		m_rootPVSNodes = list2.ToArray();
		m_nodeMeshRenderers = new System.Collections.Generic.List<MeshRenderer[]>();
		m_nodeCurrentlyVisible = new bool[m_rootPVSNodes.Length];
		m_nodePreviouslyVisible = new bool[m_rootPVSNodes.Length];
		m_visibilityTested = false;
		for (int j = 0; j < m_rootPVSNodes.Length; j++)
		{
			m_nodeMeshRenderers.Add(m_rootPVSNodes[j].GetComponentsInChildren<MeshRenderer>(true));
		}
	}

	private void LateUpdate50ShadesOfPVS()
	{
		// Forced modes mark every node visible or hidden, and the result still goes through the
		// change check below.
		if (m_currentMode == Mode.AlwaysOn || m_currentMode == Mode.AlwaysOff)
		{
			for (int i = 0; i < m_nodeCurrentlyVisible.Length; i++)
			{
				m_nodeCurrentlyVisible[i] = m_currentMode == Mode.AlwaysOn;
			}
		}
		else
		{
			Vector3 position = m_viewTransform.position;
			Vector3[] visibilitySamplePositions = m_bakedPVSData.m_visibilitySamplePositions;
			int sampleCount = visibilitySamplePositions.Length;
			// A linear scan finds the baked sample closest to the camera, comparing squared
			// distances to avoid square roots.
			int nearestSample = 0;
			float nearestDistanceSq = float.MaxValue;
			for (int j = 0; j < sampleCount; j++)
			{
				float distanceSq = Vector3.SqrMagnitude(visibilitySamplePositions[j] - position);
				if (distanceSq < nearestDistanceSq)
				{
					nearestDistanceSq = distanceSq;
					nearestSample = j;
				}
			}
			int visibilityFlags = m_bakedPVSData.m_visibilityFlags[nearestSample];
			// Bit k of the sample's mask gives node k's visibility. For example, mask 5 (binary
			// 101) shows nodes 0 and 2 and hides node 1.
			int nodeBit = 1;
			for (int k = 0; k < m_rootPVSNodes.Length; k++)
			{
				m_nodeCurrentlyVisible[k] = (nodeBit & visibilityFlags) != 0;
				nodeBit <<= 1;
			}
		}
		for (int l = 0; l < m_rootPVSNodes.Length; l++)
		{
			if (m_nodeCurrentlyVisible[l] != m_nodePreviouslyVisible[l] || !m_visibilityTested)
			{
				foreach (MeshRenderer meshRenderer in m_nodeMeshRenderers[l])
				{
					meshRenderer.enabled = m_nodeCurrentlyVisible[l];
				}
				m_nodePreviouslyVisible[l] = m_nodeCurrentlyVisible[l];
			}
		}
		m_visibilityTested = true;
	}

	private void LateUpdate()
	{
		if (m_bakedPVSData != null)
		{
			LateUpdate50ShadesOfPVS();
			return;
		}
		// Volume path: forced modes set each node's GameObject active or inactive directly.
		if (m_currentMode == Mode.AlwaysOn || m_currentMode == Mode.AlwaysOff)
		{
			PVSChunk[] pvsChunks = m_pvsChunks;
			for (int i = 0; i < pvsChunks.Length; i++)
			{
				PVSChunk pVSChunk = pvsChunks[i];
				pVSChunk.rootNode.gameObject.SetActive(m_currentMode == Mode.AlwaysOn);
			}
			return;
		}
		Vector3 position = m_viewTransform.position;
		PVSChunk[] pvsChunks2 = m_pvsChunks;
		for (int j = 0; j < pvsChunks2.Length; j++)
		{
			PVSChunk pVSChunk2 = pvsChunks2[j];
			bool active = false;
			foreach (Matrix4x4 matrix4x in pVSChunk2.viewVolumeMatrices)
			{
				// Moving the camera into a volume's local space turns the test into an
				// axis-aligned box check. The ±50 bounds match the 100-unit volume size, so local
				// (49, 0, -10) is inside and (51, 0, 0) is not.
				Vector3 vector = matrix4x.MultiplyPoint(position);
				if (vector.x > -50f && vector.x < 50f && vector.y > -50f && vector.y < 50f && vector.z > -50f && vector.z < 50f)
				{
					active = true;
					break;
				}
			}
			pVSChunk2.rootNode.gameObject.SetActive(active);
		}
	}
}
