/*
 * Serialized settings and results for a PVS bake, editable in edit mode and requiring an
 * UnprocessedEnvironmentRoot on the same object. It stores candidate camera positions, subsampling
 * and size thresholds, and hidden result arrays: node renderer groups, visible node indices per
 * sample, invisible triangles and culled small objects.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UnprocessedEnvironmentRoot))]
[ExecuteInEditMode]
public class PVSPreprocessData : MonoBehaviour
{
	[Serializable]
	public class PVSNode
	{
		public MeshRenderer[] m_renderersInNode;

		public int m_totalVertexCount;
	}

	[Serializable]
	public class VisiblitySample
	{
		public Vector3 m_cameraPosition;

		public int[] m_visibleNodeIndices;
	}

	[Serializable]
	public class InvisibleTriangle
	{
		public Mesh m_mesh;

		public int m_subMeshIndex;

		public int m_triangleIndex;
	}

	public Vector3[] m_possibleCameraPositions;

	public string m_lastBakeTime;

	public int m_numVisSubsamples = 40;

	public Vector3 m_visSubsampleDistance = new Vector3(50f, 5f, 50f);

	public float m_minimumObjectSize = 4f;

	public bool m_eliminateInvisiblePolys = true;

	[HideInInspector]
	public PVSNode[] m_pvsNodes;

	[HideInInspector]
	public VisiblitySample[] m_visibleSets;

	[HideInInspector]
	public InvisibleTriangle[] m_invisibleTriangles;

	[HideInInspector]
	public MeshRenderer[] m_culledSmallObjects;

	/// <summary>
	/// These fixed getters keep debug objects off and this data in use.
	/// </summary>
	public bool m_createDebugObjects
	{
		get
		{
			return false;
		}
	}

	public bool m_useThisPVSData
	{
		get
		{
			return true;
		}
	}
}
