using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0219
#pragma warning disable 0162

[System.Serializable] public class Mesh2D
{
	public Mesh2D()
	{
		// A new mesh already holds the unit start square.
		currentObject = this;
		Reset();
		MakeStartSquare();
	}

	~Mesh2D()
	{
		if (currentObject == this)
		{
			currentObject = null;
		}
	}

	// tag is set during many internal functions
	// during the edge splitting operation, edges of the old tris pass along their tag to new tris

// -----------------------------------------------------------------------------------
// 									DATA
// -----------------------------------------------------------------------------------

	[SerializeField] private List<Mesh2D.Vert> verts = new List<Mesh2D.Vert>();
	[SerializeField] private List<Mesh2D.Edge> edges = new List<Mesh2D.Edge>();
	[SerializeField] private List<Mesh2D.Tri> tris = new List<Mesh2D.Tri>();
	const float weldTolerance = 0.01f;						// how close verts are for us to not need to split, in Mesh2D space (not world space!)
	const float colinearityToleranceSq = 0.001f*0.001f;	// how colinear an srcVert equivalence has to be
	const float uvRejectionToleranceSq = 0.0001f;				// how close pos has to be between two individually equivalent src verts, before we discard this mesh (since across an edge our UVs are no longer smooth)

	private static Mesh2D currentObject;

	/// <summary>
	/// Compared against Edge.tagTimestamp in GetTaggedEdgesNear.
	/// </summary>
	[SerializeField] public int currentTagTimestamp = 0;		// keeps track of what scissor run we're on

	/// <summary>
	/// Starts at 1 so verts never marked (setTag 0) are not output.
	/// </summary>
	[SerializeField] private int curSetTag = 1;					// when assembling mesh to export, this is the flag used to mark whether verts are included
	[SerializeField] public int masterTriPartitionIndex;			// index in 1..numTriPartitions of partition we are filling with verts during boolean
	[SerializeField] public int extractMeshIndex;					// partition to output instead of the master partition, if non-zero
	[SerializeField] public bool doubleSided;						// do not include backfacing tris in output if false
	[SerializeField] public float curlNormalMul = -30f;
	[SerializeField] public int numTriPartitions = 1;				// number of non-joined groups of tri's inside the mesh

	[SerializeField] private int meshIndex;
	[SerializeField] private bool meshBroken;
	private bool m_foundTrueOutsideEdge;						// flags if we actually found an outside edge

	private List<Mesh2D.Edge> m_edgesWithCoincidence = new List<Mesh2D.Edge>();				// edges which overlap

// -----------------------------------------------------------------------------------
// 									QUERIES
// -----------------------------------------------------------------------------------

	private static float V2C(Vector2 vA, Vector2 vB)						{ return vA.x * vB.y - vA.y * vB.x; }

	/// <summary>
	/// Logs only on the first failure. Once broken, InsertVert, InsertEdgeVert, EdgeJoinVerts and
	/// RemovePartitionTris do nothing until Reset.
	/// </summary>
	private void SetMeshBroken()
	{
		if (!meshBroken)
		{
			Starship.LogError("MESH IS BROKEN!");
			Starship.LogError("MESH IS BROKEN!");
			Starship.LogError("MESH IS BROKEN!");
			meshBroken = true;
		}
	}

	public bool GetIsBroken()
	{
		return meshBroken;
	}

	// Flags the current mesh as broken and reports where the failed check was made
	private static void Assert( bool exp )
	{
		// Static, so it flags whichever mesh last set currentObject, which is why entry points set
		// it first. Work carries on after a failed check.
		if( exp ) { return; }

		currentObject.SetMeshBroken();

		// Skipping one frame makes frame 0 the caller. File and line are only available with debug
		// symbols.
		System.Diagnostics.StackFrame callerFrame = new System.Diagnostics.StackTrace( 1, true ).GetFrame( 0 );
		if( callerFrame == null )
		{
			Starship.LogError( "Assert couldn't get caller's stack frame" );
			return;
		}
		Starship.LogError( "Assert : " + callerFrame.GetMethod().Name + " (" + callerFrame.GetFileLineNumber() + ") " + callerFrame.GetFileName() );

		System.Diagnostics.StackFrame aboveFrame = new System.Diagnostics.StackTrace( 2, true ).GetFrame( 0 );
		if( aboveFrame == null )
		{
			Starship.LogError( "Assert couldn't get caller's stack frame" );
			return;
		}
		Starship.LogError( "Above : " + aboveFrame.GetMethod().Name + " (" + aboveFrame.GetFileLineNumber() + ") " + aboveFrame.GetFileName() );
	}

	// Logs the few frames above the caller
	private static void StackDump()
	{
		for( int depth = 1 ; depth < 5 ; depth++ )
		{
			System.Diagnostics.StackFrame frame = new System.Diagnostics.StackTrace( depth, true ).GetFrame( 0 );
			if( frame == null )
			{
				return;
			}
			Starship.LogError( "Stack: " + frame.GetMethod().Name + " (" + frame.GetFileLineNumber() + ") " + frame.GetFileName() );
		}
	}

	private Mesh2D.Vert NewVert()
	{
		Mesh2D.Vert v = new Mesh2D.Vert();
		verts.Add( v );
		return v;
	}

	private Mesh2D.Edge NewEdge()
	{
		Mesh2D.Edge e = new Mesh2D.Edge();
		edges.Add( e );
		return e;
	}

	private Mesh2D.Tri NewTri()
	{
		Mesh2D.Tri t = new Mesh2D.Tri();
		tris.Add( t );
		return t;
	}

	public void DeepCopyFrom(Mesh2D srcMesh)
	{
		// Overwrites persistIndex on srcMesh's items. The copies first share srcMesh's link
		// targets, and the fixup passes swap each for the copy at the same index, so indices must
		// be allotted before copying. Coincidence lists are recomputed, not copied.
		currentObject = this;
		Starship.Log( "Doing Mesh2D deep copy" );
		currentTagTimestamp = srcMesh.currentTagTimestamp;
		masterTriPartitionIndex = srcMesh.masterTriPartitionIndex;
		extractMeshIndex = srcMesh.extractMeshIndex;
		doubleSided = srcMesh.doubleSided;
		curSetTag = srcMesh.curSetTag;
		meshIndex = srcMesh.meshIndex;
		meshBroken = srcMesh.meshBroken;
		curlNormalMul = srcMesh.curlNormalMul;
		numTriPartitions = srcMesh.numTriPartitions;

		verts.Clear();
		edges.Clear();
		tris.Clear();

		// Allot indices to them
		for (int i = 0; i < srcMesh.verts.Count; i++)
		{
			srcMesh.verts[i].persistIndex = i;
		}
		for( int i = 0 ; i < srcMesh.edges.Count ; i++ )
		{
			srcMesh.edges[i].persistIndex = i;
		}
		for( int i = 0 ; i < srcMesh.tris.Count ; i++ )
		{
			srcMesh.tris[i].persistIndex = i;
		}


		// Duplicate the items
		foreach (Vert v in srcMesh.verts)
		{
			verts.Add(new Vert(v));
		}
		foreach( Edge e in srcMesh.edges )
		{
			edges.Add(new Edge(e));
		}
		foreach( Tri t in srcMesh.tris )
		{
			tris.Add(new Tri(t));
		}

		// Fix up the references
		foreach (Vert v in verts)
		{
			for (int i = 0; i < v.edges.Count; i++)
			{
				v.edges[i] = edges[v.edges[i].persistIndex];
			}
			for (int i = 0; i < v.tris.Count; i++)
			{
				v.tris[i] = tris[v.tris[i].persistIndex];
			}
		}

		foreach (Edge e in edges)
		{
			e.v1 = verts[e.v1.persistIndex];
			e.v2 = verts[e.v2.persistIndex];
			if( e.t1 != null ) { e.t1 = tris[e.t1.persistIndex]; }
			if( e.t2 != null ) { e.t2 = tris[e.t2.persistIndex]; }
		}

		foreach( Tri t in tris )
		{
			t.v1 = verts[t.v1.persistIndex];
			t.v2 = verts[t.v2.persistIndex];
			t.v3 = verts[t.v3.persistIndex];
			t.e1 = edges[t.e1.persistIndex];
			t.e2 = edges[t.e2.persistIndex];
			t.e3 = edges[t.e3.persistIndex];
		}

		RebuildCoincidentEdges();

		Starship.Log( "Validating deep copy" );
		this.Validate();

		if (meshBroken && !srcMesh.meshBroken)
		{
			Starship.Log("Deep copy appears to be broken");
		}
		Starship.Log( "Deep copy done" );
	}

	/// <summary>
	/// Links are NonSerialized, so PrepareForSerialization must run first to turn them into
	/// persistIndex lists. The formatter output is LZF-compressed, which is the form Deserialize
	/// expects.
	/// </summary>
	public byte[] Serialize()
	{
		System.IO.MemoryStream strmCompressedObject = new System.IO.MemoryStream();
		var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		PrepareForSerialization();
		bf.Serialize( strmCompressedObject, this );

		var buf = strmCompressedObject.ToArray();
		
		byte[] result = Lzf.LZF.Compress( buf );

		return result;
	}

	public static Mesh2D Deserialize( byte[] stream )
	{
		byte[] decompressed = Lzf.LZF.Decompress( stream );

		System.IO.MemoryStream strmCompressedObject = new System.IO.MemoryStream( decompressed );
		var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		var mesh = bf.Deserialize( strmCompressedObject ) as Mesh2D;
		// Null when the payload is not a Mesh2D.
		if( mesh == null )
		{
			Starship.LogError( "Mesh deserialization failed" );
			return null;
		}

		mesh.FixupAfterDeserialization();
		return mesh;
	}


	private void PrepareForSerialization()
	{
		// Allot indices to them
		for (int i = 0; i < verts.Count; i++)
		{
			verts[i].persistIndex = i;
		}
		for( int i = 0 ; i < edges.Count ; i++ )
		{
			edges[i].persistIndex = i;
		}
		for( int i = 0 ; i < tris.Count ; i++ )
		{
			tris[i].persistIndex = i;
		}
		foreach (Mesh2D.Vert v in verts)
		{
			v.PrepareForSerialization();
		}
		foreach( Mesh2D.Edge e in edges )
		{
			e.PrepareForSerialization();
		}
		foreach( Mesh2D.Tri t in tris )
		{
			t.PrepareForSerialization();
		}
	}

	/// <summary>
	/// Each item resolves its indices against lists the formatter already filled. Tri tags and the
	/// master index are reset, so partitions must be recomputed.
	/// </summary>
	private void FixupAfterDeserialization()
	{
		foreach (Mesh2D.Vert v in verts)
		{
			v.FixupAfterDeserialization(this);
		}
		foreach (Mesh2D.Edge e in edges)
		{
			e.FixupAfterDeserialization(this);
		}
		foreach (Mesh2D.Tri t in tris)
		{
			t.FixupAfterDeserialization(this);
			t.tag = 0;
		}

		this.masterTriPartitionIndex = 0;
		RebuildCoincidentEdges();
	}

	// -----------------------------------------------------------------------------------
	// 									RESET/INIT
	// -----------------------------------------------------------------------------------

	public void Reset()
	{
		currentObject = this;
		verts.Clear();
		edges.Clear();
		tris.Clear();
		masterTriPartitionIndex = 0;
		meshBroken = false;
		currentTagTimestamp = 0;
	}

	/// <summary>
	/// Appends to the current lists, so call Reset first for a mesh holding srcMesh alone. UVs
	/// become 2D positions, so uv needs one entry per vertex. Missing normals or tangents fall back
	/// to zero.
	/// </summary>
	public void MakeFromMesh( Mesh srcMesh )
	{
		currentObject = this;
		int numVerts = srcMesh.vertexCount;
		Vector3[] ovs = srcMesh.vertices;
		Vector3[] ons = srcMesh.normals;
		Vector4[] ots = srcMesh.tangents;
		Vector2[] uvs = srcMesh.uv;
		int[] trinds = srcMesh.triangles;
		int numTris = trinds.Length/3;

		// Add raw verts
		Vert []newVerts = new Vert[numVerts];
		for( int i = 0 ; i < numVerts ; i++ )
		{
			newVerts[i] = new Vert();
		}
		verts.AddRange(newVerts);

		// Add raw tris
		Tri []newtris = new Tri[numTris];
		for( int i = 0 ; i < numTris ; i++ )
		{
			newtris[i] = new Tri();
		}
		tris.AddRange(newtris);
		
		// Populate the verts
		for( int i = 0 ; i < numVerts ; i++ )
		{
			newVerts[i].pos = uvs[i];
			newVerts[i].srcPos = ovs[i];
			if (ons.Length == ovs.Length)
			{
				newVerts[i].srcNormal = ons[i];
			}
			else
			{
				newVerts[i].srcNormal = Vector3.zero;
			}
			if (ots.Length == ovs.Length)
			{
				newVerts[i].srcTangent = ots[i];
			}
			else
			{
				newVerts[i].srcTangent = Vector3.zero;
			}
		}
		
		// Populate the tris
		for( int i = 0 ; i < numTris ; i++ )
		{
			// Offset by -3 to reverse order so that normals are facing right way after our X/Y swap
			int vindA = trinds[i * 3 + 0];
			// Reading 0, 2, 1 reverses each triangle: indices (7,8,9) give v1 7, v2 9, v3 8.
			int vindA2 = trinds[i * 3 + 2];
			int vindB = trinds[i * 3 + 1];
			Vert vertA = newVerts[vindA];
			Vert vertA2 = newVerts[vindA2];
			Vert vertB = newVerts[vindB];
			
			newtris[i].v1 = vertA;
			newtris[i].v2 = vertA2;
			newtris[i].v3 = vertB;
			
			// And update reverse links too
			newtris[i].v1.tris.Add( newtris[i] );
			newtris[i].v2.tris.Add( newtris[i] );
			newtris[i].v3.tris.Add( newtris[i] );
			
			// Create edges as necessary
			// edge 1 = v1 to v2
			Edge e1 = MakeEdge( vertA, vertA2 );
			e1.AddTri(newtris[i]);
			newtris[i].e1 = e1;
			
			// edge 2 = v2 to v3
			Edge e2 = MakeEdge( vertA2, vertB );
			e2.AddTri(newtris[i]);
			newtris[i].e2 = e2;
			
			// edge 3 = v3 to v1
			Edge e3 = MakeEdge( vertB, vertA );
			e3.AddTri(newtris[i]);
			newtris[i].e3 = e3;
			newtris[i].sourceMeshID = 0;
		}

		RebuildCoincidentEdges();
		Validate();
	}

	// Builds a new mesh using the vert/edge/tri structure from the current mesh
	// So that we can continue cutting over the resulting structure
	public void AddSecondaryMesh( Mesh srcMesh, Matrix4x4 relativeTransform, int sourceMeshID )
	{
		// srcMesh is left unchanged, since Unity's mesh array getters return copies. Normals are
		// transformed without renormalizing, and tangent w, the handedness sign, is kept.
		Validate(true);
		
		// Extract verts data for new mesh
		int numVerts = srcMesh.vertexCount;
		Vector3[] ovs = srcMesh.vertices;
		Vector3[] ons = srcMesh.normals;
		Vector4[] ots = srcMesh.tangents;
		Vector2[] uvs = srcMesh.uv;
		if (ons.Length != ovs.Length)
		{
			ons = new Vector3[numVerts];
		}
		if (ots.Length != ovs.Length)
		{
			ots = new Vector4[numVerts];
		}
		for (int i = 0; i < numVerts; i++)
		{
			ovs[i] = relativeTransform.MultiplyPoint(ovs[i]);
			ons[i] = relativeTransform.MultiplyVector(ons[i]);
			Vector3 xformedT = ots[i];
			xformedT = relativeTransform.MultiplyVector(xformedT);
			Vector4 xformedT4 = xformedT;
			xformedT4.w = ots[i].w;
			ots[i] = xformedT4;
		}

		int[] trinds = srcMesh.triangles;
		int numTris = trinds.Length / 3;
		
		for (int i = 0; i < numTris * 3; i += 3)
		{
			// Offset by -3 to reverse order so that normals are facing right way after our X/Y swap
			int vindA = trinds[i + 0];
			int vindA2 = trinds[i + 2];
			int vindB = trinds[i + 1];
			Mesh2D.Vert newVertA;
			Mesh2D.Vert newVertA2;
			Mesh2D.Vert newVertB;
			bool dupA = AddVertexWithWeld( ovs[vindA], ons[vindA], uvs[vindA], ots[vindA], out newVertA );
			bool dupA2 = AddVertexWithWeld( ovs[vindA2], ons[vindA2], uvs[vindA2], ots[vindA2], out newVertA2 );
			bool dupB = AddVertexWithWeld( ovs[vindB], ons[vindB], uvs[vindB], ots[vindB], out newVertB );

			Tri newTri = new Tri();
			tris.Add(newTri);
			newTri.v1 = newVertA;
			newTri.v2 = newVertA2;
			newTri.v3 = newVertB;
			newTri.sourceMeshID = sourceMeshID;
			newVertA.tris.Add(newTri);
			newVertA2.tris.Add(newTri);
			newVertB.tris.Add(newTri);

			Edge e1 = null, e2 = null, e3 = null;
			// A vert just created by AddVertexWithWeld has no edges, so a lookup is needed only
			// when both ends were reused.
			if (!dupA && !dupA2)
			{
				e1 = newVertA.GetEdgeTo(newVertA2);
			}
			if (!dupA2 && !dupB)
			{
				e2 = newVertA2.GetEdgeTo(newVertB);
			}
			if (!dupB && !dupA)
			{
				e3 = newVertB.GetEdgeTo(newVertA);
			}

			MergeNewEdge(ref e1, newVertA, newVertA2, newTri);
			MergeNewEdge(ref e2, newVertA2, newVertB, newTri);
			MergeNewEdge(ref e3, newVertB, newVertA, newTri);

			newTri.e1 = e1;
			newTri.e2 = e2;
			newTri.e3 = e3;
		}

		RebuildCoincidentEdges();
		// Edges tagged 1 act as partition borders.
		PartitionTris(1);
	}

	void MergeNewEdge(ref Edge e, Vert v1, Vert v2, Tri t)
	{
		// If edge exists, replace
		if( e != null )
		{
			e.AddTri(t);
		}
		else
		{
			// Make a new one
			e = new Edge();
			edges.Add(e);
			e.v1 = v1;
			e.v2 = v2;
			v1.edges.Add(e);
			v2.edges.Add(e);
			e.AddTri(t);
		}
	}

	/// <summary>
	/// Returns true when a new vert is added. Returns false when an existing one matches within
	/// 0.001 in srcPos and uv and 0.01 in normal (square roots of the squared tolerances). The new
	/// vert is unlinked, so the caller adds edges and tris. Each call scans all verts.
	/// </summary>
	bool AddVertexWithWeld( Vector3 pos, Vector3 normal, Vector2 uv, Vector4 tangent, out Mesh2D.Vert vert )
	{
		float posTol = colinearityToleranceSq;
		float normalTol = uvRejectionToleranceSq;
		float uvTol = colinearityToleranceSq;

		// Attempt to find an existing equivalent src vert, ensuring that uvs are near
		foreach( Mesh2D.Vert v in verts )
		{
			// Check srcPos
			Vector3 diff = pos - v.srcPos;
			if( diff.sqrMagnitude < posTol )
			{
				// and uvcoords
				Vector2 diff2 = uv - v.pos;
				if( diff2.sqrMagnitude < uvTol )
				{
					// and srcnormals
					Vector3 diff3 = normal - v.srcNormal;
					if( diff3.sqrMagnitude < normalTol )
					{
						vert = v;
						return false;
					}
				}
			}
		}

		// Couldn't find one, just add a new vert
		Mesh2D.Vert newVert = new Mesh2D.Vert();
		newVert.pos = uv;
		newVert.srcPos = pos;
		newVert.srcNormal = normal;
		newVert.srcTangent = tangent;
		verts.Add(newVert);

		vert = newVert;
		return true;
	}
	
	/// <summary>
	/// Builds a unit UV square split along diagonal AC. Both tris are counterclockwise, so they
	/// pass AreaOK and Contains. AC is the only interior edge; the four sides have no t2 and form
	/// the boundary. srcPos, normals and tangents stay zero, and the items are appended to the
	/// current lists.
	/// </summary>
	public void MakeStartSquare()
	{		
		currentObject = this;

		// Create starting verts
		// 0,0
		Mesh2D.Vert A = new Mesh2D.Vert();
		// 1,0
		Mesh2D.Vert B = new Mesh2D.Vert();
		// 1,1
		Mesh2D.Vert C = new Mesh2D.Vert();
		// 0,1
		Mesh2D.Vert D = new Mesh2D.Vert();
		
		// Create starting edges
		Mesh2D.Edge AB = new Mesh2D.Edge();
		Mesh2D.Edge BC = new Mesh2D.Edge();
		Mesh2D.Edge CD = new Mesh2D.Edge();
		Mesh2D.Edge DA = new Mesh2D.Edge();
		Mesh2D.Edge AC = new Mesh2D.Edge();
		
		// Create starting tris
		Mesh2D.Tri ABC = new Mesh2D.Tri();
		Mesh2D.Tri ACD = new Mesh2D.Tri();
		
		// Put them in the lists
		verts.Add( A );
		verts.Add( B );
		verts.Add( C );
		verts.Add( D );
		edges.Add( AB );
		edges.Add( BC );
		edges.Add( CD );
		edges.Add( DA );
		edges.Add( AC );
		tris.Add( ABC );
		tris.Add( ACD );	
		
		// Set up verts
		A.pos = new Vector2(0,0);
		B.pos = new Vector2(1,0);
		C.pos = new Vector2(1,1);
		D.pos = new Vector2(0,1);
		
		// Set up tris (swap verts to flip square if desired)
		ABC.v1 = A;
		ABC.v2 = B;
		ABC.v3 = C;
		A.tris.Add( ABC );
		B.tris.Add( ABC );
		C.tris.Add( ABC );
		
		ACD.v1 = A;
		ACD.v2 = C;
		ACD.v3 = D;
		A.tris.Add( ACD );
		C.tris.Add( ACD );
		D.tris.Add( ACD );
		
		// Set up edges
		AB.v1 = A; AB.v2 = B;
		A.edges.Add(AB);
		B.edges.Add(AB);
		
		BC.v1 = B; BC.v2 = C;
		B.edges.Add(BC);
		C.edges.Add(BC);
		
		CD.v1 = C; CD.v2 = D;
		C.edges.Add(CD);
		D.edges.Add(CD);
		
		DA.v1 = D; DA.v2 = A;
		D.edges.Add(DA);
		A.edges.Add(DA);
		
		AC.v1 = A; AC.v2 = C;
		A.edges.Add(AC);
		C.edges.Add(AC);
		
		// Set up links between edges and tris
		AB.t1 = ABC; BC.t1 = ABC; AC.t1 = ABC;
		CD.t1 = ACD; DA.t1 = ACD; AC.t2 = ACD;
		ABC.e1 = AB; ABC.e2 = BC; ABC.e3 = AC;
		ACD.e1 = CD; ACD.e2 = DA; ACD.e3 = AC;
	}

	
	// -----------------------------------------------------------------------------------
	// 									MERGES
	// -----------------------------------------------------------------------------------
	
	
	private Vert FindVert( Vector2 pos )
	{
		Mesh2D.Vert bestMatch = null;
		float bestDist = 10000.0f;
		foreach( Mesh2D.Vert v in verts )
		{
			float d = Vector2.SqrMagnitude( pos - v.pos );
			if( d < bestDist )
			{
				bestDist = d;
				bestMatch = v;
			}
		}
		
		return bestMatch;
	}

	
	/// <summary>
	/// Returns the count written, at most outEdges.Length. Only edges tagged before
	/// currentTagTimestamp - minimumAge qualify: with a timestamp of 5 and an age of 2, timestamps
	/// 0 to 2.
	/// </summary>
	public int GetTaggedEdgesNear( Vector2 pos, float dist, Mesh2D.Edge []outEdges, int edgeTag, int minimumAge )
	{
		currentObject = this;
		int curIndex = 0;
		int maxIndex = outEdges.Length-1;
		int maxTagTimestamp = currentTagTimestamp - minimumAge;
		
		foreach( Mesh2D.Edge e in edges )
		{
			if( (e.tag == edgeTag) && (e.tagTimestamp < maxTagTimestamp) && (e.Dist( pos ) < dist) )
			{
				if( curIndex > maxIndex )
				{
					return curIndex;
				}
				
				outEdges[ curIndex ] = e;
				curIndex++;
			}
		}
		
		return curIndex;
	}
	
	/// <summary>
	/// Returns true on a fork or when v2 is reached within testLength. Returns false if the tagged
	/// path stops or grows longer than that. A closed loop of tagged edges without v2 ends only
	/// through the length limit.
	/// </summary>
	public bool VertsMayHaveCloseConnection( Mesh2D.Vert v1, Mesh2D.Vert v2, float testLength, int edgeTag )
	{
		currentObject = this;
		Mesh2D.Edge lastEdge = null;
		Mesh2D.Vert curVert = v1;
		float totalDistance = 0;
		
		while( curVert != v2 )
		{
			Mesh2D.Edge leadingEdge = null;
			
			foreach( Mesh2D.Edge e in curVert.edges )
			{
				// Only allow closely connected edges, excluding the last edge
				if( e != lastEdge && e.tag == edgeTag )
				{
					// Forks in path are also unsuitable for cutting away?
					if( leadingEdge != null )
					{
						Starship.Log( "VJOIN : Branch on path!" );
						return true;
					}
					
					// Store leading
					leadingEdge = e;
				}
			}
			
			// Path ends before reaching v2
			if( leadingEdge == null )
			{
				Starship.Log( "VJOIN : Path ends!" );
				return false;
			}
				
			// Check max dist usefulness
			totalDistance += Vector2.Distance( leadingEdge.v1.pos, leadingEdge.v2.pos );
			if( totalDistance > testLength )
			{
				Starship.Log( "VJOIN : Clearly distanced!" );
				return false;
			}
			
			// Move along path
			curVert = leadingEdge.GetOpposite( curVert );
			lastEdge = leadingEdge;
		}
		
		Starship.Log( "VJOIN : Clearly closely connected!" );
		return true;
	}


	// Insert vert automatically merges verts below min distance. In this case V may return null
	public Mesh2D.Vert InsertVert(Vector2 pos)
	{
		currentObject = this;
		if( meshBroken ) { return null; }
		Validate();
		
		// If vert is an exact match for one in the mesh, we return it
		Vert closestVert = FindVert( pos );
		// FindVert returns null on an empty mesh or when every vert is 100 or more units away, so
		// this needs a vert in range.
		if( Vector2.Distance( closestVert.pos, pos ) <= weldTolerance )
		{
			return closestVert;
		}
		
		// Find the closest edge
		Edge closestEdge = FindEdge( pos );
			
		// If it's close to that we could split it
		if( closestEdge.Dist(pos) < weldTolerance )
		{
			Vert v = SplitEdge( closestEdge, pos );
			Validate();
			return v;
		}
		
		
		// So we're splitting a face
		Tri closestTri = FindTri( pos );
		if( closestTri == null )
		{
			return null;
		}
		
		Vert newVert = SplitTri( closestTri, pos );
		Validate();
		
		return newVert;
	}
	
	/// <summary>
	/// Always lands on the nearest edge, however far pos is from it. When the snapped point is
	/// within weldTolerance of an end vert, that vert is returned instead.
	/// </summary>
	public Mesh2D.Vert InsertEdgeVert(Vector2 pos)
	{
		currentObject = this;
		if( meshBroken ) { return null; }
		Validate();
		
		// Would be pointless to merge to existing verts
		Assert( Vector2.Distance( FindVert(pos).pos, pos ) > weldTolerance );
		
		// Snap to closest edge regardless
		Edge closestEdge = FindEdge(pos);
		Vector2 snapPos = closestEdge.ClosestPos( pos );
		
		// Return equivalent if one vert close enough
		if( Vector2.Distance( closestEdge.v1.pos, snapPos ) <= weldTolerance ) { return closestEdge.v1; }
		if( Vector2.Distance( closestEdge.v2.pos, snapPos ) <= weldTolerance ) { return closestEdge.v2; }
		
		// Otherwise insert
		Assert(closestEdge != null);
		Vert v = SplitEdge( closestEdge, snapPos );
		Validate();
		
		return v;
	}
	
	/// <summary>
	/// Here the 10000 bound is a plain distance.
	/// </summary>
	private Edge FindEdge( Vector2 pos )
	{
		Mesh2D.Edge bestMatch = null;
		float bestDist = 10000.0f;
		foreach( Mesh2D.Edge e in edges )
		{
			float d = e.Dist(pos);
			if( d < bestDist )
			{
				bestDist = d;
				bestMatch = e;
			}
		}
		
		return bestMatch;
	}
	
	
	private Edge MakeEdge( Mesh2D.Vert v1, Mesh2D.Vert v2 )
	{
		// Reuse an existing edge if there is one
		Edge e = FindEdge( v1, v2 );
		
		// Otherwise - make a new one
		if( e == null )
		{
			e = new Mesh2D.Edge();
			e.v1 = v1;
			e.v2 = v2;
			edges.Add(e);
			v1.edges.Add(e);
			v2.edges.Add(e);
		}
		
		return e;
	}
	
	private Edge FindEdge( Mesh2D.Vert v1, Mesh2D.Vert v2 )
	{
		foreach( Mesh2D.Edge e in edges )
		{
			if( (e.v1 == v1 && e.v2 == v2) ||
			   (e.v1 == v2 && e.v2 == v1) )
			{
				return e;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Contains counts boundary points as inside, so a pos exactly on an edge shared by two tris
	/// trips the assert. InsertVert reaches this only after ruling out positions within
	/// weldTolerance of any edge.
	/// </summary>
	private Tri FindTri( Vector2 pos )
	{
		// Return null if not found
		Mesh2D.Tri tri = null;
		foreach( Mesh2D.Tri t in tris )
		{
			if( t.Contains(pos) )
			{
				// Ensure just one tri contains it (and not zero!)
				Assert( tri == null );
				
				// Remember tri
				tri = t;
			}
		}
		
		return tri;
	}
	
	/// <summary>
	/// Splits edge at the projection of pos, clamped to its ends. For (0,0)-(1,0) and pos
	/// (0.25,0.3), splitT is 0.25 and the new vert lands at (0.25,0), with srcPos, normal and
	/// tangent lerped by the same 0.25. The edge object survives as a-m, and each adjacent tri is
	/// cut in two by an edge from m to its opposite vert.
	/// </summary>
	private Vert SplitEdge( Edge edge, Vector2 pos )
	{
		// A---B is edge
		// A---M---B is desired relationship
		Validate();
		
		// Find closest point on edge to pos
		Vector2 p1 = edge.v1.pos;
		Vector2 p2 = edge.v2.pos;
		Vector2 ed = p2 - p1;
		
		float dNumer = Vector2.Dot( pos - p1, ed );
		float dDenom = ed.sqrMagnitude;
		
		// Prevent bad tiny edge crash
		if( Mathf.Abs( dDenom ) < 0.000000001f )
		{
			Starship.Log( "Edge split failing with tiny edge d" );
			SetMeshBroken();
			return edge.v1;
		}
		
		float splitT = Mathf.Clamp01( dNumer / dDenom );
		
		// Make a new vert at the needed pos
		Vector2 newPos = Vector2.Lerp( p1, p2, splitT );
		Vector3 newSrcPos = Vector3.Lerp( edge.v1.srcPos, edge.v2.srcPos, splitT );
		Vector3 newSrcNormal = Vector3.Lerp( edge.v1.srcNormal, edge.v2.srcNormal, splitT );
		Vector4 newSrcTangent = Vector4.Lerp( edge.v1.srcTangent, edge.v2.srcTangent, splitT );
		Edge ab = edge;
		Vert a = edge.v1;
		Vert b = edge.v2;
		Vert m = NewVert();
		Edge mb = NewEdge();
		Tri tri1 = ab.t1;
		Tri tri2 = ab.t2;

		// Recording mb lets ProgressiveRefreshCoincidentEdges retest the new half against whatever
		// ab was coincident with.
		edge.edgesMadeBySplitting.Add(mb);
		
		Edge am = null;
		Edge an = null;
		Edge bn = null;
		Vert n = null;
		Tri t1 = null;
		
		Edge md = null;
		Edge ad = null;
		Edge bd = null;
		Vert d = null;
		Tri t2 = null;
		
		m.pos = newPos;
		m.srcPos = newSrcPos;
		m.srcNormal = newSrcNormal;
		m.srcTangent = newSrcTangent;
		// The new half keeps ab's tag and timestamp, so a tagged cut stays tagged over both
		// halves. am and md start untagged.
		mb.tag = ab.tag;
		mb.tagTimestamp = ab.tagTimestamp;
		Assert( tri2 != null || tri1 != null );
		
		// First assemble new tri geometry
		if( tri1 != null )
		{
			am = NewEdge();
			// New tris start with tag 0; only sourceMeshID is carried over.
			t1 = NewTri();
			t1.sourceMeshID = tri1.sourceMeshID;
			// These lookups must happen before any Replace below, since they find the edges and
			// vert by the original a and b. an joins a and n, bn joins b and n, and n is opposite
			// ab.
			an = tri1.GetOpposite(b);
			bn = tri1.GetOpposite(a);
			n = tri1.GetOpposite(ab);
		}
		if( tri2 != null )
		{
			md = NewEdge();
			t2 = NewTri();
			t2.sourceMeshID = tri2.sourceMeshID;
			ad = tri2.GetOpposite(b);
			bd = tri2.GetOpposite(a);
			d = tri2.GetOpposite(ab);
		}
		
		// Link up all the new verts and edges
		m.edges.Add( ab );
		m.edges.Add( mb );
		// b now links to mb instead of ab, and ab is shortened to run from a to m.
		b.Replace( ab, mb );
		ab.Replace( b, m );
		mb.v1 = m;
		mb.v2 = b;
		if( tri1 != null )
		{
			n.edges.Add( am );
			m.edges.Add( am );
			m.tris.Add( tri1 );
			m.tris.Add( t1 );
			b.Replace( tri1, t1 );
			n.tris.Add( t1 );
			am.v1 = n; am.v2 = m;
			bn.Replace( tri1, t1 );
			
			am.t1 = tri1;
			am.t2 = t1;
			mb.t1 = t1;
			t1.v1 = tri1.v1;
			t1.v2 = tri1.v2;
			t1.v3 = tri1.v3;
			// t1 starts with tri1's vert order and swaps a for m, while tri1 swaps b for m. For
			// tri1 (a,b,n) this gives t1 (m,b,n) and tri1 (a,m,n), both keeping the original
			// winding.
			t1.Replace( a, m );
			tri1.Replace( b, m );
			tri1.Replace( bn, am );
			t1.e1 = mb;
			t1.e2 = bn;
			t1.e3 = am;

			Assert( tri1.AreaOK("EdgeSplit") );
			Assert( t1.AreaOK("EdgeSplit") );
		}
				
		if( tri2 != null )
		{
			d.edges.Add( md );
			m.edges.Add( md );
			m.tris.Add( t2 );
			m.tris.Add( tri2 );
			b.Replace( tri2, t2 );
			d.tris.Add( t2 );
			md.v1 = d; md.v2 = m;
			bd.Replace( tri2, t2 );
			
			md.t1 = tri2; 
			md.t2 = t2; 
			mb.t2 = t2;
			t2.v1 = tri2.v1;
			t2.v2 = tri2.v2;
			t2.v3 = tri2.v3;
			t2.Replace( a, m );
			tri2.Replace( b, m );
			tri2.Replace( bd, md );
			t2.e1 = mb;
			t2.e2 = bd;
			t2.e3 = md;

			Assert( tri2.AreaOK("EdgeSplit") );
			Assert( t2.AreaOK("EdgeSplit") );
		}
		
		
		Validate();
		
		return m;
	}
	
	/// <summary>
	/// Splits tri at interior pos P into three. The old object becomes (v1,P,v3), newTri1 becomes
	/// (v1,v2,P) and newTri2 becomes (P,v2,v3). Each keeps the original winding because only one
	/// corner is replaced by an interior point.
	/// </summary>
	private Vert SplitTri( Tri tri, Vector2 pos )
	{
		// Insert verts into tri(s)
		Assert( tri.Contains(pos) );
		Vert v1 = tri.v1;
		Vert v2 = tri.v2;
		Vert v3 = tri.v3;
		// eOpp1 is v1-v2 and moves to newTri1. eOpp2 is v2-v3 and moves to newTri2. eOpp3 is v3-v1
		// and stays with the old tri.
		Edge eOpp1 = tri.GetOpposite( v3 );
		Edge eOpp2 = tri.GetOpposite( v1 );
		Edge eOpp3 = tri.GetOpposite( v2 );
		Tri oldTri = tri;
		Tri newTri1 = NewTri();
		Tri newTri2 = NewTri();
		newTri1.sourceMeshID = oldTri.sourceMeshID;
		newTri2.sourceMeshID = oldTri.sourceMeshID;
		Vert newVert = NewVert();
		Edge newEdge1 = NewEdge();
		Edge newEdge2 = NewEdge();
		Edge newEdge3 = NewEdge();
		
		// Setup new vert
		newVert.pos = pos;
		float b1,b2,b3;
		// The weights sum to 1. At the centroid each is 1/3, so srcPos becomes the mean of the
		// three corners.
		tri.GetBarycentricCoords(pos, out b1, out b2, out b3);
		newVert.srcPos = v1.srcPos * b1 + v2.srcPos * b2 + v3.srcPos * b3;
		newVert.srcNormal = v1.srcNormal * b1 + v2.srcNormal * b2 + v3.srcNormal * b3;
		newVert.srcTangent = v1.srcTangent * b1 + v2.srcTangent * b2 + v3.srcTangent * b3;

		// Update bidirectional connections between existing verts to include new ones
		// Connect V1->NewVert etc
		v1.edges.Add(newEdge1);
		v2.edges.Add(newEdge2);
		v3.edges.Add(newEdge3);
		
		// Connect NewVert->V1 etc
		newVert.edges.Add(newEdge1);
		newVert.edges.Add(newEdge2);
		newVert.edges.Add(newEdge3);
		
		// Connect v1->newTri1 etc
		v1.tris.Add(newTri1);
		// Remove tri from v2
		v2.RemoveTri(oldTri);
		v2.tris.Add(newTri1);
		v2.tris.Add(newTri2);
		v3.tris.Add(newTri2);
		
		// Connect NewVert->newTri1 etc
		newVert.tris.Add(oldTri);
		newVert.tris.Add(newTri1);
		newVert.tris.Add(newTri2);
		
		
		
		// Link v1->newvert to newtri1 etc
		newEdge1.v1 = v1;
		newEdge2.v1 = v2;
		newEdge3.v1 = v3;
		
		newEdge1.v2 = newVert;
		newEdge2.v2 = newVert;
		newEdge3.v2 = newVert;
		
		
		// Link opp1 (old tri and triangle 1) to old tri and tri2 etc
		eOpp1.Replace( oldTri, newTri1 );
		eOpp2.Replace( oldTri, newTri2 );

		newEdge1.t1 = oldTri;
		newEdge1.t2 = newTri1;
		newEdge2.t1 = newTri1;
		newEdge2.t2 = newTri2;
		newEdge3.t1 = oldTri;
		newEdge3.t2 = newTri2;
		
		// link new tri1/2 to neighbours
		newTri1.v1 = newTri2.v1 = oldTri.v1;
		newTri1.v2 = newTri2.v2 = oldTri.v2;
		newTri1.v3 = newTri2.v3 = oldTri.v3;

		oldTri.Replace(v2, newVert);
		newTri1.Replace(v3, newVert);
		newTri2.Replace(v1, newVert);

		oldTri.e1 = eOpp3;
		oldTri.e2 = newEdge1;
		oldTri.e3 = newEdge3;
		
		newTri1.e1 = eOpp1;
		newTri1.e2 = newEdge1;
		newTri1.e3 = newEdge2;
		
		newTri2.e1 = eOpp2;
		newTri2.e2 = newEdge2;
		newTri2.e3 = newEdge3;

		Assert( oldTri.AreaOK("SplitTri") );
		Assert( newTri1.AreaOK("SplitTri") );
		Assert( newTri2.AreaOK("SplitTri") );

		return newVert;
	}
	
	
	// Joins the path along tagged edges between vert A and vert B
	public void EdgeJoinVerts( Mesh2D.Vert vertA, Mesh2D.Vert vertB, int edgeTag, bool tryReverse )
	{
		currentObject = this;
		if( meshBroken ) { return; }
		Validate();

		if( vertA == vertB ) { return; }

		// Neighbouring verts only need their shared edge tagged
		foreach( Mesh2D.Edge e in vertA.edges )
		{
			if( e.Has( vertB ) )
			{
				e.tag = edgeTag;
				e.tagTimestamp = currentTagTimestamp;
				DebugDrawEdge( e );
				return;
			}
		}

		bool drawDebug = false;
		Mesh2D.Vert curVert = vertA;
		int step = 0;
		while( curVert != vertB )
		{
			step++;
			// A walk longer than 100 steps marks the mesh broken and leaves the edges tagged so
			// far in place. Steps 91 to 100 log each vert.
			if( step > 100 )
			{
				SetMeshBroken();
				return;
			}
			if( step > 90 )
			{
				drawDebug = true;
				Starship.Log( "Timeout : Vert " + curVert.pos + " at index " + verts.IndexOf( curVert ) );
			}

			if( curVert.edges.Count == 0 || curVert.tris.Count == 0 )
			{
				SetMeshBroken();
				Starship.LogError( "Vert has " + curVert.edges.Count + " edges and " + curVert.tris.Count + " tris on step " + step );
				Starship.LogError( "Verts is at index " + verts.IndexOf( curVert ) );
				Starship.LogError( "At iteration " + step );
				StackDump();
				return;
			}

			Vector2 dirToTarget = (vertB.pos - curVert.pos).normalized;

			// Prefer an existing edge that reaches the target or points straight at it
			Mesh2D.Edge straightEdge = null;
			foreach( Mesh2D.Edge e in curVert.edges )
			{
				Mesh2D.Vert other = e.GetOpposite( curVert );
				if( other == vertB )
				{
					e.tag = edgeTag;
					e.tagTimestamp = currentTagTimestamp;
					DebugDrawEdge( e );
					return;
				}

				Vector2 dirAlongEdge = (other.pos - curVert.pos).normalized;
				// An edge counts as straight when the dot product is within 0.0001 of 1, about 0.8
				// degrees (acos 0.9999 is roughly 0.014 rad).
				if( Mathf.Abs( Vector2.Dot( dirToTarget, dirAlongEdge ) - 1.0f ) < uvRejectionToleranceSq )
				{
					straightEdge = e;
					break;
				}
			}

			if( straightEdge != null )
			{
				straightEdge.tag = edgeTag;
				straightEdge.tagTimestamp = currentTagTimestamp;
				DebugDrawEdge( straightEdge );
				curVert = straightEdge.GetOpposite( curVert );
				continue;
			}

			// Otherwise cross the far edge of whichever tri lies in the direction of the target
			bool stepped = false;
			foreach( Mesh2D.Tri t in curVert.tris )
			{
				Mesh2D.Edge farEdge = t.GetOpposite( curVert );
				Vector2 dirToV1 = (farEdge.v1.pos - curVert.pos).normalized;
				Vector2 dirToV2 = (farEdge.v2.pos - curVert.pos).normalized;
				float side1 = V2C( dirToTarget, dirToV1 );
				float side2 = V2C( dirToTarget, dirToV2 );

				if( drawDebug )
				{
					DbgLine( curVert.pos, farEdge.v1.pos, 600f, Color.red );
					DbgLine( curVert.pos, farEdge.v2.pos, 600f, Color.red );
					DbgLine( curVert.pos, vertB.pos, 600f, Color.green );
				}

				Vector2 crossPos;
				// Opposite signs mean the far edge's ends straddle the line through curVert toward
				// vertB. That line runs both ways, so a tri behind curVert can pass this test too,
				// hence the dot check below.
				if( (side1 < 0f) != (side2 < 0f) && farEdge.LineIntersect( curVert.pos, dirToTarget, out crossPos ) )
				{
					// Ignore crossings behind us
					if( Vector2.Dot( dirToTarget, crossPos - curVert.pos ) < 0f )
					{
						continue;
					}

					// Snap onto the far edge's verts when close enough
					if( Vector2.Distance( crossPos, farEdge.v1.pos ) < weldTolerance )
					{
						Mesh2D.Edge toV1 = curVert.GetEdgeTo( farEdge.v1 );
						toV1.tag = edgeTag;
						toV1.tagTimestamp = currentTagTimestamp;
						DebugDrawEdge( toV1 );
						curVert = farEdge.v1;
						stepped = true;
						break;
					}
					if( Vector2.Distance( crossPos, farEdge.v2.pos ) < weldTolerance )
					{
						Mesh2D.Edge toV2 = curVert.GetEdgeTo( farEdge.v2 );
						toV2.tag = edgeTag;
						toV2.tagTimestamp = currentTagTimestamp;
						DebugDrawEdge( toV2 );
						curVert = farEdge.v2;
						stepped = true;
						break;
					}

					// Split the far edge where the path crosses it
					Mesh2D.Vert splitVert = SplitEdge( farEdge, crossPos );
					Assert( splitVert != curVert );

					Mesh2D.Edge toSplit = null;
					foreach( Mesh2D.Edge e in curVert.edges )
					{
						if( e.Has( splitVert ) )
						{
							toSplit = e;
							break;
						}
					}
					Assert( toSplit != null );

					toSplit.tag = edgeTag;
					toSplit.tagTimestamp = currentTagTimestamp;
					DebugDrawEdge( toSplit );
					curVert = splitVert;
					stepped = true;
					// Leaving the loop right after SplitEdge is required: the split adds a tri to
					// curVert.tris, and continuing a foreach over a changed list throws.
					break;
				}
			}

			if( !stepped )
			{
				// Stuck; try walking from the other end instead
				if( tryReverse )
				{
					// Passing false keeps the reverse attempt from reversing again. Tags placed by
					// the failed forward walk remain.
					EdgeJoinVerts( vertB, vertA, edgeTag, false );
				}
				return;
			}
		}
	}

	public void RunTests()
	{
		// Relies on the start square's order A, B, C, D. It joins neighbours A-B, then B-D across
		// diagonal AC. InsertVert appends, so verts[3] is still D.
		currentObject = this;

		// Probe random positions
		for( int i = 0 ; i < 10 ; i++ )
		{
			Vector2 pos = new Vector2( Random.value, Random.value );
			Mesh2D.Tri t = FindTri( pos );
			Mesh2D.Vert v = FindVert( pos );
			Mesh2D.Edge e = FindEdge( pos );
		}

		Validate();
		EdgeJoinVerts( verts[0], verts[1], 1, true );
		InsertVert( new Vector2( 0.1f, 0.5f ) );
		EdgeJoinVerts( verts[1], verts[3], 2, true );
		Validate();
	}

	// Returns the tri internal or external to the mesh surface
	private static Tri GetInsideTri( Edge e, int extTag )
	{
		// Returns the adjacent tri tagged extTag when exactly one side has it, and null when
		// neither or both do.
		if( e.t1 == null || e.t2 == null )
		{			
			Tri existingTri = ( (e.t1 == null) ? (e.t2) : (e.t1) );
			return ( (existingTri.tag == extTag) ? (existingTri) : (null) );
		}
		else // Both tris exist
		{
			bool t1bad = (e.t1.tag == extTag);
			bool t2bad = (e.t2.tag == extTag);
			
			if( (t1bad != t2bad) )
			{
				return ( t1bad ? (e.t1) : (e.t2) );
			}
			else
			{
				return null;
			}
		}		
	}

	// Gets a rough normal for an edge vert by averaging the face normals
	private Vector3 GetBevelNormal( Vert v, int extTag )
	{
		// For counterclockwise tris, crossing the edge direction with forward points out of the
		// tri: edge (1,0) gives (0,-1,0). With no qualifying edges the result is zero.
		Vector3 avgNormal = Vector3.zero;

		foreach( Mesh2D.Edge edge in v.edges )
		{
			Mesh2D.Tri triIn = GetInsideTri( edge, extTag );
			if( triIn == null ) { continue; }
			
			Mesh2D.Vert triVert1 = edge.v1;
			Mesh2D.Vert triVert2 = edge.v2;
			
			// Move verts so they run around vert a clockwise or something
			if( triVert2 != triIn.NextVert( triVert1 ) )
			{
				triVert1 = edge.v2;
				triVert2 = edge.v1;
				Assert( triVert2 == triIn.NextVert(triVert1) );
			}
			
			avgNormal += Vector3.Cross( (Vector3)(triVert2.pos - triVert1.pos), Vector3.forward );
		}
		
		return avgNormal.normalized;
	}

	private static void Swap<T>(ref T x, ref T y)
	{
		T tmp = y;
		y = x;
		x = tmp;
	}

	/// <summary>
	/// Emits only tris whose tag equals the output partition, doubled for the back side, plus a
	/// two-tri wall along each outside edge. The output partition is extractMeshIndex when
	/// non-zero, else masterTriPartitionIndex. After deserialization all tags and the master index
	/// are 0, so every tri is emitted until PartitionTris runs.
	/// </summary>
	public void UpdateMesh( Mesh mesh, out Vector3 averageNormal )
	{
		currentObject = this;
		int facing = 2;
		float jitterMul = 0;
		doubleSided = true;
		
		int partitionTag = masterTriPartitionIndex;
		if( extractMeshIndex != 0 )
		{
			partitionTag = extractMeshIndex;
		}

		// Find number of tris we need
		int numTris = 0;
	 	foreach( Mesh2D.Tri t in tris )
 		{
			if( t.tag != partitionTag )
			{
				continue;
			}

			numTris++;
			
			// Marking by curSetTag, which is bumped after every call, avoids clearing setTag on
			// all verts. A vert's i is valid only for the call that marked it.
			t.v1.setTag = this.curSetTag;
			t.v2.setTag = this.curSetTag;
			t.v3.setTag = this.curSetTag;
		}
		
		if( doubleSided ) { numTris *= 2; }
		int numGoodEdges = 0;
		
		// Add polys around any exposed edges
		foreach( Mesh2D.Edge e in edges )
		{
			if( IsOutsideEdge( e, partitionTag ) )
			{
				// Each outside edge adds a quad of two tris. For example, 8 partition tris and 6
				// outside edges give 16 + 12 = 28 tris and 84 indices.
				numTris += 2;
				numGoodEdges++;
			}
		}

		int numTrueVerts = 0;
		float lowX = 10;
		float highX = -10;
		foreach( Mesh2D.Vert v in verts )
		{
			if( v.setTag == this.curSetTag )
			{
				float px = v.pos.x;
				lowX = Mathf.Min( lowX, px );
				highX = Mathf.Max( highX, px );
				numTrueVerts++;
			}
		}
		
		float halfX = ((lowX+highX)*0.5f);
		float width = highX - halfX;
		
		float jitterBase = jitterMul * (extractMeshIndex == 0 ? 0f : 0.025f);
		
		jitterBase = 0;
		
		int trueVertsInUse = numTrueVerts;

		// Each vert is output as a front, back and two edge-wall copies, plus one center vert
		int vertsPerTrueVert = 2;
		vertsPerTrueVert += facing;
		// With facing at 2 this is 4 copies per vert, so 10 marked verts give 41 verts with the
		// center at index 40. The copies are i (front), i+1 (back, 0.002 inward with flipped
		// normal), then i+2 and i+3 (wall copies of front and back).
		int numVertsNeeded = numTrueVerts * vertsPerTrueVert + 1;
		
		Vector3 []vertsToUse = new Vector3[numVertsNeeded];
		Vector2 []uVsToUse = new Vector2[numVertsNeeded];
		Vector3 []normalsToUse = new Vector3[numVertsNeeded];
		Vector4 []tangentsToUse = new Vector4[numVertsNeeded];
		
		int currentVert = 0;
		Vector3 centerPos = Vector3.zero;
		Vector3 centerNormal = Vector3.zero;
			
		foreach( Mesh2D.Vert v in verts )
		{
			if( v.setTag != this.curSetTag ) { continue; }
			
			Vector2 pos = v.pos;
			float posOnX = (Mathf.Abs(pos.x-halfX)/width);
			posOnX = posOnX*posOnX*posOnX * jitterBase;
			
			// Main vert
			Vector3 v1 = v.srcPos;
		
			// Secondary vert at opposite side
			Vector3 v2 = v.srcPos - v.srcNormal.normalized * 0.002f;
			vertsToUse[currentVert] = v1;
			normalsToUse[currentVert] = v.srcNormal.normalized;
			tangentsToUse[currentVert] = v.srcTangent;
			uVsToUse[currentVert] = v.pos;
			centerPos += vertsToUse[currentVert];
			centerNormal += normalsToUse[currentVert];
			
			v.i = currentVert++;
			vertsToUse[currentVert] = v2;
			normalsToUse[currentVert] = v.srcNormal.normalized * -1;
			tangentsToUse[currentVert] = v.srcTangent;
			uVsToUse[currentVert] = v.pos;
			centerPos += vertsToUse[currentVert];
			currentVert++;

			Vector3 normalBlank = Vector3.one;
			vertsToUse[currentVert] = v1;
			uVsToUse[currentVert] = v.pos;
			normalsToUse[currentVert] = normalBlank;
			tangentsToUse[currentVert] = v.srcTangent;
			currentVert++;
				
	
			vertsToUse[currentVert] = v2;
			uVsToUse[currentVert] = v.pos;
			normalsToUse[currentVert] = normalBlank;
			tangentsToUse[currentVert] = v.srcTangent;
			currentVert++;
		}
		
		// Flush tag
		this.curSetTag++;
		
		centerPos *= 1.0f/((float)trueVertsInUse);
		centerNormal = centerNormal.normalized;
		centerPos += (centerNormal * -0.02f);
		vertsToUse[currentVert] = centerPos;
		normalsToUse[currentVert] = centerNormal * -1f;
		tangentsToUse[currentVert] = Vector4.zero;
		uVsToUse[currentVert] = Vector2.zero;
		currentVert++;
		
		averageNormal = centerNormal;
		
		Starship.Assert( currentVert == numVertsNeeded, "Vertex count("+currentVert+")!=index("+numVertsNeeded+")");

		int []triArray = new int[numTris * 3];
		int triIndex = 0;

		// Build new data
		foreach( Mesh2D.Tri t in tris )
		{
			if( t.tag != partitionTag )
			{
				continue;
			}

			// Front tris use v1,v3,v2, the reverse of the stored order. The second copy uses the
			// stored order at offset facing, so it faces the other way.
			triArray[ triIndex++ ] = t.v1.i;
			triArray[ triIndex++ ] = t.v3.i;
			triArray[ triIndex++ ] = t.v2.i;
			if( doubleSided )
			{
				triArray[ triIndex++ ] = t.v1.i+facing;
				triArray[ triIndex++ ] = t.v2.i+facing;
				triArray[ triIndex++ ] = t.v3.i+facing;
			}
		}
		
		foreach( Edge e in edges )
		{
			if( !IsOutsideEdge( e, partitionTag ) )
			{
				continue;
			}
			
			// IsOutsideEdge guarantees exactly one adjacent tri is in the partition, so triToUse
			// is not null here. Its verts were marked in this call, so their i is current.
			Tri triToUse = GetInsideTri( e, partitionTag );
			Vert e1 = e.v1;
			Vert e2 = e.v2;
			
			// Move verts so they run around vert a clockwise or something
			if( e2 == triToUse.NextVert( e1 ) )
			{
				// After the swap, e1 to e2 runs against the inside tri's winding.
				Swap( ref e1, ref e2 );
			}

			triArray[ triIndex++ ] = e1.i + 3;
			triArray[ triIndex++ ] = e2.i + 3;
			triArray[ triIndex++ ] = e2.i + 2;

			triArray[ triIndex++ ] = e1.i + 3;
			triArray[ triIndex++ ] = e2.i + 2;
			triArray[ triIndex++ ] = e1.i + 2;
		}
		
		Assert( triIndex == numTris * 3 );

		mesh.Clear();
		mesh.vertices = vertsToUse;
		mesh.uv = uVsToUse;
		mesh.normals = normalsToUse;
		mesh.tangents = tangentsToUse;
		mesh.triangles = triArray;
		mesh.RecalculateBounds();
		// RecalculateNormals recomputes normals from the triangles, replacing those assigned
		// above.
		mesh.RecalculateNormals();
	}

	public Mesh MakeMesh(out Vector3 averageNormal)
	{
		currentObject = this;
		Mesh m = new Mesh();
		m.name = "CutoutMesh_" + meshIndex;
		UpdateMesh(m, out averageNormal);
		return m;
	}
	
	public bool HasVert( Mesh2D.Vert vert )
	{
		currentObject = this;
		return verts.Contains(vert);
	}

	public GameObject MakeTestObj(Material testMat, out Vector3 averageNormal)
	{
		currentObject = this;
		GameObject objToReturn = new GameObject();
		objToReturn.name = "OutputCraftMesh";
		MeshFilter mf = objToReturn.AddComponent<MeshFilter>();
		MeshRenderer mr = objToReturn.AddComponent<MeshRenderer>();
		mf.mesh = MakeMesh(out averageNormal);
		mr.material = testMat;
		mr.castShadows = false;
		mr.receiveShadows = false;
		mr.useLightProbes = true;
		return objToReturn;
	}

	/// <summary>
	/// Flood fills triTag over the tris reachable without crossing an edge tagged edgeTag. It also
	/// jumps to tris on coincident edges, which share 3D position but not UVs, so a partition can
	/// span a UV seam. Tag 0 means unvisited, hence the nonzero triTag. Recursion depth grows with
	/// partition size.
	/// </summary>
	void RecursivePaint(Mesh2D.Tri t, int edgeTag, int triTag)
	{
		// Check this is a valid triTag (non-zero)
		Assert( triTag != 0);
		
		t.tag = triTag;
		Edge []e = new Edge[] { t.e1, t.e2, t.e3 };
		foreach (Mesh2D.Edge edge in e)
		{
			// Fail if we crossed an edge
			if (edge.tag == edgeTag)
			{
				continue;
			}

			// Recurse onto neighbouring tri
			Mesh2D.Tri neighbour = edge.GetOpposite(t);
			if (neighbour != null && neighbour.tag == 0)
			{
				RecursivePaint(neighbour, edgeTag, triTag);
			}

			foreach (Mesh2D.Edge coedge in edge.coincidentOtherEdges)
			{
				if (coedge.tag == edgeTag)
					continue;
				neighbour = coedge.t1;
				if (neighbour != null && neighbour.tag == 0)
				{
					RecursivePaint(neighbour, edgeTag, triTag);
				}
				neighbour = coedge.t2;
				if (neighbour != null && neighbour.tag == 0)
				{
					RecursivePaint(neighbour, edgeTag, triTag);
				}
			}
		}
	}


	static void PrecalcEdgeTest( out EdgeVsEdgePrecalc info, Mesh2D.Edge e )
	{
		info.p1 = e.v1.srcPos;
		info.p2 = e.v2.srcPos;
		info.ed = info.p2 - info.p1;
		// Dividing by the squared length makes Dot(p - p1, inved) the parameter along the edge.
		// For ed (2,0,0), inved is (0.5,0,0), and a point at p1 + (1,0,0) gives 0.5.
		info.inved = info.ed / info.ed.sqrMagnitude;

		info.uv1 = e.v1.pos;
		info.uv2 = e.v2.pos;
		info.uvd = info.uv2 - info.uv1;
	}

	/// <summary>
	/// True when edgeB lies on edgeA's line in srcPos space, overlaps it, and has different UVs at
	/// both ends: the same 3D edge laid out twice in UV.
	/// </summary>
	static bool EdgesAreCoincident( ref EdgeVsEdgePrecalc edgeA, Mesh2D.Edge edgeB )
	{
		Vector3 p1 = edgeB.v1.srcPos;
		Vector3 p2 = edgeB.v2.srcPos;

		// Each of these parameters in the range 0..1 => projected point falls on the edge
		float lerp1 = Vector3.Dot(p1 - edgeA.p1, edgeA.inved);
		float lerp2 = Vector3.Dot(p2 - edgeA.p1, edgeA.inved);

		// The lerp values are fractions of edgeA's length, so weldTolerance here means 1% of it.
		// Both ends at or past the same end means the edges at most touch.
		if( (lerp1 < weldTolerance && lerp2 < weldTolerance) ||
		    (lerp1 > (1.0f-weldTolerance) && lerp2 > (1.0f-weldTolerance)) )
		{
			return false;
		}

		// Error distance of projected points against true points
		// in the range 0..edgesize when things are colinear
		float error1 = (edgeA.p1 + (edgeA.ed * lerp1) - p1).sqrMagnitude;
		float error2 = (edgeA.p1 + (edgeA.ed * lerp2) - p2).sqrMagnitude;

		// A squared tolerance of 1e-6 allows a perpendicular offset of 0.001 units.
		if (error1 > colinearityToleranceSq || error2 > colinearityToleranceSq)
		{
			return false;
		}

		// Compare the proposed uv at each lerp location to determine whether the lines really overlap
		Vector2 pLerp1 = edgeA.uv1 + edgeA.uvd * lerp1;
		Vector2 pLerp2 = edgeA.uv1 + edgeA.uvd * lerp2;

		// lastly : Compare UVs to determine whether this overlaps with a visual edge
		// This is not perfect, since if we split two perpendicular edges into thirds, these corners will
		// not match
		if ((pLerp1 - edgeB.v1.pos).sqrMagnitude < uvRejectionToleranceSq || (pLerp2 - edgeB.v2.pos).sqrMagnitude < uvRejectionToleranceSq )
		{
			return false;
		}

		return true;
	}

	static void AddEdgesWithSplits(List<Edge> edges, Edge e)
	{
		edges.Add(e);

		foreach (Edge e2 in e.edgesMadeBySplitting)
		{
			AddEdgesWithSplits(edges, e2);
		}
	}

	/// <summary>
	/// Tests every edge pair, which is O(E²). Clearing edgesMadeBySplitting makes the current edges
	/// the baseline for the next progressive refresh. tmpTag keeps each edge in
	/// m_edgesWithCoincidence only once.
	/// </summary>
	void RebuildCoincidentEdges()
	{
		// Clear set of edges we are tracking
		m_edgesWithCoincidence.Clear();

		EdgeVsEdgePrecalc precalc;

		int num = edges.Count;

		// First remove any coincident edges
		foreach( Edge e1 in edges )
		{
			e1.coincidentOtherEdges.Clear();
			e1.edgesMadeBySplitting.Clear();
			e1.tmpTag = 0;
		}

		// Find edges which are near-collinear and which overlap
		// e1 progresses through all possible values, e2 starts one up from e1
		for( int i1 = 0 ; i1 < num-1 ; i1++ )
		{
			Edge e1 = edges[i1];
			PrecalcEdgeTest(out precalc, e1);
			
			for( int i2 = i1+1 ; i2 < num ; i2++ )
			{
				Edge e2 = edges[i2];

				// Test the two edges to determine whether coincident
				if (!EdgesAreCoincident(ref precalc, e2))
				{
					continue;
				}

				// Mark as coincident
				e1.coincidentOtherEdges.Add(e2);
				e2.coincidentOtherEdges.Add(e1);

				// Record in the list of edges with coincidence, adding these edges if necessary
				// (if we already have them added for this flush nothing will happen)
				// Break into separate if blocks to avoid efficiency hit of searching list when we know
				// e1.tmpTag or e2.tmpTag = 1
				if (e1.tmpTag == 0)
				{
					m_edgesWithCoincidence.Add(e1);
					e1.tmpTag = 1;
				}
				if (e2.tmpTag == 0)
				{
					m_edgesWithCoincidence.Add(e2);
					e2.tmpTag = 1;
				}
			}
		}
	}

	// This is the fast version of RebuildCoincidentEdges - instead of attempting to totally redo the world
	// From scratch it isolates just those edges which may be affected by an edge cut and retests only those
	void ProgressiveRefreshCoincidentEdges()
	{
		// For each edge previously known to be coincident, the edges split off it since the last refresh
		// are retested against the edges it was coincident with (and the edges split off those)

		List<Edge> edgesToProject = new List<Edge>();
		edgesToProject.Capacity = 64;
		List<Edge> edgesYetToBeTested = new List<Edge>();
		edgesYetToBeTested.Capacity = 64;
		List<Edge> newEdgesWithCoincidence = new List<Edge>();

		// Allot indices to each edge so we can only compare pairs from each that were never compared
		int idx = 0;
		foreach (Edge e in edges)
		{
			e.tmpTag = 0;
			// tmpIndex is the edge's position in edges, used below so each pair is tested in one
			// direction only.
			e.tmpIndex = idx++;
			e.tmpCoincidentOtherEdges.Clear();
		}

		foreach (Edge primaryEdge in m_edgesWithCoincidence)
		{
			// edgesToProject = everything in the branch of edges split from this
			edgesToProject.Clear();
			AddEdgesWithSplits(edgesToProject, primaryEdge);

			// edgesYetToBeTested = the edges coincident with edgesToProject and all their splits
			edgesYetToBeTested.Clear();
			foreach (Edge edge in edgesToProject)
			{
				foreach (Edge otherEdge in edge.coincidentOtherEdges)
				{
					AddEdgesWithSplits(edgesYetToBeTested, otherEdge);
				}
			}

			// Test all edges in this one's family against all edges in the coincident families
			EdgeVsEdgePrecalc precalc;
			foreach (Edge edgeToProject in edgesToProject)
			{
				PrecalcEdgeTest(out precalc, edgeToProject);

				foreach (Edge edgeYetToBeTested in edgesYetToBeTested)
				{
					// Prevent edges testing twice in pairs due to order
					if (edgeToProject.tmpIndex >= edgeYetToBeTested.tmpIndex)
						continue;

					// Test the two edges to determine whether coincident
					if (EdgesAreCoincident(ref precalc, edgeYetToBeTested))
					{
						// Record that this is one of the relevant edges, in the new list,
						// adding it if neccessary
						// Break into separate if blocks to avoid efficiency hit of searching list when we know
						// e1.tmpTag or e2.tmpTag = 1
						if (edgeToProject.tmpTag == 0)
						{
							newEdgesWithCoincidence.Add(edgeToProject);
							edgeToProject.tmpTag = 1;
						}
						if (edgeYetToBeTested.tmpTag == 0)
						{
							newEdgesWithCoincidence.Add(edgeYetToBeTested);
							edgeYetToBeTested.tmpTag = 1;
						}

						// Tag each edge pair as coincident using temporary sets
						edgeToProject.tmpCoincidentOtherEdges.Add(edgeYetToBeTested);
						edgeYetToBeTested.tmpCoincidentOtherEdges.Add(edgeToProject);
					}
				}
			}
		}

		// Merge new coincidence map then replace the list with this new one
		foreach (Edge edge in edges)
		{
			// Swapping reuses the old list as the next run's tmp list, which the loop at the top
			// clears. Clearing edgesMadeBySplitting makes the next refresh start from the current
			// pieces.
			List<Edge> swap = edge.coincidentOtherEdges;
			edge.coincidentOtherEdges = edge.tmpCoincidentOtherEdges;
			edge.tmpCoincidentOtherEdges = swap;
			edge.edgesMadeBySplitting.Clear();
		}
		m_edgesWithCoincidence = newEdgesWithCoincidence;
	}

	// Fill holds the id of the partition each tri should last on
	public void PartitionTris( int edgeTag )
	{
		// Update all coincidence edges
		ProgressiveRefreshCoincidentEdges();

		currentObject = this;
		foreach( Tri t in tris )
		{
			t.tag = 0;
		}

		// Count fill edges
		int edgeDebug = 0;
		foreach( Edge e in edges )
		{
			if( e.tag == edgeTag )
			{
				edgeDebug++;
			}
		}
		List<Tri> remainingTris = new List<Tri>(this.tris);
		// Partitions are numbered from 1. The master is the only partition if there is one, else
		// the only one touching a boundary edge, else the largest by UV area among all. With no
		// tris, numTriPartitions is 0 and masterTriPartitionIndex keeps its previous value.
		int setId = 1;

		// -----------------------------------------------------
		// 				FIND PARTITIONS
		// -----------------------------------------------------
		while (remainingTris.Count > 0)
		{
			// Climb recursive tree of children, until all unknown space is handled
			Mesh2D.Tri t = remainingTris[0];
			RecursivePaint(t, edgeTag, setId);

			// Remove recursively tagged tris from remainingTris
			remainingTris.RemoveAll(tri => tri.tag == setId);

			// Test new tri
			setId++;
		}
		this.numTriPartitions = (setId - 1);

		// -----------------------------------------------------
		// 		PICK PARTITION WITH LARGEST SURFACE AREA
		// -----------------------------------------------------
		// Short-circuit if this is the only one
		if (this.numTriPartitions == 1)
		{
			masterTriPartitionIndex = tris[0].tag;
		}
		else
		{
			bool []hasOutsideTagMask = new bool[this.numTriPartitions + 1];

			foreach (Mesh2D.Edge e in edges)
			{
				// If edge is on the outside, we note which tri group it came from
				// Ignore edges which are inside the craft
				if (e.t1 == null || e.t2 == null)
				{
					if (e.t1 != null)
					{
						masterTriPartitionIndex = e.t1.tag;
						hasOutsideTagMask[e.t1.tag] = true;
					}
					else
					{
						masterTriPartitionIndex = e.t2.tag;
						hasOutsideTagMask[e.t2.tag] = true;
					}
				}
			}

			int hasFound = 0;
			foreach (bool b in hasOutsideTagMask)
			{
				if (b)
				{
					hasFound++;
				}
			}

			// If only one outside, we have found our group and shortcircuit
			if (hasFound == 1)
			{
				return;
			}

			// Find out how big each group is
			float[] groupSizeMask = new float[numTriPartitions + 1];
			foreach (Mesh2D.Tri t in tris)
			{
				// Area is doubled signed area, which scales all groups alike and so does not
				// change which is largest.
				groupSizeMask[t.tag] += t.Area();
			}

			// Keep the biggest face zone
			float largest = 0;
			for (int i = 1; i < groupSizeMask.Length; i++)
			{
				if (groupSizeMask[i] > largest)
				{
					largest = groupSizeMask[i];
					masterTriPartitionIndex = i;
				}
			}
		}
	}

	/// <summary>
	/// An id outside 1..numTriPartitions removes every partition.
	/// </summary>
	public void RemoveTrisExcept(int partitionId)
	{
		// Clear out all floating tris
		// Non-partition tris will still exist, and you may wish to export these too
		currentObject = this;

		for (int i = 1; i <= numTriPartitions; i++)
		{
			if (i != partitionId)
			{
				RemovePartitionTris(i);
			}
		}
	}

	/// <summary>
	/// Unlinks before RemoveAll so no edge or vert keeps a removed tri. An edge is dropped once
	/// neither side has a tri, and a vert once it has no edges and no tris. numTriPartitions and
	/// the remaining tags are left as they are.
	/// </summary>
	public void RemovePartitionTris( int triTag )
	{
		currentObject = this;
		if( meshBroken ) { return; }

		// Keep for debugging
		int oldTris = tris.Count;
		int oldEdges = edges.Count;
		int oldVerts = verts.Count;
		
		// Remove bona fide tris (freeing up dangling edges and verts)
		foreach (Mesh2D.Tri tri in tris)
		{
			if (tri.tag == triTag)
			{
				tri.e1.RemoveTri(tri);
				tri.e2.RemoveTri(tri);
				tri.e3.RemoveTri(tri);
				tri.v1.RemoveTri(tri);
				tri.v2.RemoveTri(tri);
				tri.v3.RemoveTri(tri);
			}
		}
		
		// Clear out dead bodies
		tris.RemoveAll(tri => tri.tag == triTag);

		// Remove dangling edges
		foreach (Mesh2D.Edge edge in edges)
		{
			if (edge.t1 == null && edge.t2 == null)
			{
				edge.v1.RemoveEdge(edge);
				edge.v2.RemoveEdge(edge);
			}
		}
		edges.RemoveAll(edge => edge.t1 == null && edge.t2 == null);

		// Clear empty verts
		verts.RemoveAll(vert => vert.edges.Count == 0 && vert.tris.Count == 0);

		Validate();
	}
	
	// 1. All verts linked up bidirectionally
	// 2. All edges have valid verts
	// 3. All tris have valid verts and edges
	private void BakeConnectivity()
	{
		// All verts reference tris and edges that include them
		foreach( Mesh2D.Vert v in verts )
		{
			Assert( v.edges.Count >= 2 );
			Assert( v.tris.Count >= 1 );
			
			foreach( Edge e in v.edges )
			{
				Assert( e.Has(v) );
				Assert( edges.Contains(e) );
			}
			
			foreach( Tri t in v.tris )
			{
				Assert( t.Has(v) );
				Assert( tris.Contains(t) );
			}
		}
		
		// All edges reference verts which reference them
		// Also, it's possible edges haven't been linked, since this is primarily a relic from
		// initial tri creation
		foreach( Edge e in edges )
		{
			Assert( e.v1.Has(e) );
			Assert( e.v2.Has(e) );
			Assert( verts.Contains(e.v1) );
			Assert( verts.Contains(e.v2) );
			if( e.t1 != null )
			{
				Assert( e.t1.Has(e) );
				Assert( tris.Contains(e.t1) );
			}
			if( e.t2 != null )
			{
				Assert( e.t2.Has(e) );
				Assert( tris.Contains(e.t2) );
			}
		}
		
		
		// All tris reference verts which reference them
		// All tris reference edges which reference them
		foreach( Tri t in tris )
		{	
			Assert( t.v1.Has(t) );
			Assert( t.v2.Has(t) );
			Assert( t.v3.Has(t) );

			Assert( t.e1.Has(t) );
			Assert( t.e2.Has(t) );
			Assert( t.e3.Has(t) );
			
			Assert( verts.Contains(t.v1) );
			Assert( verts.Contains(t.v2) );
			Assert( verts.Contains(t.v3) );
			
			Assert( edges.Contains(t.e1) );
			Assert( edges.Contains(t.e2) );
			Assert( edges.Contains(t.e3) );

			Assert( t.AreaOK("Validate") );
		}
	}

	/// <summary>
	/// Without forceValidate this returns at once, so the checks run only from AddSecondaryMesh.
	/// Rules: each vert has at least two edges and one tri, all links point both ways and into this
	/// mesh's lists, and every tri passes AreaOK.
	/// </summary>
	private void Validate( bool forceValidate = false )
	{
		if (!forceValidate)
			return;

		// All verts reference tris and edges that include them
		foreach( Mesh2D.Vert v in verts )
		{
			Assert( v.edges.Count >= 2 );
			Assert( v.tris.Count >= 1 );
			
			foreach( Edge e in v.edges )
			{
				Assert( e.Has(v) );
				Assert( edges.Contains(e) );
			}
			
			foreach( Tri t in v.tris )
			{
				Assert( t.Has(v) );
				Assert( tris.Contains(t) );
			}
		}
		
		// All edges reference verts which reference them
		// Also, they should reference tris which reference them too 
		foreach( Edge e in edges )
		{
			Assert( e.v1.Has(e) );
			Assert( e.v2.Has(e) );
			Assert( verts.Contains(e.v1) );
			Assert( verts.Contains(e.v2) );
			if( e.t1 != null )
			{
				Assert( e.t1.Has(e) );
				Assert( tris.Contains(e.t1) );
			}
			if( e.t2 != null )
			{
				Assert( e.t2.Has(e) );
				Assert( tris.Contains(e.t2) );
			}
		}
		
		// All tris reference verts which reference them
		// All tris reference edges which reference them
		foreach( Tri t in tris )
		{	
			Assert( t.v1.Has(t) );
			Assert( t.v2.Has(t) );
			Assert( t.v3.Has(t) );

			Assert( t.e1.Has(t) );
			Assert( t.e2.Has(t) );
			Assert( t.e3.Has(t) );
			
			Assert( verts.Contains(t.v1) );
			Assert( verts.Contains(t.v2) );
			Assert( verts.Contains(t.v3) );
			
			Assert( edges.Contains(t.e1) );
			Assert( edges.Contains(t.e2) );
			Assert( edges.Contains(t.e3) );

			Assert( t.AreaOK("Validate") );
		}
	}
	
	/// <summary>
	/// True for a boundary edge whose only tri is in the partition, or an interior edge with the
	/// partition on exactly one side. Only the first case sets m_foundTrueOutsideEdge.
	/// </summary>
	private bool IsOutsideEdge( Edge e, int extTag )
	{
		if( e.t1 == null || e.t2 == null )
		{			
			Tri existingTri = ( (e.t1 == null) ? (e.t2) : (e.t1) );
			bool outsideTri = (existingTri.tag == extTag );
			if (outsideTri)
			{
				m_foundTrueOutsideEdge = true;
				return true;
			}
		}
		else // Both tris exist
		{
			if ( (e.t1.tag == extTag) != (e.t2.tag == extTag) )
			{
				return true;
			}
		}
	
		return false;
	}

	private static void DebugDrawEdge( Mesh2D.Edge e )
	{
		DbgLine(e.v1.pos, e.v2.pos, 5.0f, Color.white);
	}
	
	// debug line in 2D mesh space
	private static void DbgLine(Vector2 p1, Vector2 p2, float dwellTime, Color col)
	{
	}

	// -----------------------------------------------------------------------------------
	// 									TYPES
	// -----------------------------------------------------------------------------------

	[System.Serializable] public class Vert
	{
		[SerializeField] public int i;
		[SerializeField] public int setTag;
		/// <summary>
		/// Unity vectors travel through the _s fields and links through the index lists, since only
		/// those are serialized.
		/// </summary>
		[System.NonSerialized] public Vector2 pos;
		[System.NonSerialized] public Vector3 srcPos;
		[System.NonSerialized] public Vector3 srcNormal;
		[System.NonSerialized] public Vector4 srcTangent;
		[SerializeField] public SVector2 pos_s;
		[SerializeField] public SVector3 srcPos_s;
		[SerializeField] public SVector3 srcNormal_s;
		[SerializeField] public SVector4 srcTangent_s;
		[System.NonSerialized] public int persistIndex;
		[SerializeField] public List<int> edges_i;
		[SerializeField] public List<int> tris_i;
		[System.NonSerialized] public List<Mesh2D.Edge> edges = new List<Mesh2D.Edge>();
		[System.NonSerialized] public List<Mesh2D.Tri> tris = new List<Mesh2D.Tri>();

		public Vert()
		{
		}

		/// <summary>
		/// The lists are copied but still point at the source mesh's items until DeepCopyFrom
		/// remaps them.
		/// </summary>
		public Vert( Mesh2D.Vert srcVert )
		{
			i = srcVert.i;
			setTag = srcVert.setTag;
			pos = srcVert.pos;
			srcPos = srcVert.srcPos;
			srcNormal = srcVert.srcNormal;
			srcTangent = srcVert.srcTangent;
			persistIndex = srcVert.persistIndex;
			edges = new List<Mesh2D.Edge>( srcVert.edges );
			tris = new List<Mesh2D.Tri>( srcVert.tris );
		}

		public void PrepareForSerialization()
		{
			pos_s = (SVector2)pos;
			srcPos_s = (SVector3)srcPos;
			srcNormal_s = (SVector3)srcNormal;
			srcTangent_s = (SVector4)srcTangent;

			edges_i = new List<int>();
			foreach( Mesh2D.Edge e in edges )
			{
				edges_i.Add( e.persistIndex );
			}

			tris_i = new List<int>();
			foreach( Mesh2D.Tri t in tris )
			{
				tris_i.Add( t.persistIndex );
			}
		}

		public void FixupAfterDeserialization( Mesh2D srcMesh )
		{
			pos = (Vector2)pos_s;
			srcPos = (Vector3)srcPos_s;
			srcNormal = (Vector3)srcNormal_s;
			srcTangent = (Vector4)srcTangent_s;

			edges = new List<Mesh2D.Edge>();
			foreach( int index in edges_i )
			{
				edges.Add( srcMesh.edges[index] );
			}
			edges_i = null;

			tris = new List<Mesh2D.Tri>();
			foreach( int index in tris_i )
			{
				tris.Add( srcMesh.tris[index] );
			}
			tris_i = null;
		}

		public void RemoveEdge( Mesh2D.Edge edge )
		{
			Mesh2D.Assert( edges.Contains(edge) );
			edges.Remove( edge );
		}

		public void RemoveTri( Mesh2D.Tri tri )
		{
			Mesh2D.Assert( tris.Contains(tri) );
			tris.Remove( tri );
		}

		public void Replace( Mesh2D.Edge oldEdge, Mesh2D.Edge newEdge )
		{
			Mesh2D.Assert( edges.Contains(oldEdge) );
			edges.Remove( oldEdge );
			edges.Add( newEdge );
		}

		public void Replace( Mesh2D.Tri oldTri, Mesh2D.Tri newTri )
		{
			Mesh2D.Assert( tris.Contains(oldTri) );
			tris.Remove( oldTri );
			tris.Add( newTri );
		}

		public Mesh2D.Edge GetEdgeTo( Mesh2D.Vert v )
		{
			foreach( Mesh2D.Edge e in edges )
			{
				if( e.GetOpposite( this ) == v )
				{
					return e;
				}
			}
			return null;
		}

		public bool Has( Mesh2D.Edge e )
		{
			return edges.Contains( e );
		}

		public bool Has( Mesh2D.Tri t )
		{
			return tris.Contains( t );
		}

		// True if an odd number of this vert's edges carry the tag
		public bool HasOpenEdgeTag( int edgeTag )
		{
			int count = 0;
			foreach( Mesh2D.Edge e in edges )
			{
				if( e.tag == edgeTag )
				{
					count++;
				}
			}
			// An odd count, such as 1 or 3, means a tagged path ends here.
			return (count & 1) == 1;
		}
	}

	[System.Serializable] public class Edge
	{
		[System.NonSerialized] public int tmpIndex;
		[System.NonSerialized] public int tmpTag;
		[System.NonSerialized] public Mesh2D.Vert v1;
		[System.NonSerialized] public Mesh2D.Vert v2;
		[System.NonSerialized] public Mesh2D.Tri t1;
		[System.NonSerialized] public Mesh2D.Tri t2;
		[SerializeField] public int v1_i;
		[SerializeField] public int v2_i;
		[SerializeField] public int t1_i;
		[SerializeField] public int t2_i;
		[SerializeField] public int tag;
		[SerializeField] public int tagTimestamp;
		[SerializeField] public int persistIndex;
		[System.NonSerialized] public List<Mesh2D.Edge> coincidentOtherEdges = new List<Mesh2D.Edge>();
		[System.NonSerialized] public List<Mesh2D.Edge> tmpCoincidentOtherEdges = new List<Mesh2D.Edge>();
		[System.NonSerialized] public List<Mesh2D.Edge> edgesMadeBySplitting = new List<Mesh2D.Edge>();

		public Edge()
		{
		}

		public Edge( Mesh2D.Edge srcEdge )
		{
			v1 = srcEdge.v1;
			v2 = srcEdge.v2;
			t1 = srcEdge.t1;
			t2 = srcEdge.t2;
			tag = srcEdge.tag;
			tagTimestamp = srcEdge.tagTimestamp;
			persistIndex = srcEdge.persistIndex;
		}

		public void PrepareForSerialization()
		{
			v1_i = v1.persistIndex;
			v2_i = v2.persistIndex;
			// -1 stands for no tri.
			t1_i = (t1 != null) ? t1.persistIndex : -1;
			t2_i = (t2 != null) ? t2.persistIndex : -1;
		}

		public void FixupAfterDeserialization( Mesh2D srcMesh )
		{
			v1 = srcMesh.verts[v1_i];
			v2 = srcMesh.verts[v2_i];
			t1 = (t1_i == -1) ? null : srcMesh.tris[t1_i];
			t2 = (t2_i == -1) ? null : srcMesh.tris[t2_i];
			coincidentOtherEdges = new List<Mesh2D.Edge>();
			tmpCoincidentOtherEdges = new List<Mesh2D.Edge>();
			edgesMadeBySplitting = new List<Mesh2D.Edge>();
		}

		// Distance from pos to the nearest point on the edge
		public float Dist( Vector2 pos )
		{
			return Vector2.Distance( pos, ClosestPos( pos ) );
		}

		public Vector2 ClosestPos( Vector2 pos )
		{
			Vector2 p1 = v1.pos;
			Vector2 p2 = v2.pos;
			Vector2 ed = p2 - p1;
			float numer = Vector2.Dot( pos - p1, ed );
			float denom = ed.sqrMagnitude;

			// Degenerate edge
			if( denom < 0.00001f )
			{
				return p1;
			}

			float lerp = numer / denom;
			if( lerp <= 0f ) { return p1; }
			if( lerp >= 1f ) { return p2; }
			return Vector2.Lerp( p1, p2, lerp );
		}

		public void Replace( Mesh2D.Vert oldVert, Mesh2D.Vert newVert )
		{
			if( v1 == oldVert )
			{
				v1 = newVert;
			}
			else
			{
				Mesh2D.Assert( v2 == oldVert );
				v2 = newVert;
			}
		}

		public void Replace( Mesh2D.Tri oldTri, Mesh2D.Tri newTri )
		{
			if( t1 == oldTri )
			{
				t1 = newTri;
			}
			else
			{
				Mesh2D.Assert( t2 == oldTri );
				t2 = newTri;
			}
		}

		public Mesh2D.Vert GetOpposite( Mesh2D.Vert v )
		{
			if( v == v1 )
			{
				return v2;
			}
			Mesh2D.Assert( v == v2 );
			return v1;
		}

		public Mesh2D.Tri GetOpposite( Mesh2D.Tri t )
		{
			if( t == t1 )
			{
				return t2;
			}
			Mesh2D.Assert( t == t2 );
			return t1;
		}

		public bool Has( Mesh2D.Vert v )
		{
			return v1 == v || v2 == v;
		}

		public bool Has( Mesh2D.Tri t )
		{
			return t1 == t || t2 == t;
		}

		// Intersects the infinite line through the edge with the ray o0 + d0 * t
		public bool LineIntersect( Vector2 o0, Vector2 d0, out Vector2 intersectPos )
		{
			// The hit may lie outside the edge's ends or behind o0. For o0 (0,0), d0 (1,0) and
			// edge (2,-1)-(2,1), t is 2 and the hit is (2,0). Near-parallel lines, with |cross|
			// under 1e-5, return false.
			Vector2 p1 = v1.pos;
			Vector2 ed = v2.pos - p1;
			float denom = Mesh2D.V2C( d0, ed );
			if( Mathf.Abs( denom ) < 0.00001f )
			{
				intersectPos = Vector2.zero;
				return false;
			}

			float t = Mesh2D.V2C( p1 - o0, ed ) / denom;
			intersectPos = o0 + d0 * t;
			return true;
		}

		public void AddTri( Mesh2D.Tri t )
		{
			// Adding a tri already linked does nothing, so MakeEdge reuse is harmless. A third
			// distinct tri still overwrites t2 after the assert flags the mesh.
			if( t == t1 || t == t2 )
			{
				return;
			}
			if( t1 == null )
			{
				t1 = t;
				return;
			}
			Mesh2D.Assert( t2 == null );
			t2 = t;
		}

		public void RemoveTri( Mesh2D.Tri t )
		{
			Mesh2D.Assert( t1 == t || t2 == t );
			if( t1 == t )
			{
				t1 = null;
			}
			else
			{
				t2 = null;
			}
		}
	}

	[System.Serializable] public class Tri
	{
		[SerializeField] public int i;
		[System.NonSerialized] public Mesh2D.Vert v1;
		[System.NonSerialized] public Mesh2D.Vert v2;
		[System.NonSerialized] public Mesh2D.Vert v3;
		[System.NonSerialized] public Mesh2D.Edge e1;
		[System.NonSerialized] public Mesh2D.Edge e2;
		[System.NonSerialized] public Mesh2D.Edge e3;
		[SerializeField] public int v1_i;
		[SerializeField] public int v2_i;
		[SerializeField] public int v3_i;
		[SerializeField] public int e1_i;
		[SerializeField] public int e2_i;
		[SerializeField] public int e3_i;
		[SerializeField] public int sourceMeshID;
		[SerializeField] public int tag;
		[SerializeField] public int persistIndex;

		public Tri()
		{
		}

		public Tri( Mesh2D.Tri srcTri )
		{
			i = srcTri.i;
			v1 = srcTri.v1;
			v2 = srcTri.v2;
			v3 = srcTri.v3;
			e1 = srcTri.e1;
			e2 = srcTri.e2;
			e3 = srcTri.e3;
			tag = srcTri.tag;
			persistIndex = srcTri.persistIndex;
		}

		public bool Contains( Vector2 pos )
		{
			Vector2 p1 = v1.pos;
			Vector2 p2 = v2.pos;
			Vector2 p3 = v3.pos;
			float side1 = Mesh2D.V2C( pos - p1, p2 - p1 );
			float side2 = Mesh2D.V2C( pos - p2, p3 - p2 );
			float side3 = Mesh2D.V2C( pos - p3, p1 - p3 );
			// Assumes counterclockwise order (positive SignedArea). For such a tri each cross
			// product is zero or negative for points inside or on the boundary.
			return side1 <= 0f && side2 <= 0f && side3 <= 0f;
		}

		public float Area()
		{
			return SignedArea( v1.pos, v2.pos, v3.pos );
		}

		public bool AreaOK( string info )
		{
			float area = SignedArea( v1.pos, v2.pos, v3.pos );
			// Rejects clockwise and degenerate tris as well as slivers whose doubled area is under
			// about 1e-7.
			float minArea = 1.00000015E-07f;
			bool ok = area >= minArea;
			if( !ok )
			{
				Mesh2D.DbgLine( v1.pos, v2.pos, 600f, Color.blue );
				Mesh2D.DbgLine( v2.pos, v3.pos, 600f, Color.blue );
				Mesh2D.DbgLine( v3.pos, v1.pos, 600f, Color.blue );
				Starship.Log( "Area not ok : " + info );
				Starship.Log( "Posns= " + v1.pos + v2.pos + v3.pos );
				Starship.Log( "Tri area = " + area );
			}
			return ok;
		}

		private float SignedArea( Vector2 a, Vector2 b, Vector2 c )
		{
			// This is twice the tri's area, positive when counterclockwise: (0,0),(1,0),(0,1)
			// gives 1.
			return Mesh2D.V2C( b - a, c - a );
		}

		public void GetBarycentricCoords( Vector2 pos, out float b1, out float b2, out float b3 )
		{
			float total = SignedArea( v1.pos, v2.pos, v3.pos );
			b1 = SignedArea( v2.pos, v3.pos, pos ) / total;
			b2 = SignedArea( v3.pos, v1.pos, pos ) / total;
			b3 = SignedArea( v1.pos, v2.pos, pos ) / total;
		}

		public Mesh2D.Vert NextVert( Mesh2D.Vert v )
		{
			if( v == v1 ) { return v2; }
			if( v == v2 ) { return v3; }
			Mesh2D.Assert( v == v3 );
			return v1;
		}

		// Returns the vert not on the given edge
		public Mesh2D.Vert GetOpposite( Mesh2D.Edge toEdge )
		{
			if( toEdge.v1 != v1 && toEdge.v2 != v1 )
			{
				Mesh2D.Assert( toEdge.v1 == v2 || toEdge.v2 == v2 );
				Mesh2D.Assert( toEdge.v1 == v3 || toEdge.v2 == v3 );
				return v1;
			}
			if( toEdge.v1 != v2 && toEdge.v2 != v2 )
			{
				Mesh2D.Assert( toEdge.v1 == v1 || toEdge.v2 == v1 );
				Mesh2D.Assert( toEdge.v1 == v3 || toEdge.v2 == v3 );
				return v2;
			}
			Mesh2D.Assert( toEdge.v1 == v1 || toEdge.v2 == v1 );
			Mesh2D.Assert( toEdge.v1 == v2 || toEdge.v2 == v2 );
			return v3;
		}

		// Returns the edge not touching the given vert
		public Mesh2D.Edge GetOpposite( Mesh2D.Vert toVert )
		{
			if( e1.v1 != toVert && e1.v2 != toVert )
			{
				Mesh2D.Assert( e2.v1 == toVert || e2.v2 == toVert );
				Mesh2D.Assert( e3.v1 == toVert || e3.v2 == toVert );
				return e1;
			}
			if( e2.v1 != toVert && e2.v2 != toVert )
			{
				Mesh2D.Assert( e1.v1 == toVert || e1.v2 == toVert );
				Mesh2D.Assert( e3.v1 == toVert || e3.v2 == toVert );
				return e2;
			}
			Mesh2D.Assert( e1.v1 == toVert || e1.v2 == toVert );
			Mesh2D.Assert( e2.v1 == toVert || e2.v2 == toVert );
			return e3;
		}

		public void Replace( Mesh2D.Vert oldVert, Mesh2D.Vert newVert )
		{
			if( v1 == oldVert )
			{
				v1 = newVert;
			}
			else if( v2 == oldVert )
			{
				v2 = newVert;
			}
			else
			{
				Mesh2D.Assert( v3 == oldVert );
				v3 = newVert;
			}
		}

		public void Replace( Mesh2D.Edge oldEdge, Mesh2D.Edge newEdge )
		{
			if( e1 == oldEdge )
			{
				e1 = newEdge;
			}
			else if( e2 == oldEdge )
			{
				e2 = newEdge;
			}
			else
			{
				Mesh2D.Assert( e3 == oldEdge );
				e3 = newEdge;
			}
		}

		public bool Has( Mesh2D.Vert v )
		{
			return v1 == v || v2 == v || v3 == v;
		}

		public bool Has( Mesh2D.Edge e )
		{
			return e1 == e || e2 == e || e3 == e;
		}

		public void PrepareForSerialization()
		{
			v1_i = v1.persistIndex;
			v2_i = v2.persistIndex;
			v3_i = v3.persistIndex;
			e1_i = e1.persistIndex;
			e2_i = e2.persistIndex;
			e3_i = e3.persistIndex;
		}

		public void FixupAfterDeserialization( Mesh2D srcMesh )
		{
			v1 = srcMesh.verts[v1_i];
			v2 = srcMesh.verts[v2_i];
			v3 = srcMesh.verts[v3_i];
			e1 = srcMesh.edges[e1_i];
			e2 = srcMesh.edges[e2_i];
			e3 = srcMesh.edges[e3_i];
		}
	}

	private struct EdgeVsEdgePrecalc
	{
		public Vector3 p1;
		public Vector3 p2;
		public Vector3 ed;
		public Vector3 inved;
		public Vector2 uv1;
		public Vector2 uv2;
		public Vector2 uvd;
	}
}
