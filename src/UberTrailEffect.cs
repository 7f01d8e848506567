/*
 * Draws a camera-facing ribbon behind the object. A 32-slot ring buffer records the world position
 * each LateUpdate, and a strip of 64 vertices, two per stored point ordered oldest to newest, is
 * rewritten into a dynamic mesh on a separate renderer object created in Start. The width comes
 * from trailSide's length, shaped by sizeCurve, while colour and UVs are set once in PrepareMesh.
 * Reset collapses every point onto the current position and runs on enable, on disable and at the
 * end of Start.
 */
using UnityEngine;

public class UberTrailEffect : MonoBehaviour {
	const int numTrailPoints = 32;
	const int numTrailVerts = numTrailPoints * 2;

	public Material trailMaterial;
	public float ejectScale;
	public Vector3 trailSide;
	public Color trailColour;
	public AnimationCurve sizeCurve;
	public float trailAgeScale = 1.0f;

	Color[] colourCurve;

	GameObject rendererObject;
	MeshRenderer renderer;
	Mesh mesh;

	Vector3[] positions;
	Color32[] colours;
	Vector2[] uvs;

	/// <summary>
	/// Next ring slot to write; right after a write it points at the oldest point.
	/// </summary>
	int currentPositionIndex = 0;
	Vector3[] trailPoints;
	float[] trailTimes;

	public void SetTrailColour(Color c)
	{
		trailColour = c;

		// Before Start builds the mesh, only the field changes, and PrepareMesh picks up the new
		// colour.
		if (mesh)
		{
			Color32[] col32s = mesh.colors32;
			for(int i=0; i<col32s.Length; i++)
			{
				col32s[i] = trailColour;
			}
			mesh.colors32 = col32s;
		}
	}

	void PrepareMesh()
	{
		// make the mesh
		mesh = new Mesh();
		mesh.MarkDynamic();

		positions = new Vector3[numTrailVerts];
		colours = new Color32[numTrailVerts];
		uvs = new Vector2[numTrailVerts];

		Color32 col = trailColour;
		float texCoord = 0;
		// v rises by 1/31 after each vertex pair, so pair 0 gets v 0 and pair 31 gets v 1; even
		// vertices take u 0 and odd ones u 1.
		float incTexCoord = (1.0f / (numTrailPoints-1));
		for(int i=0; i<numTrailVerts; i++)
		{
			colours[i] = col;

			if ((i&1)==0)
			{
				uvs[i] = new Vector2(0, texCoord);
			}
			else
			{
				uvs[i] = new Vector2(1, texCoord);
				texCoord += incTexCoord;
			}
		}

		mesh.vertices = positions;
		mesh.colors32 = colours;
		mesh.uv = uvs;

		int numTriangles = numTrailVerts - 2;
		int[] triangles = new int[numTriangles*3];
		// Each step builds two triangles between pair i and pair i+2. The last step, i = 60, uses
		// vertices 60 to 63 and fills all 186 indices.
		for(int i=0; i<numTriangles; i+=2)
		{
			triangles[i*3 + 0] = i + 0;
			triangles[i*3 + 1] = i + 1;
			triangles[i*3 + 2] = i + 2;

			triangles[i*3 + 3] = i + 2;
			triangles[i*3 + 4] = i + 1;
			triangles[i*3 + 5] = i + 3;
		}

		mesh.triangles = triangles;
		mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 10000.0f);
	}

	void Start()
	{
		GameMetrics.LogStart( "UberTrailEffect.Start");

		trailPoints = new Vector3[numTrailPoints];
		trailTimes = new float[numTrailPoints];
		PrepareMesh();

		rendererObject = new GameObject(name + "_renderer");
		renderer = rendererObject.AddComponent<MeshRenderer>();
		MeshFilter filter = rendererObject.AddComponent<MeshFilter>();
		filter.sharedMesh = mesh;
		renderer.sharedMaterial = trailMaterial;

		// Set parent
		rendererObject.transform.parent = RuntimeObjects.GetRootObject().transform;
		rendererObject.layer = gameObject.layer; 

		Reset();
		GameMetrics.LogEnd("UberTrailEffect.Start");
	}

	void OnEnable()
	{
		Reset();

		if (rendererObject)
			rendererObject.SetActive(true);
	}

	void OnDisable()
	{
		Reset();

		if (rendererObject)
			rendererObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (rendererObject)
			Destroy(rendererObject);

		if (mesh)
			Destroy(mesh);
	}

	public void Reset()
	{
		// OnEnable runs before Start, when the arrays do not exist yet, so this guard skips that
		// first call.
		if (trailPoints != null)
		{
			Vector3 currentPosition = transform.position;
			for(int i=0; i<trailPoints.Length; i++)
			{
				trailPoints[i] = currentPosition;
				trailTimes[i] = 0.0f;
			}

			currentPositionIndex = 0;
		}
	}


	void LateUpdate()
	{
		// While TimingManager reports a pause or a non-positive gameDeltaTime, nothing is recorded
		// and the ribbon stays frozen.
		if (TimingManager.IsPaused || TimingManager.gameDeltaTime<=0.0f)
		{
			return;
		}

		Vector3 cameraPosition = Camera.main.transform.position;

		float time = Time.timeSinceLevelLoad;

		// cache the position when we have the most current information
		Vector3 pos = transform.position;
		trailPoints[currentPositionIndex] = pos;
		trailTimes[currentPositionIndex] = time;

		// The index wraps after the write, for example from 31 to 0, and then names the oldest
		// point.
		currentPositionIndex = (currentPositionIndex + 1)%numTrailPoints;

		// build the verticies

		Vector3 eject = transform.forward * ejectScale;

		// screenspace size
		Vector3 halfTrailSide = trailSide;
		float halfTrailSideLength = halfTrailSide.magnitude;

		int vertCounter = 0;

		// Extrapolates one step before the oldest point (twice the oldest minus the next), so the
		// first segment points from oldest to next, like the others.
		Vector3 prevFrontPos = trailPoints[currentPositionIndex] * 2.0f - trailPoints[(currentPositionIndex + 1)%numTrailPoints];

		// f starts at 1 for the oldest point and drops by 1/32 per point, reaching 1/32 at the
		// newest; it is the input to sizeCurve.
		float f = 1.0f;
		float fd = 1.0f / numTrailPoints;        

		// The two loops walk from the oldest slot to the end of the ring, then from 0 up to the
		// newest, so the vertices come out in age order.
		for(int i=currentPositionIndex; i<numTrailPoints; i++)
		{
			Vector3 backPosition = trailPoints[i];

			// get vert
			Vector3 perp = ((Vector3.Cross(backPosition - prevFrontPos, cameraPosition - backPosition)).normalized * halfTrailSideLength) * sizeCurve.Evaluate(f);

			positions[vertCounter] = backPosition - perp;
			vertCounter ++;

			positions[vertCounter] = backPosition + perp;
			vertCounter ++;

			prevFrontPos = backPosition;
			f -= fd;
		}
		for(int i=0; i<currentPositionIndex; i++)
		{
			Vector3 backPosition = trailPoints[i];

			// get vert
			Vector3 perp = ((Vector3.Cross(backPosition - prevFrontPos, cameraPosition - backPosition)).normalized * halfTrailSideLength) * sizeCurve.Evaluate(f);

			positions[vertCounter] = backPosition - perp;
			vertCounter ++;

			positions[vertCounter] = backPosition + perp;
			vertCounter ++;

			prevFrontPos = backPosition;
			f -= fd;
		}

		mesh.vertices = positions;
	}

}
