using UnityEngine;
using System.Collections.Generic;

public class OutlineManager : MonoBehaviour
{
	public Material m_outlineMaterial;
	public Shader m_objectStencilShader;
	public float m_flashSpeed = 1f;

	private struct OutlineInfo
	{
		public GameObject m_rootObject;
		public Material m_material;

	}

	Dictionary<ObjectOutline, OutlineInfo> m_outlines = new Dictionary<ObjectOutline, OutlineInfo>();

	static OutlineManager m_instance;

	float m_colourCycleTime;

	/// <summary>
	/// allowCreate is ignored; a missing instance is logged, triggers a debugger break, and null is
	/// returned.
	/// </summary>
	public static OutlineManager Get(bool allowCreate)
	{
		if (m_instance == null)
		{
			Starship.LogError("No outlinemanager instance!");
			Debug.DebugBreak();
		}
		return m_instance;
	}
	
	// Use this for initialization
	void Awake () 
	{
		if (m_instance != null)
		{
			Starship.LogError("Mutiple instances of OutlineManager!");
		}

		m_instance = this;

		Shader.SetGlobalColor("_OutlineTintColor", Color.white);
	}

	// Use this for initialization
	void Start ()
	{	
		
	}

	void OnDestroy()
	{
	}

	/// <summary>
	/// Clears the static instance between scenes so a stale manager is not returned.
	/// </summary>
	public static void EndOfScene_Destroy()
	{
		m_instance = null;
	}

	public void CreateOutline(ObjectOutline sourceOutline)
	{

		// One outline per component; a second request is ignored.
		if (m_outlines.ContainsKey(sourceOutline))
		{
			return;
		}

		GameObject sourceObject = sourceOutline.gameObject;

		// All render meshes  this outline is based on.
		MeshRenderer[] renderers;
		// Renderers and mesh sources may come from different roots so readable copies can stand in
		// for the drawn meshes.
		if (sourceOutline.m_realMeshesRoot == null)
		{
			renderers = sourceObject.GetComponentsInChildren<MeshRenderer>(true);
		}
		else
		{
			renderers = sourceOutline.m_realMeshesRoot.GetComponentsInChildren<MeshRenderer>(true);
		}

		// All filters we can use to construct the duplicate geometry from
		MeshFilter[] filters;

		if (sourceOutline.m_readableMeshesRoot == null)
		{
			filters = sourceObject.GetComponentsInChildren<MeshFilter>(true);
		}
		else
		{
			filters = sourceOutline.m_readableMeshesRoot.GetComponentsInChildren<MeshFilter>(true);
		}
		
		if (filters.Length == 0)
		{
			return;
		}
		
		// Create the object the outline will be constructed on
		GameObject newObj = new GameObject();
		newObj.name = "Outline_" + sourceObject.name;
		newObj.transform.CopyFrom(sourceObject.transform);

		newObj.transform.parent = RuntimeObjects.GetRootObject().transform;

		OutlineInfo outlineInfo = new OutlineInfo();

		outlineInfo.m_rootObject = newObj;

		// Changes the source's own material instances to the stencil shader, and they are not
		// restored when the outline is removed.
		foreach (MeshRenderer m in renderers)
		{

			Material[] mats = m.materials;
			for (int i = 0; i < mats.Length; ++i)
			{
				// Switch to the new rendering mode
				mats[i].shader = m_objectStencilShader;
			}
		}

		// Construct a super mesh we can shift with one renderer
		List<Mesh> foundMeshes = new List<Mesh>();
		List<Transform> foundMeshTransforms = new List<Transform>();
		foreach (MeshFilter f in filters)
		{
			foundMeshes.Add(f.sharedMesh);
			foundMeshTransforms.Add(f.transform);
		}
		MeshFilter mf = newObj.AddComponent<MeshFilter>();
		// All meshes are merged into the source's local space so one renderer can draw the
		// outline.
		mf.sharedMesh = (CreateTidyOutlineMesh(foundMeshes.ToArray(), foundMeshTransforms.ToArray(), sourceObject.transform));

		MeshRenderer mr = newObj.AddComponent<MeshRenderer>();
		mr.castShadows = false;
		mr.receiveShadows = false;
		mr.material = m_outlineMaterial;
		// Reading material gives this renderer its own copy, so per-outline color and width don't
		// affect the shared material.
		outlineInfo.m_material = mr.material;

		mr.material = outlineInfo.m_material;

		m_outlines.Add(sourceOutline, outlineInfo);
	}

	public void DestroyOutline(ObjectOutline sourceOutline)
	{
		if (m_outlines.ContainsKey(sourceOutline))
		{
			Destroy(m_outlines[sourceOutline].m_rootObject);	
			m_outlines.Remove(sourceOutline);
		}
	}

	// Generates a flattened mesh of all the sub meshes from source,
	// Then all vertices are shared that have the same position
	// and the normals are averaged. 
	Mesh CreateTidyOutlineMesh(Mesh[] inputMeshes, Transform[] transforms, Transform targetTransform)
	{
		List<Vector3> outVerts = new List<Vector3>();
		List<Vector3> outNormals = new List<Vector3>();
		List<int> outTriangles = new List<int>();


		// Merge distance, squared so we don't have to take a square root
		float m = 0.001f;
		m *= m;


		for (int mi = 0; mi < inputMeshes.Length; ++mi)
		{
			// Apply the mesh to the transform of each input.

			Mesh mesh = inputMeshes[mi];

			// Unreadable meshes are skipped, so the outline may cover only part of the object.
			if (!mesh.isReadable)
			{
				Starship.LogError("Outline mesh " + mesh.name + " is not readable");
				continue;
			}

			Vector3[] meshVerts = mesh.vertices;
			Vector3[] meshNormals = mesh.normals;
			int[] outputVerts = new int[meshVerts.Length];

			Matrix4x4 m2 = targetTransform.worldToLocalMatrix * transforms[mi].localToWorldMatrix;

			for (int meshVert = 0; meshVert < meshVerts.Length; ++meshVert)
			{
				Vector3 p = m2.MultiplyPoint(meshVerts[meshVert]);
				Vector3 n = m2.MultiplyVector(meshNormals[meshVert]);

				// default means = no existing vertex at this position
				int map = -1;
				for (int outVert = 0; outVert < outVerts.Count; ++outVert)
				{
					if (Vector3.SqrMagnitude(p - outVerts[outVert]) < m)
					{
						map = outVert;
						break;
					}
				}

				if (map == -1)
				{
					outputVerts[meshVert] = outVerts.Count;
					outVerts.Add(p);
					outNormals.Add(n);
				}
				else
				{
					// Normals are summed at shared positions so extruding along them keeps seams
					// closed; they are normalized after the loop.
					outNormals[map] += n;
					outputVerts[meshVert] = map;
				}
			}

			foreach (int triangle in mesh.triangles)
			{
				outTriangles.Add(outputVerts[triangle]);
			}

		}

		for (int i = 0; i < outNormals.Count; i++)
		{
			// Average the accumulated normals of the shared vertices
			outNormals[i] = Vector3.Normalize(outNormals[i]);
		}
		
		
		
		Mesh newMesh = new Mesh();
		newMesh.vertices = outVerts.ToArray();
		newMesh.normals = outNormals.ToArray();
		newMesh.triangles = outTriangles.ToArray();

		return newMesh;
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
		//
		// Colour cycling
		//
		m_colourCycleTime += Time.deltaTime * m_flashSpeed;
		
		// Maps the sine to 0..1 for the color ping-pong between A and B.
		float cycleRatio = Mathf.Sin(m_colourCycleTime) * 0.5f  + 0.5f;


		foreach (KeyValuePair<ObjectOutline, OutlineInfo> pair in m_outlines)
		{
			ObjectOutline outline = pair.Key;

			// The outline object has no parent link to its source, so it copies the source's
			// transform each frame.
			pair.Value.m_rootObject.transform.CopyFrom(outline.transform);

			Color currentColour = Color.Lerp(outline.m_outlineColourA, outline.m_outlineColourB, cycleRatio);

			float currentWidth = outline.GetDynamicWidth();
			float currentAlpha = outline.GetDynamicAlpha();

			// While fading in, alpha is pulled toward the fade value; at full fade-in the cycled
			// color alpha is used.
			currentColour.a = Mathf.Lerp(currentAlpha, currentColour.a, currentAlpha);

			Material mat = pair.Value.m_material;
			mat.SetColor("_OutlineTintColor", currentColour);
			mat.SetFloat("_OutlineSize", currentWidth);
		}
	}
}
