/*
 * Draws a particle system's particles itself, as camera-facing quads in one mesh of fixed
 * capacity. Start builds the mesh once with 2048 quads, fixed corner UVs, white colours and two
 * triangles per quad. Update copies the live particles and rebuilds each one's four corners and
 * colour from the camera direction, size and rotation. It then collapses the quads left over from
 * the previous frame.
 */
using UnityEngine;

public class CustomParticleRenderer : MonoBehaviour
{
    /// <summary>
    /// GetParticles fills at most this many entries, so particles beyond 2048 are not drawn.
    /// </summary>
    private const int maxParticles = 2048;
    private const int maxVerts = maxParticles * 4;

	public ParticleSystem particleSystem;

	private MeshRenderer outputRenderer;
	private MeshFilter inputMeshFilter;
	private Mesh mesh;
	private Vector3[] verts;
	private Color32[] colours;
	private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[maxParticles];

	private int lastNumFilled = 0;

	// Use this for initialization
	void Start ()
	{
		inputMeshFilter = GetComponent<MeshFilter>();
		outputRenderer = GetComponent<MeshRenderer>();
		
		mesh = new Mesh();
		inputMeshFilter.mesh = mesh;
		
		verts = new Vector3[maxVerts];
		Vector2[] uvs = new Vector2[maxVerts];
		for (int i=0; i<maxVerts; i+=4)
		{
			uvs[i+0] = new Vector2(0.0f, 0.0f);
			uvs[i+1] = new Vector2(1.0f, 0.0f);
			uvs[i+2] = new Vector2(1.0f, 1.0f);
			uvs[i+3] = new Vector2(0.0f, 1.0f);
		}
		mesh.vertices = verts;
		mesh.uv = uvs;
		
		colours = new Color32[maxVerts];
		int[] tris = new int[maxParticles*6];
		Color32 col = new Color32(255,255,255,255);
		for (int particleNum=0; particleNum<maxParticles; ++particleNum)
		{
			int index = particleNum*4;
			
			colours[index] = colours[index + 1] = colours[index + 2] = colours[index + 3] = col;

			// Quad n uses vertices 4n to 4n+3 as triangles (0,1,2) and (0,2,3). For n = 1 that
			// gives 4,5,6 and 4,6,7.
			tris[particleNum*6]   = (index);
			tris[particleNum*6+1] = (index + 1);
			tris[particleNum*6+2] = (index + 2);
			
			tris[particleNum*6+3] = (index);
			tris[particleNum*6+4] = (index + 2);
			tris[particleNum*6+5] = (index + 3);
		}
		mesh.colors32 = colours;
		mesh.triangles = tris;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Camera.main == null)
			return;

        var cameraPos = Camera.main.transform.position;
		
		int numParticles = particleSystem.GetParticles(particles);
		
		int particleNum;
		for (particleNum=0; particleNum<numParticles; ++particleNum)
		{
            Vector3 centrePos = particles[particleNum].position;
            Color32 particleColour = particles[particleNum].color;
            float halfSize = particles[particleNum].size * 0.5f;

            int vertIndex = particleNum * 4;

            Vector3 particleToCamera = centrePos - cameraPos;
            // Right is perpendicular to the view ray and world up, and forward is perpendicular to
            // both, so the quad faces the camera. A particle straight above or below the camera
            // gives zero axes and a collapsed quad.
            Vector3 right = Vector3.Cross(particleToCamera, Vector3.up);
            Vector3 forward = Vector3.Cross(right, particleToCamera);

            right = right.normalized * halfSize;
            forward = forward.normalized * halfSize;

            float rotation = particles[particleNum].rotation * Mathf.Deg2Rad;
            float cRot = Mathf.Sin(rotation);
            float sRot = Mathf.Cos(rotation);

            // Turns both half-axes within the quad plane by the particle rotation. At rotation 0,
            // sRot is 1 and cRot is 0, so the axes stay as computed.
            Vector3 finalRight = (right * sRot) + (forward * cRot);
            Vector3 finalForward = (forward * sRot) - (right * cRot);

            verts[vertIndex + 0] = centrePos - finalRight - finalForward;
            verts[vertIndex + 1] = centrePos + finalRight - finalForward;
            verts[vertIndex + 2] = centrePos + finalRight + finalForward;
            verts[vertIndex + 3] = centrePos - finalRight + finalForward;

            colours[vertIndex + 0] = particleColour;
            colours[vertIndex + 1] = particleColour;
            colours[vertIndex + 2] = particleColour;
            colours[vertIndex + 3] = particleColour;
		}
		
		// Quads that were used last frame but not this one are zeroed so they vanish;
		// lastNumFilled limits this loop to those quads.
		for (; particleNum<lastNumFilled; ++particleNum)
		{
			int vertId = particleNum * 4;
			
			verts[vertId + 0] = Vector3.zero;
			verts[vertId + 1] = Vector3.zero;
			verts[vertId + 2] = Vector3.zero;
			verts[vertId + 3] = Vector3.zero;
		}
		
		lastNumFilled = numParticles;

		mesh.vertices = verts;
		mesh.colors32 = colours;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
	}
}
