/*
 * Builds one dynamic world-space mesh that holds every decal. Each request becomes a quad on the
 * hit surface that is folded across neighbouring triangles, clipped to each triangle and appended
 * to a ring of vertex slots. AddSingleDecal and the continuous-trail calls all funnel into
 * AddDecal, which gathers nearby mesh colliders, picks a material slot and hands each collider to
 * the recursive ProcessTriangle. Those calls change the decal list, the shared vertex arrays and
 * per-material counters, and Update pushes the result to the Mesh only when a change flag is set.
 * Awake must run before anything calls Get, and Start must finish before any decal is added
 * because it allocates the buffers and submeshes; when the ring fills, the oldest decals are
 * dropped first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Rand = UnityEngine.Random;

/// <summary>
/// Manages the creation and lifecycle of all decals in the world, including blast damage, bullet hits, goo splats etc.
/// </summary>
public class DecalManager : MonoBehaviour
{

    /// <summary>
    /// The vertex ring holds three times this many slots, so 16384 gives 49152; ring indices wrap
    /// modulo that size and the release accounting assumes the same value.
    /// </summary>
    private int m_maxTriangles = 16384;

    /// <summary>
    /// Selects both the tile range inside the material's atlas (in ProcessTriangle) and which
    /// material type is looked up (in AddDecal).
    /// </summary>
    [System.Serializable]
    public enum DecalTypeId
    {
        kDecalTypeDamageSingle = 0,     // applied to a large area of the surface, a single instance of the decal is chosen at random per location
        kDecalTypeDamageContinuous,     // applied in a line on the surface, consecutive tiles of the texture are selected per decal segment
        kDecalTypeGooSplat              // a specific single tile version's selected
    }

    /// <summary>
    /// Describes the percieved material type of the decal for selecting appropriate graphics to render onto the decals
    /// </summary>
	[System.Serializable]
	public class DecalMaterial
	{
        /// <summary>
        /// These names are the only link between an inspector-chosen material and
        /// DecalMaterialTypeId: Start matches m_materialType against kDecalMaterialTypeNames by
        /// position, so the array order must follow the enum order.
        /// </summary>
        private const string kDecalMaterialTypeNameConcreteDamage = "concrete damage";
        private const string kDecalMaterialTypeNameTarmacDamage = "tarmac damage";
        private const string kDecalMaterialTypeNameMetalDamage = "metal damage";
        private const string kDecalMaterialTypeNameGlassDamage = "glass damage";
        private const string kDecalMaterialTypeNameBlackGooSplats = "black goo splats";

        /// <summary>
        /// kNumDecalMaterialTypes is a count used as the loop bound in Start, not a selectable
        /// type.
        /// </summary>
        public enum DecalMaterialTypeId
        {
            kDecalMaterialTypeConcreteDamage,
            kDecalMaterialTypeTarmacDamage,
            kDecalMaterialTypeMetalDamage,
            kDecalMaterialTypeGlassDamage,
            kDecalMaterialTypeBlackGooSplats,
            kNumDecalMaterialTypes
        }
        /// <summary>
        /// Indexed by DecalMaterialTypeId value; its five entries line up with the five real types.
        /// </summary>
        public static string[] kDecalMaterialTypeNames = {
            kDecalMaterialTypeNameConcreteDamage,
            kDecalMaterialTypeNameTarmacDamage,
            kDecalMaterialTypeNameMetalDamage,
            kDecalMaterialTypeNameGlassDamage,
            kDecalMaterialTypeNameBlackGooSplats
        };

        public Material m_material;

        /// <summary>
        /// The popup choices must match the constants above exactly; a string that matches none of
        /// them falls back to concrete damage in Start.
        /// </summary>
        [Popup(kDecalMaterialTypeNameConcreteDamage, kDecalMaterialTypeNameTarmacDamage, kDecalMaterialTypeNameMetalDamage, kDecalMaterialTypeNameGlassDamage, kDecalMaterialTypeNameBlackGooSplats)]
        public string m_materialType = kDecalMaterialTypeNameConcreteDamage;

        /// <summary>
        /// The material's texture is treated as an atlas of X by Y equal tiles; tile n sits at
        /// column n mod X and row n div X, with rows counted from the top.
        /// </summary>
        [Range(1, 8)]
        public int m_numTextureTilesX = 1;

        [Range(1, 8)]
        public int m_numTextureTilesY = 1;

        /// <summary>
        /// Tiles 0 to m_numSingleTiles-1 serve single and goo decals; a count of zero makes
        /// ProcessTriangle place nothing of that kind on this material.
        /// </summary>
        [Range(0, 64)]
        public int m_numSingleTiles = 1;

        /// <summary>
        /// Continuous tiles follow directly after the single tiles in the atlas, starting at index
        /// m_numSingleTiles.
        /// </summary>
        [Range(0, 64)]
        public int m_numContinuousTiles = 1;

    }

    /// <summary>
    /// Runtime bookkeeping kept parallel to m_materials, one entry per submesh.
    /// </summary>
    private class DecalMaterialData
    {
        /// <summary>
        /// Must equal one third of the summed m_triIndices lengths of this material's live decals,
        /// because UpdateMesh sizes the index array from it.
        /// </summary>
        public int m_numActiveTriangles = 0;
        /// <summary>
        /// Set whenever this material's decals change; UpdateMesh clears it after re-uploading that
        /// submesh's indices.
        /// </summary>
        public bool m_needIndexRebuild = true;
        public int m_continuousTileStartIndex = 0;
        /// <summary>
        /// Resolved from the material's type name in Start; AddDecal picks the first slot whose
        /// type matches.
        /// </summary>
        public DecalMaterial.DecalMaterialTypeId m_materialTypeId = DecalMaterial.DecalMaterialTypeId.kDecalMaterialTypeConcreteDamage;
    }

    /// <summary>
    /// Active trail sessions, found by instance id with a linear search.
    /// </summary>
    private List<ContinuousImpactDecalData> m_continuousImpactDecalData;
    /// <summary>
    /// Starts at -1 so the first session id handed out is 0; ids only increase.
    /// </summary>
    private int m_continuousImpactDecalDataLastId = -1;

    public DecalMaterial[] m_materials;
    private DecalMaterialData[] m_materialData;

    private GameObject m_tempCollider;
    private LightProbes m_lightProbes;
    private float[] m_lightProbeCoefficients = new float[27];   // 9 floats for monochrome, 27 for colour (9 coefficients per colour channel)

    /// <summary>
    /// Ring slots held by live decals; compared against the ring size before each new polygon is
    /// written.
    /// </summary>
    private int m_numActiveVertices = 0;
    /// <summary>
    /// Ring write cursor: the next slot a decal vertex goes into, wrapping to 0 after the last
    /// slot.
    /// </summary>
    private int m_nextVertIndex = 0;

    /// <summary>
    /// Dirty flag consumed by UpdateMesh; set by AddDecal, ReleaseOldDecals and
    /// ClearDecalsForCollider.
    /// </summary>
    private bool m_meshModified;

    private MeshFilter m_meshFilter;
    private MeshRenderer m_meshRenderer;
    private Mesh m_mesh;
    /// <summary>
    /// Full-capacity CPU copies of the mesh channels; slots not owned by a live decal keep old
    /// data, but no index refers to them.
    /// </summary>
    private Vector3[] m_meshVertices;
    private Vector3[] m_meshNormals;
    private Vector4[] m_meshTangents;      
    private Color[] m_meshColours;  
    private Vector2[] m_meshUv;
    /// <summary>
    /// Grows by each touched collider's world bounds and never shrinks; it starts as an empty box
    /// at the origin, so the origin is always inside it.
    /// </summary>
    private Bounds m_decalMaxBounds = new Bounds(Vector3.zero, Vector3.zero);

    /// <summary>
    /// Per-channel spherical harmonic terms: A holds the linear and constant parts, B four
    /// quadratic parts and C the last quadratic part, all filled in
    /// GetDiffuseColourFromLightProbes.
    /// </summary>
    private Vector4 m_shAR;
    private Vector4 m_shAG;
    private Vector4 m_shAB;
    private Vector4 m_shBR;
    private Vector4 m_shBG;
    private Vector4 m_shBB;
    private Vector3 m_shC;
    /// <summary>
    /// Scratch vectors reused for the red, green and blue channels while the A and B terms are
    /// packed.
    /// </summary>
    private Vector4[] m_shCoeffs = new Vector4[] { Vector4.zero, Vector4.zero, Vector4.zero };

    /// <summary>
    /// Normalisation constants of the real spherical harmonic basis for bands 0 to 2, used to fold
    /// the basis into the packed A, B and C vectors.
    /// </summary>
    private static readonly float kSqrtPI = Mathf.Sqrt(Mathf.PI);
    private static readonly float kShC0 = 1f / (2f * kSqrtPI);
    private static readonly float kShC1 = Mathf.Sqrt(3f) / (3f * kSqrtPI);
    private static readonly float kShC2 = Mathf.Sqrt(15f) / (8f * kSqrtPI);
    private static readonly float kShC3 = Mathf.Sqrt(5f) / (16f * kSqrtPI);
    private static readonly float kShC4 = 0.5f * kShC2;

    /// <summary>
    /// A position paired with a texture coordinate, so clipping can interpolate UVs along with
    /// positions.
    /// </summary>
    private struct TexVert
    {
        public TexVert(Vector3 inV, Vector2 inUV)
        {
            v = inV;
            uv = inUV;
        }

        public Vector3 v;
        public Vector2 uv;
    }

    /// <summary>
    /// Two ping-pong buffers for polygon clipping; the list ClipCoplanarConvexPolygon returns is
    /// one of these and is overwritten by its next call.
    /// </summary>
    private List<TexVert>[] m_clippedVertLists = new List<TexVert>[] { new List<TexVert>(16), new List<TexVert>(16) };
    /// <summary>
    /// Scratch planes overwritten before each use: slot 0 by the clipper, slots 1 and 2 by
    /// ProcessTriangle.
    /// </summary>
    private Plane[] m_tempPlanes = new Plane[]
    {
        new Plane(new Vector3(0, 0.1f, 0), new Vector3(0, 0, 0)),
        new Plane(new Vector3(0, 0.1f, 0), new Vector3(0, 0, 0)),
        new Plane(new Vector3(0, 0.1f, 0), new Vector3(0, 0, 0)),
        new Plane(new Vector3(0, 0.1f, 0), new Vector3(0, 0, 0)),
        new Plane(new Vector3(0, 0.1f, 0), new Vector3(0, 0, 0)),
    };
    /// <summary>
    /// Reused by the clipper to intersect a polygon edge with an edge plane without allocating.
    /// </summary>
    private Ray m_tempRay = new Ray();

    /// <summary>
    /// Visited set for triangle walks on the current collider; AddDecal clears it before the
    /// nearest-triangle search and again before propagation.
    /// </summary>
    private HashSet<int> m_processedTriangleIndices = new HashSet<int>();

    /// <summary>
    /// Copies the RaycastHit fields the decal code needs, so hits can also be built from other
    /// sources; only the collider can be changed after construction.
    /// </summary>
    public class CollisionInfo
    {
        public CollisionInfo(RaycastHit hit)
        {
            m_collider = hit.collider;
            m_normal = hit.normal;
            m_point = hit.point;
            m_triangleIndex = hit.triangleIndex;
        }
        public CollisionInfo(Collider collider, Vector3 normal, Vector3 point, int triangleIndex)
        {
            m_collider = collider;
            m_normal = normal;
            m_point = point;
            m_triangleIndex = triangleIndex;
        }

        public Collider collider
        {
            set
            {
                m_collider = value;
            }
            get
            {
                return m_collider;
            }
        }

        public Vector3 normal
        {
            get
            {
                return m_normal;
            }
        }

        public Vector3 point
        {
            get
            {
                return m_point;
            }
        }

        public int triangleIndex
        {
            get
            {
                return m_triangleIndex;
            }
        }

        private Collider m_collider;
        private Vector3 m_normal;
        private Vector3 m_point;
        private int m_triangleIndex;
    }
    
    /// <summary>
    /// State of one continuous trail between its start, update and end calls.
    /// </summary>
    private class ContinuousImpactDecalData
    {
        public int instanceId;
        /// <summary>
        /// Point and normal where the trail last laid decals (the start hit at first); it only
        /// advances when new decals are placed.
        /// </summary>
        public CollisionInfo lastHitData;
        public int layerMask;

        public float radius;
        /// <summary>
        /// Subtracted from the 2 × radius spacing in UpdateContinuousDecal so neighbouring trail
        /// decals overlap.
        /// </summary>
        public float overlap;
        /// <summary>
        /// Only read as a flag for whether the trail's first decal has been laid.
        /// </summary>
        public uint numDecals;
        public DecalManager.DecalTypeId decalType;
    };

    /// <summary>
    /// One decal polygon or quad written into the shared ring.
    /// </summary>
    private class Decal
    {
        public MeshCollider m_collider;
        public int m_materialIndex;
        /// <summary>
        /// Start and end ring slots; the end is exclusive and can be below the start after
        /// wrapping, which ReleaseOldDecals corrects by adding the ring size.
        /// </summary>
        public int m_startVertIndex;
        public int m_endVertIndex;
        /// <summary>
        /// Absolute ring slot indices, three per triangle, copied straight into the submesh index
        /// buffer.
        /// </summary>
        public int[] m_triIndices;

        /// <summary>
        /// Writes four consecutive ring slots (wrapping at the end) as a quad of the given full
        /// size centred on centre, with UVs 0 to 1 and triangles 0-1-2 and 0-2-3, and advances the
        /// shared cursor. Example: size (2, 1) puts the corners one unit along the tangent and half
        /// a unit along normal × tangent.
        /// </summary>
        public void InitSingleQuad(int materialIndex, MeshCollider collider, Vector3[] vertices, Vector3[] normals, Vector4[] tangents, Vector4[] colours, Vector2[] uvs, ref int nextVertIndex, Vector3 centre, Vector3 normal, Vector3 tangent, Color colour, Vector2 size)
        {
            m_startVertIndex = nextVertIndex;
            m_materialIndex = materialIndex;
            m_collider = collider;

            // set the tri indices
            Vector3 up = Vector3.Cross(normal, tangent).normalized;

            // Halved so the right and up offsets reach from the centre to the edges.
            size.x *= 0.5f;
            size.y *= 0.5f;

            Vector3 right = Vector3.Scale(tangent, new Vector3(size.x, size.x, size.x));
            up = Vector3.Scale(up, new Vector3(size.y, size.y, size.y));

            int numVerts = vertices.Length;

            int vert0Index = nextVertIndex; nextVertIndex = (nextVertIndex + 1) % numVerts;
            int vert1Index = nextVertIndex; nextVertIndex = (nextVertIndex + 1) % numVerts;
            int vert2Index = nextVertIndex; nextVertIndex = (nextVertIndex + 1) % numVerts; 
            int vert3Index = nextVertIndex; nextVertIndex = (nextVertIndex + 1) % numVerts; 

            vertices[vert0Index] = centre - right - up;
            vertices[vert1Index] = centre + right - up;
            vertices[vert2Index] = centre + right + up;
            vertices[vert3Index] = centre - right + up;
            normals[vert0Index] = normal;
            normals[vert1Index] = normal;
            normals[vert2Index] = normal;
            normals[vert3Index] = normal;
            tangents[vert0Index] = tangent;
            tangents[vert1Index] = tangent;
            tangents[vert2Index] = tangent;
            tangents[vert3Index] = tangent;
            colours[vert0Index] = colour;
            colours[vert1Index] = colour;
            colours[vert2Index] = colour;
            colours[vert3Index] = colour;
            uvs[vert0Index].x = 0.0f; uvs[vert0Index].y = 0.0f;
            uvs[vert1Index].x = 1.0f; uvs[vert1Index].y = 0.0f;
            uvs[vert2Index].x = 1.0f; uvs[vert2Index].y = 1.0f;
            uvs[vert3Index].x = 0.0f; uvs[vert3Index].y = 1.0f;

            m_triIndices = new int[6];
            m_triIndices[0] = vert0Index;
            m_triIndices[1] = vert1Index;
            m_triIndices[2] = vert2Index;
            m_triIndices[3] = vert0Index;
            m_triIndices[4] = vert2Index;
            m_triIndices[5] = vert3Index;

            m_endVertIndex = nextVertIndex;
        }

        /// <summary>
        /// Copies a polygon's vertices into the ring starting at the cursor, giving them all one
        /// normal, tangent and colour, and rebases the polygon's local indices onto ring slots. The
        /// cursor passed by reference ends just past the last slot written.
        /// </summary>
        public void InitVertsAndIndices(int materialIndex, MeshCollider collider, Vector3[] vertices, Vector3[] normals, Vector4[] tangents, Vector2[] uvs, Color[] colours, ref int nextVertIndex, TexVert[] verts, int[] indices, Vector3 normal, Vector3 tangent, Color colour)
        {
            m_materialIndex = materialIndex;
            m_collider = collider;
            m_startVertIndex = nextVertIndex;

            m_triIndices = new int[indices.Length];

            int numVerts = vertices.Length;

            // apply offset to indices due to the ability to wrap the start of the vert array
            for (var i = 0; i < m_triIndices.Length; i++)
            {
                // Example: with 49152 slots, cursor 49150 and five vertices, slots 49150, 49151,
                // 0, 1 and 2 are written, local index 3 becomes slot 1 and the cursor ends at 3.
                m_triIndices[i] = (indices[i] + nextVertIndex) % numVerts;
            }

            int inVertCount = verts.Length;
            int currVertIndex = nextVertIndex;
            for (var i = 0; i < inVertCount; i++)
            {
                vertices[currVertIndex] = verts[i].v;
                uvs[currVertIndex] = verts[i].uv;
                normals[currVertIndex] = normal;
                tangents[currVertIndex] = tangent;
                colours[currVertIndex] = colour;
                currVertIndex = (currVertIndex + 1) % numVerts;
            }

            nextVertIndex = currVertIndex;
            m_endVertIndex = nextVertIndex;
        }

    }

    /// <summary>
    /// Identifies a triangle by collider hash plus triangle index; Equals compares both fields.
    /// </summary>
    private struct UsedTriangle
    {
        public int colliderHash;
        public int triangleIndex;

        public bool Equals(UsedTriangle obj)
        {
            return obj.colliderHash == colliderHash && obj.triangleIndex == triangleIndex;
        }
    }

    /// <summary>
    /// Singleton set in Awake and cleared by EndOfScene_Destroy; Get returns null outside that
    /// window.
    /// </summary>
    private static DecalManager ms_instance = null;
    /// <summary>
    /// Oldest first: ReleaseOldDecals removes from index 0, and UpdateMesh concatenates indices in
    /// this order.
    /// </summary>
    private List<Decal> m_decals = new List<Decal>();

    public static DecalManager Get()
    {
        return ms_instance;
    }


    void Awake()
    {
        ms_instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Everything AddDecal writes to is allocated in this method, so it has to run before the
        // first decal request.
        m_tempCollider = new GameObject();
        m_tempCollider.transform.parent = transform;

        m_tempCollider.AddComponent<MeshCollider>();

        m_continuousImpactDecalData = new List<ContinuousImpactDecalData>(8);

        // Decal vertices are written in world space, so the mesh's object is pinned to the origin
        // with no rotation; its scale is left as it is.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        m_meshRenderer = gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
        m_meshRenderer.castShadows = false;
        m_meshRenderer.receiveShadows = true;
        // Shadow casting and probe lighting are turned off on the renderer; lighting comes instead
        // from probe colours baked into the vertex colours.
        m_meshRenderer.useLightProbes = false;

        Material[] meshMaterials = new Material[m_materials.Length];

        for (int i = 0; i < m_materials.Length; ++i)
        {
            meshMaterials[i] = m_materials[i].m_material;
        }

        // Material i renders submesh i, so the order of m_materials defines the submesh indices
        // used everywhere else.
        m_meshRenderer.materials = meshMaterials;
        m_lightProbes = LightmapSettings.lightProbes;

        m_meshFilter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        
        // Three vertices per triangle budget: 16384 triangles give 49152 slots in every channel
        // array.
        int maxVerts = m_maxTriangles * 3;

        m_mesh = new Mesh();
        // Flags the mesh for frequent updates, since UpdateMesh re-uploads whole channel arrays.
        m_mesh.MarkDynamic();
        m_mesh.subMeshCount = m_materials.Length;
        m_meshVertices = new Vector3[maxVerts];
        m_meshUv = new Vector2[maxVerts];
        m_meshColours = new Color[maxVerts];
        m_meshNormals = new Vector3[maxVerts];
        m_meshTangents = new Vector4[maxVerts];

        m_meshFilter.mesh = m_mesh;

        m_materialData = new DecalMaterialData[m_materials.Length];
        for (var i = 0; i < m_materials.Length; ++i)
        {
            m_materialData[i] = new DecalMaterialData();
            // Continuous tiles are addressed after the single tiles; for example, four single
            // tiles put continuous tile 0 at atlas index 4.
            m_materialData[i].m_continuousTileStartIndex = m_materials[i].m_numSingleTiles;

            // A name that matches nothing leaves foundType at 0, which is concrete damage.
            int foundType = 0;
            for (var j = (int)DecalMaterial.DecalMaterialTypeId.kDecalMaterialTypeConcreteDamage; j < (int)DecalMaterial.DecalMaterialTypeId.kNumDecalMaterialTypes; ++j)
            {
                if (DecalMaterial.kDecalMaterialTypeNames[j] == m_materials[i].m_materialType)
                {
                    foundType = j;
                    break;
                }
            }
            m_materialData[i].m_materialTypeId = (DecalManager.DecalMaterial.DecalMaterialTypeId)foundType;
        }
    }


    // Update is called once per frame
    void Update()
    {
        // The upload happens at most once per frame, however many decals were added since the last
        // one.
        UpdateMesh();
    }

    /// <summary>
    /// Finds the line where two planes meet. lineVec is the normalised cross product of the
    /// normals, and d is a unit direction in plane2 perpendicular to that line; the point is found
    /// by walking from plane2's point nearest the origin along d until plane1 is reached. For
    /// parallel or nearly parallel normals (denominator at most 0.0001) it returns false with a
    /// zero point, and lineVec is zero too.
    /// </summary>
    public static bool PlanePlaneIntersection(out Vector3 linePoint, out Vector3 lineVec, Plane plane1, Plane plane2)
    {

        linePoint = Vector3.zero;
        lineVec = Vector3.Cross(plane1.normal, plane2.normal).normalized;

        var d = Vector3.Cross(plane2.normal, lineVec).normalized;

        var denom = Vector3.Dot(plane1.normal, d);
        float absDenom = Mathf.Abs(denom);

        if (absDenom > 0.0001f)
        {
            // With Unity's plane convention dot(n, p) + distance = 0, -distance × normal is each
            // plane's point nearest the origin.
            var plane1Pos = plane1.normal * -plane1.distance;
            var plane2Pos = plane2.normal * -plane2.distance;

            var plane1ToPlane2 = plane1Pos - plane2Pos;
            // t solves dot(n1, plane2Pos + t × d) = dot(n1, plane1Pos), which puts the result on
            // both planes.
            var t = Vector3.Dot(plane1.normal, plane1ToPlane2) / denom;

            linePoint = plane2Pos + t * d;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Projects testPos onto the line; lineDir must be unit length for d to be a distance, as it is
    /// when it comes from PlanePlaneIntersection.
    /// </summary>
    public static Vector3 NearestPointOnLine(Vector3 linePos, Vector3 lineDir, Vector3 testPos)
    {
        var v = testPos - linePos;
        var d = Vector3.Dot(lineDir, v);
        return linePos + lineDir * d;
    }

    /// <summary>
    /// Clips polyToClip against each edge of the convex clipping polygon in turn, keeping the part
    /// on the inner side and interpolating UVs where edges are crossed. The inner side of an edge
    /// is where dot(sharedPlaneNormal × edgeDir, v − edgeEnd) ≥ 0, so the edges' orientation about
    /// sharedPlaneNormal decides which side survives. The result is a shared scratch list with at
    /// least three vertices, or an empty one when nothing survives, and it must be copied before
    /// the next call.
    /// </summary>
    private List<TexVert> ClipCoplanarConvexPolygon(TexVert[] polyToClip, Vector3[] clippingPolygon, Vector3 sharedPlaneNormal)
    {
        // note that polyToClip is expected to be COUNTER-CLOCKWISE wound! This is important so the inside side of the clipping polygon is as expected.
        var resultA = m_clippedVertLists[0];
        var resultB = m_clippedVertLists[1];

        resultA.Clear();
        resultA.AddRange(polyToClip);
        
        var cpCount = clippingPolygon.Length;

        for (int edgeVertIndex = 0; edgeVertIndex < cpCount; ++edgeVertIndex)
        {
            resultB.Clear();

            var edgeV0 = clippingPolygon[edgeVertIndex];
            var edgeV1 = clippingPolygon[(edgeVertIndex + 1) % cpCount];
            var edge = edgeV1 - edgeV0;
            var edgePlaneNormal = Vector3.Cross(sharedPlaneNormal, edge.normalized);

            int inVertCount = resultA.Count;

            // Using the last vertex as the first "previous" closes the polygon, so the edge from
            // the last vertex back to the first is tested as well.
            TexVert prevVert = resultA[inVertCount - 1];
            var diff = prevVert.v - edgeV1;
            float dp = Vector3.Dot(edgePlaneNormal, diff);
            bool prevVertInside = dp >= 0.0f;

            for (int inVertIndex = 0; inVertIndex < inVertCount; ++inVertIndex)
            {
                TexVert currVert = resultA[inVertIndex];

                diff = currVert.v - edgeV1;
                dp = Vector3.Dot(edgePlaneNormal, diff);
                bool currVertInside = dp >= 0.0f;

                // A crossing emits the intersection point, and an inside current vertex is then
                // kept as well: entering adds the crossing and then the vertex, while leaving adds
                // only the crossing.
                if (currVertInside != prevVertInside)
                {
                    Vector3 intersectionDir = currVert.v - prevVert.v;
                    float intersectionDistMax = intersectionDir.magnitude;
                    float oneOverIntersectionDistMax = 1.0f / intersectionDistMax;

                    var normIntersectionDir = intersectionDir * oneOverIntersectionDistMax;

                    float hitDistance = 0.0f;
                    m_tempRay.direction = normIntersectionDir;
                    m_tempRay.origin = prevVert.v;
                    m_tempPlanes[0].SetNormalAndPosition(edgePlaneNormal, edgeV0);
                    // The ray starts at the previous vertex and points along the segment; dividing
                    // the hit distance by the segment length gives the fraction used for both
                    // position and UV. Example: segment length 2 and hit at 0.5 give 0.25, so the
                    // UV lies a quarter of the way from the previous vertex's UV to the current
                    // one's.
                    m_tempPlanes[0].Raycast(m_tempRay, out hitDistance);

                    float normHitDistance = hitDistance * oneOverIntersectionDistMax;

                    Vector3 hitPos = prevVert.v + (intersectionDir * normHitDistance);
                    Vector2 hitUv = prevVert.uv + ((currVert.uv - prevVert.uv) * normHitDistance);

                    resultB.Add(new TexVert(hitPos, hitUv));
                }

                if (currVertInside)
                {
                    resultB.Add(currVert);
                }

                prevVert = currVert;
                prevVertInside = currVertInside;
            }

            // swap results ready for next iteration or completion
            var temp = resultA;
            resultA = resultB;
            resultB = temp;

            // if current result is ever not a poly, then we're done!
            if (resultA.Count < 3)
            {
                resultA.Clear();
                break;
            }
        }
        
        return resultA;
    }

    /// <summary>
    /// A comprehensive brute-force calculation of the distance of a spatial point to a triangle.
    /// Details: http://www.geometrictools.com/LibMathematics/Distance/Distance.html
    /// </summary>
    private float MinTriDistanceSq(Vector3[] triPoints, Vector3 targetPoint)
    {
        // Minimises the squared distance from targetPoint to P0 + s × e0 + t × e1 over s ≥ 0, t ≥
        // 0 and s + t ≤ 1. s and t begin as the unconstrained minimiser scaled by det, and the
        // signs of s, t and s + t − det pick one of seven regions: inside the triangle, nearest an
        // edge, or nearest a corner, each solved by clamping to that edge or corner. The triangle
        // and the point must be in the same space.
        var kDiff = triPoints[0] - targetPoint;
        var edge0 = triPoints[1] - triPoints[0];
        var edge1 = triPoints[2] - triPoints[0];

        float a00 = edge0.sqrMagnitude;
        float a01 = Vector3.Dot(edge0, edge1);
        float a11 = edge1.sqrMagnitude;
        float b0 = Vector3.Dot(kDiff, edge0);
        float b1 = Vector3.Dot(kDiff, edge1);
        float c = kDiff.sqrMagnitude;
        float det = Mathf.Abs(a00 * a11 - a01 * a01);
        float s = a01 * b1 - a11 * b0;
        float t = a01 * b0 - a00 * b1;

        float sqrDistance;

        // s + t ≤ det puts the unconstrained minimum on the P0 side of edge P1–P2.
        if (s + t <= det)
        {
            if (s < 0)
            {
                if (t < 0)  // region 4
                {
                    if (b0 < 0)
                    {
                        t = 0;
                        if (-b0 >= a00)
                        {
                            s = 1;
                            sqrDistance = a00 + 2 * b0 + c;
                        }
                        else
                        {
                            s = -b0 / a00;
                            sqrDistance = b0 * s + c;
                        }
                    }
                    else
                    {
                        s = 0;
                        if (b1 >= 0)
                        {
                            t = 0;
                            sqrDistance = c;
                        }
                        else if (-b1 >= a11)
                        {
                            t = 1;
                            sqrDistance = a11 + 2 * b1 + c;
                        }
                        else
                        {
                            t = -b1 / a11;
                            sqrDistance = b1 * t + c;
                        }
                    }
                }
                else    // region 3
                {
                    s = 0;
                    if (b1 >= 0)
                    {
                        t = 0;
                        sqrDistance = c;
                    }
                    else if (-b1 >= a11)
                    {
                        t = 1;
                        sqrDistance = a11 + 2 * b1 + c;
                    }
                    else
                    {
                        t = -b1 / a11;
                        sqrDistance = b1 * t + c;
                    }
                }
            }
            else if (t < 0) // region 5
            {
                t = 0;
                if (b0 >= 0)
                {
                    s = 0;
                    sqrDistance = c;
                }
                else if (-b0 >= a00)
                {
                    s = 1;
                    sqrDistance = a00 + 2 * b0 + c;
                }
                else
                {
                    s = -b0 / a00;
                    sqrDistance = b0 * s + c;
                }
            }
            else    // region 0
            {
                // minimum at interior point
                float invDet = 1.0f / det;
                // Inside the triangle: dividing by det gives the true s and t, and the quadratic
                // is evaluated there directly.
                s *= invDet;
                t *= invDet;
                sqrDistance = s * (a00 * s + a01 * t + 2 * b0) + t * (a01 * s + a11 * t + 2 * b1) + c;
            }
        }
        else
        {
            float tmp0, tmp1, numer, denom;

            if (s < 0) // region 2
            {
                tmp0 = a01 + b0;
                tmp1 = a11 + b1;
                // Beyond corner P2: comparing the gradients along the two edges that meet there
                // decides whether the nearest point lies on edge P1–P2 or on edge P0–P2.
                if (tmp1 > tmp0)
                {
                    numer = tmp1 - tmp0;
                    denom = a00 - 2 * a01 + a11;
                    if (numer >= denom)
                    {
                        s = 1;
                        t = 0;
                        sqrDistance = a00 + 2 * b0 + c;
                    }
                    else
                    {
                        s = numer / denom;
                        t = 1 - s;
                        sqrDistance = s * (a00 * s + a01 * t + 2 * b0) + t * (a01 * s + a11 * t + 2 * b1) + c;
                    }
                }
                else
                {
                    s = 0;
                    if (tmp1 <= 0)
                    {
                        t = 1;
                        sqrDistance = a11 + 2 * b1 + c;
                    }
                    else if (b1 >= 0)
                    {
                        t = 0;
                        sqrDistance = c;
                    }
                    else
                    {
                        t = -b1 / a11;
                        sqrDistance = b1 * t + c;
                    }
                }
            }
            else if (t < 0) // region 6
            {
                tmp0 = a01 + b1;
                tmp1 = a00 + b0;
                if (tmp1 > tmp0)
                {
                    numer = tmp1 - tmp0;
                    denom = a00 - 2 * a01 + a11;
                    if (numer >= denom)
                    {
                        t = 1;
                        s = 0;
                        sqrDistance = a11 + 2 * b1 + c;
                    }
                    else
                    {
                        t = numer / denom;
                        s = 1 - t;
                        sqrDistance = s * (a00 * s + a01 * t + 2 * b0) + t * (a01 * s + a11 * t + 2 * b1) + c;
                    }
                }
                else
                {
                    t = 0;
                    if (tmp1 <= 0)
                    {
                        s = 1;
                        sqrDistance = a00 + 2 * b0 + c;
                    }
                    else if (b0 >= 0)
                    {
                        s = 0;
                        sqrDistance = c;
                    }
                    else
                    {
                        s = -b0 / a00;
                        sqrDistance = b0 * s + c;
                    }
                }
            }
            else    // region 1
            {
                // Beyond edge P1–P2: the minimum is searched along s + t = 1, with numer / denom
                // as the unclamped s, clamped to the edge's two ends.
                numer = a11 + b1 - a01 - b0;
                if (numer <= 0)
                {
                    s = 0;
                    t = 1;
                    sqrDistance = a11 + 2 * b1 + c;
                }
                else
                {
                    denom = a00 - 2 * a01 + a11;
                    if (numer >= denom)
                    {
                        s = 1;
                        t = 0;
                        sqrDistance = a00 + 2 * b0 + c;
                    }
                    else
                    {
                        s = numer / denom;
                        t = 1 - s;
                        sqrDistance = s * (a00 * s + a01 * t + 2 * b0) + t * (a01 * s + a11 * t + 2 * b1) + c;
                    }
                }
            }
        }

        // Rounding can make the expanded quadratic slightly negative, so it is clamped to zero.
        if (sqrDistance < 0)
        {
            sqrDistance = 0;
        }

        return sqrDistance;
    }

    /// <summary>
    /// Given a start triangle index and a target point, finds the closest neighbouring triangle.
    /// </summary>
    private void FindNearestNeighbouringTriangleToPoint(int currentTriangleIndex, ref int bestTriangleIndex, ref float bestDistanceSq, int[] triangles, Vector3[] vertices, MeshTriangleNeighbours triNeighbourInfo, Vector3 targetPoint)
    {
        // Depth-first walk over triangle neighbours that keeps the triangle closest to targetPoint
        // in bestTriangleIndex and bestDistanceSq. A triangle farther away than the current best
        // is not expanded, so the walk moves towards the point instead of visiting the whole mesh.
        // The caller must clear m_processedTriangleIndices first; with no neighbour data it
        // returns at once and leaves the best values untouched.
        if (m_processedTriangleIndices.Contains(currentTriangleIndex) || triNeighbourInfo == null)
        {
            return;
        }

        m_processedTriangleIndices.Add(currentTriangleIndex);

        int triStartVert = currentTriangleIndex * 3;
        // Vertices here are in mesh local space, so targetPoint is expected in the same local
        // space.
        Vector3[] wsTriPos = { vertices[triangles[triStartVert]], vertices[triangles[triStartVert + 1]], vertices[triangles[triStartVert + 2]] };

        float thisTriDistanceSq = MinTriDistanceSq(wsTriPos, targetPoint);

        // Ties at equal distance still replace the best and are expanded, so flat stretches at the
        // same distance are crossed.
        if (thisTriDistanceSq > bestDistanceSq)
        {
            return;
        }
        else
        {
            bestDistanceSq = thisTriDistanceSq;
            bestTriangleIndex = currentTriangleIndex;
        }

        var neighbourIndices = triNeighbourInfo.GetNeighboursForTriangle(currentTriangleIndex);

        int count = neighbourIndices.Length;

        for (var i = 0; i < count; ++i)
        {
            FindNearestNeighbouringTriangleToPoint(neighbourIndices[i], ref bestTriangleIndex, ref bestDistanceSq, triangles, vertices, triNeighbourInfo, targetPoint);
        }
    }

    /// <summary>
    /// Clears up any decals relating to the given collider. Should be called when an object is destroyed to avoid leaving behind decals floating in mid-air.
    /// </summary>
    public void ClearDecalsForCollider(Collider c)
    {
        // Matching decals keep their ring slots: all their indices are set to the first one, so
        // every triangle collapses to a point and draws nothing until ReleaseOldDecals recycles
        // the decal. The index arrays keep their length, so the material triangle counts stay
        // consistent with them.
        foreach (var decal in m_decals)
        {
            if (decal.m_collider != c)
            {
                continue;
            }

            for (var i = 1; i < decal.m_triIndices.Length; ++i)
            {
                decal.m_triIndices[i] = decal.m_triIndices[0];
            }

            m_materialData[decal.m_materialIndex].m_needIndexRebuild = true;
            m_meshModified = true;
        }
    }

    /// <summary>
    /// Drops whole decals from the oldest end until at least numVerticesToRelease slots are freed,
    /// so it can free more than asked; a request for 3 slots when the oldest decal has 5 frees 5. A
    /// decal whose end slot wrapped below its start gets the ring size added: start 49150 and end 2
    /// give −49148 + 49152 = 4.
    /// </summary>
    void ReleaseOldDecals(int numVerticesToRelease)
    {
        while (numVerticesToRelease > 0)
        {
            var in0 = m_decals[0];
            int numVertsInOldest = in0.m_endVertIndex - in0.m_startVertIndex;

            if (numVertsInOldest < 0)
            {
                numVertsInOldest += m_maxTriangles * 3;
            }

            numVerticesToRelease -= numVertsInOldest;
            m_numActiveVertices -= numVertsInOldest;
            // Keeps the material's triangle count in step with the indices UpdateMesh will copy
            // for it.
            m_materialData[in0.m_materialIndex].m_numActiveTriangles -= (in0.m_triIndices.Length / 3);
            m_materialData[in0.m_materialIndex].m_needIndexRebuild = true;
            m_decals.RemoveAt(0);
        }

        m_meshModified = true;
    }

    /// <summary>
    /// Uploads all channel arrays whenever anything changed, then rebuilds index lists only for
    /// flagged submeshes by concatenating every live decal of that material in age order. The index
    /// array size comes from m_numActiveTriangles, so those counts and the decals' index arrays
    /// must agree. A material with no triangles has its index list cleared.
    /// </summary>
    private void UpdateMesh()
    {
        if (m_meshModified)
        {
            m_meshModified = false;

            m_mesh.vertices = m_meshVertices;
            m_mesh.uv = m_meshUv;
            m_mesh.normals = m_meshNormals;
            m_mesh.tangents = m_meshTangents;
            m_mesh.colors = m_meshColours;

            int subMeshIndex = 0;

            foreach (var dataEntry in m_materialData)
            {
                if (dataEntry.m_needIndexRebuild)
                {
                    dataEntry.m_needIndexRebuild = false;

                    if (dataEntry.m_numActiveTriangles > 0)
                    {

                        int[] indices = new int[dataEntry.m_numActiveTriangles * 3];

                        int destI = 0;
                        foreach (var decal in m_decals)
                        {
                            if (decal.m_materialIndex != subMeshIndex)
                            {
                                continue;
                            }

                            int length = decal.m_triIndices.Length;
                            // BlockCopy offsets and lengths are in bytes, hence the sizeof(int)
                            // factors, while destI counts ints.
                            Buffer.BlockCopy(decal.m_triIndices, 0, indices, destI * sizeof(int), length * sizeof(int));
                            destI += decal.m_triIndices.Length;
                        }

                        m_mesh.SetIndices(indices, MeshTopology.Triangles, subMeshIndex);
                    }
                    else
                    {
                        m_mesh.SetIndices(null, MeshTopology.Triangles, subMeshIndex);
                    }
                }
                // subMeshIndex follows m_materialData order, which matches the renderer's
                // materials set in Start.
                ++subMeshIndex;
            }

            // Bounds only ever grow by the world bounds of each collider hit, so they are set
            // explicitly rather than recalculated from the ring, which holds stale vertices.
            m_mesh.bounds = m_decalMaxBounds;
        }
    }

    /// <summary>
    /// Samples the interpolated light probe at worldPos and evaluates its band 0 to 2 spherical
    /// harmonics in the direction of normal, giving a diffuse RGB colour with alpha 1. The 27
    /// coefficients are stored with R, G and B adjacent, so coefficient k of channel c is at 3k +
    /// c. The loops read that layout into per-channel A, B and C vectors, which are then evaluated
    /// as a polynomial in the normal's components.
    /// </summary>
    private Color GetDiffuseColourFromLightProbes(Vector3 worldPos, Vector3 normal)
    {
        m_lightProbes.GetInterpolatedLightProbe(worldPos, m_meshRenderer, m_lightProbeCoefficients);

        // Extract the spherical components from the light probe coefficients. Taken from example code: http://docs.unity3d.com/Documentation/Manual/SL-UnityShaderVariables.html
        for (var i = 0; i < 3; ++i)
        {
            m_shCoeffs[i].x = -kShC1 * m_lightProbeCoefficients[9 + i];
            m_shCoeffs[i].y = -kShC1 * m_lightProbeCoefficients[3 + i];
            m_shCoeffs[i].z = kShC1 * m_lightProbeCoefficients[6 + i];
            // The w term subtracts the constant part of the z² basis function, so that B can
            // multiply 3z² directly.
            m_shCoeffs[i].w = kShC0 * m_lightProbeCoefficients[0 + i] - kShC3 * m_lightProbeCoefficients[18 + i];
        }
        m_shAR = m_shCoeffs[0];
        m_shAG = m_shCoeffs[1];
        m_shAB = m_shCoeffs[2];

        for (var i = 0; i < 3; ++i)
        {
            m_shCoeffs[i].x = kShC2 * m_lightProbeCoefficients[12 + i];
            m_shCoeffs[i].y = -kShC2 * m_lightProbeCoefficients[15 + i];
            m_shCoeffs[i].z = 3f * kShC3 * m_lightProbeCoefficients[18 + i];
            m_shCoeffs[i].w = -kShC2 * m_lightProbeCoefficients[21 + i];
        }
        m_shBR = m_shCoeffs[0];
        m_shBG = m_shCoeffs[1];
        m_shBB = m_shCoeffs[2];

        // The C term uses coefficient 8 of each channel, found at 24, 25 and 26.
        m_shC.x = kShC4 * m_lightProbeCoefficients[24];
        m_shC.y = kShC4 * m_lightProbeCoefficients[25];
        m_shC.z = kShC4 * m_lightProbeCoefficients[26];

        var nrmN = new Vector4(normal.x, normal.y, normal.z, 1.0f);

        // linear + constant polynomial terms
        Vector3 x1 = new Vector3(Vector4.Dot(m_shAR, nrmN), Vector4.Dot(m_shAG, nrmN), Vector4.Dot(m_shAB, nrmN));

        // 4 of the quadratic polynomials
        var vB = Vector4.Scale(new Vector4(nrmN.x, nrmN.y, nrmN.z, nrmN.z), new Vector4(nrmN.y, nrmN.z, nrmN.z, nrmN.x));
        // vB holds xy, yz, z² and zx, matching the order of B's x, y, z and w.
        Vector3 x2 = new Vector3(Vector4.Dot(m_shBR, vB), Vector4.Dot(m_shBG, vB), Vector4.Dot(m_shBB, vB));

        // final quadratic polynomial
        var guassTerm = nrmN.x * nrmN.x - nrmN.y*nrmN.y;
        // The remaining quadratic basis, x² − y², is scaled per channel by C.
        var vC = Vector3.Scale(m_shC, new Vector3(guassTerm, guassTerm, guassTerm));
        Vector3 x3 = vC;

        var result = x1 + x2 + x3;

        return new Color(result.x, result.y, result.z, 1.0f);
    }

    /// <summary>
    /// Places the decal on one triangle and then recurses into unvisited neighbours, carrying the
    /// decal's plane, centre and axes along so that it folds over edges instead of being projected
    /// flat. A triangle is rejected early when it is too far from the original hit, when it faces
    /// away too sharply, when it is parallel but offset, or when the material has no tiles of the
    /// needed kind; each early return also ends the walk through that triangle. Otherwise the
    /// rebuilt quad is clipped to the triangle, fan-triangulated and appended to the ring.
    /// initialOrigin stays fixed through the recursion, while the prevDecal arguments describe the
    /// decal as placed on the triangle the walk came from.
    /// </summary>
    private void ProcessTriangle(DecalTypeId decalTypeId, MeshCollider meshCollider, int materialIndex, int randIndex, int triangleIndex, int[] triangles, 
        Transform xform, Vector3[] vertices, MeshTriangleNeighbours triNeighbourInfo, Vector3 prevDecalCentre, Vector3 prevDecalNormal, Vector3 prevDecalUp, Vector3 prevDecalTangent,
        Vector3 initialOrigin, Vector3 initialNormal, float decalRadius)
    {
        int startVert = triangleIndex * 3;
        Vector3[] wsTriPos = { vertices[triangles[startVert]], vertices[triangles[startVert + 1]], vertices[triangles[startVert + 2]] };
        wsTriPos[0] = xform.TransformPoint(wsTriPos[0]);
        wsTriPos[1] = xform.TransformPoint(wsTriPos[1]);
        wsTriPos[2] = xform.TransformPoint(wsTriPos[2]);

        var triMin = Vector3.Min(wsTriPos[0], Vector3.Min(wsTriPos[1], wsTriPos[2]));
        var triMax = Vector3.Max(wsTriPos[0], Vector3.Max(wsTriPos[1], wsTriPos[2]));
        var triCentre = (triMin + triMax) * 0.5f;
        var triDiff = triMax - triMin;
        // Half the largest side of the triangle's axis-aligned box serves as a loose radius.
        // Example: box sides 2, 1 and 0 give 1, so with decalRadius 0.5 the triangle is kept only
        // if its box centre lies within 2.0 of initialOrigin.
        float triMaxRadius = Mathf.Max(Mathf.Abs(triDiff.x), Mathf.Max(Mathf.Abs(triDiff.y), Mathf.Abs(triDiff.z))) * 0.5f;

        float decalCentreToTriDistSq = (triCentre - initialOrigin).sqrMagnitude;

        float maxDistanceToObserveDecal = (decalRadius * 2.0f) + triMaxRadius;

        // don't apply to triangles who are further way than a decal's expanse!
        if (decalCentreToTriDistSq > maxDistanceToObserveDecal * maxDistanceToObserveDecal)
        {
            return;
        }

        // The normal follows the triangle's winding, so its sign depends on the mesh's vertex
        // order.
        var triPlaneNormal = Vector3.Cross((wsTriPos[1] - wsTriPos[0]).normalized, (wsTriPos[2] - wsTriPos[1]).normalized).normalized;

        m_tempPlanes[1].SetNormalAndPosition(prevDecalNormal, prevDecalCentre);
        m_tempPlanes[2].SetNormalAndPosition(triPlaneNormal, wsTriPos[0]);

        var tempPlane1 = m_tempPlanes[1];
        var tempPlane2 = m_tempPlanes[2];
        
        Vector3 projectedDecalCentre, projectedTangent, projectedUp;

        Vector3 intersectionPoint;
        Vector3 intersectionDir;
        bool planesIntersect = PlanePlaneIntersection(out intersectionPoint, out intersectionDir, tempPlane1, tempPlane2);
        
        if (!planesIntersect)
        {
            // in the unlikely event of a collision with a plane parallel to the source decal's plane, project the decal along the destination plane's reverse normal.
            float decalDistToPlane = tempPlane2.GetDistanceToPoint(prevDecalCentre);

            // Parallel case: the triangle is accepted only if the previous centre lies within a
            // quarter radius of its plane, for example 0.1 for radius 0.4, and the centre is then
            // dropped straight onto the plane with its axes unchanged.
            if (Mathf.Abs(decalDistToPlane) > decalRadius * 0.25f)
            {
                return;
            }

            projectedDecalCentre = prevDecalCentre - tempPlane2.normal * decalDistToPlane;
            projectedTangent = prevDecalTangent;
            projectedUp = prevDecalUp;
        }
        else
        {
            float planesDotProduct = Vector3.Dot(tempPlane2.normal, tempPlane1.normal);
            
            // A dot product below −0.25 means the normals are more than about 104 degrees apart
            // and the surface folds back, so the decal does not wrap onto it.
            if (planesDotProduct < -0.25f)
            {
                return;
            }

            // Foot of the perpendicular from the previous centre to the line where the two planes
            // meet; the rotation pivots around this point.
            var intersection = NearestPointOnLine(intersectionPoint, intersectionDir, prevDecalCentre);
                        
            // the source plane and current plane caused by a collider front face is not parallel, if the dot product is greater than a given tolerance then the surface is
            // smooth enough to continue projecting decals onto.
            float angle = Mathf.Acos(planesDotProduct);
            
            // Acos gives radians, and dividing by 2π and multiplying by 360 converts them to
            // degrees for AngleAxis. Rotating the centre and tangent about the crease line by the
            // angle between the normals carries them from the previous plane towards this one.
            var rot = Quaternion.AngleAxis(angle / (Mathf.PI*2.0f) * 360.0f, intersectionDir);

            projectedDecalCentre = (rot * (prevDecalCentre - intersection)) + intersection;
            projectedTangent = rot * prevDecalTangent;
            // Up is rebuilt from this triangle's normal so that the axes stay in its plane.
            projectedUp = Vector3.Cross(tempPlane2.normal, projectedTangent).normalized;

        }
        // The offsets are the full radius, so the quad is a square with side 2 × decalRadius.
        Vector3 tangentOffset = projectedTangent * decalRadius;
        Vector3 upOffset = projectedUp * decalRadius;

        var decalMatData = m_materialData[materialIndex];
        var decalMat = m_materials[materialIndex];

        int chosenUvtile = 0;

        // randIndex is shared by every triangle of one decal, so all its pieces use the same tile.
        // Example: with 3 single tiles and randIndex 10, single decals get tile 1; with 2
        // continuous tiles, continuous decals get tile 3 + 0 = 3.
        switch (decalTypeId)
        {
            case DecalManager.DecalTypeId.kDecalTypeDamageContinuous:
                if (decalMat.m_numContinuousTiles <= 0)
                {
                    return;
                }
                chosenUvtile = decalMatData.m_continuousTileStartIndex + (randIndex % decalMat.m_numContinuousTiles);
                break;

            // Goo splats and any other type use the single-tile range.
            default:
            case DecalManager.DecalTypeId.kDecalTypeDamageSingle:
                if (decalMat.m_numSingleTiles <= 0)
                {
                    return;
                }
                chosenUvtile = (randIndex % decalMat.m_numSingleTiles);
                break;
        }

        // calculate UVs
        float normUvTileX = 1.0f / (float)decalMat.m_numTextureTilesX;
        float normUvTileY = 1.0f / (float)decalMat.m_numTextureTilesY;
        // Row-major atlas lookup, with V flipped so that row 0 is at the top of the texture.
        // Example: with 4 × 4 tiles, tile 6 is column 2, row 1, giving U from 0.5 to 0.75 and V
        // from 0.75 down to 0.5.
        float uvTileLowX = ((float)(chosenUvtile % decalMat.m_numTextureTilesX)) * normUvTileX;
        float uvTileLowY = ((float)(chosenUvtile / decalMat.m_numTextureTilesX)) * normUvTileY;

        // Corners in the order −t−u, +t−u, +t+u, −t+u around the projected centre, with UVs
        // covering exactly the chosen tile.
        var decalVerts = new TexVert[]{ 
            new TexVert(projectedDecalCentre - tangentOffset - upOffset, new Vector2(uvTileLowX, 1.0f - uvTileLowY)),
            new TexVert(projectedDecalCentre + tangentOffset - upOffset, new Vector2(uvTileLowX + normUvTileX, 1.0f - uvTileLowY)),
            new TexVert(projectedDecalCentre + tangentOffset + upOffset, new Vector2(uvTileLowX + normUvTileX, 1.0f - (uvTileLowY + normUvTileY))),
            new TexVert(projectedDecalCentre - tangentOffset + upOffset, new Vector2(uvTileLowX, 1.0f - (uvTileLowY + normUvTileY))),
        };

        // test if any of this decal's points are close enough to the start location to begin processing it.
        bool foundCloseEnough = false;
        float decalRadiusExpanded = (decalRadius * 1.414f) * 1.1f; // multiple by the root of two for the largest a normal quad with radius centre can expand outwards, then 10% scale up for good measure.
        // Example: radius 1 gives about 1.555, squared about 2.42; a folded quad with no corner
        // that close to the original hit is dropped, and its neighbours are not visited through
        // it.
        float decalRadiusExpandedSq = decalRadiusExpanded * decalRadiusExpanded;

        for (var i = 0; i < 4; ++i)
        {
            var diff = decalVerts[i].v - initialOrigin;
            if (diff.sqrMagnitude < decalRadiusExpandedSq)
            {
                foundCloseEnough = true;
                break;
            }
        }

        if (!foundCloseEnough)
        {
            return;
        }

        // The triangle's world positions act as the clipping polygon, and the triangle plane's
        // normal decides the inner side of each edge.
        var outVerts = ClipCoplanarConvexPolygon(decalVerts, wsTriPos, tempPlane2.normal);

        if (outVerts.Count > 2)
        {
            // One probe sample, taken at the first clipped vertex with the triangle's normal,
            // colours the whole polygon.
            var diffuseColFromLightProbes = GetDiffuseColourFromLightProbes(outVerts[0].v, triPlaneNormal);

            // triangulate the results into a triangle list
            var resultIndices = new int[(outVerts.Count - 2) * 3];

            int outTriCount = outVerts.Count - 2;
            // Fan triangulation of the convex result: n vertices give n − 2 triangles (0, i+1,
            // i+2), so five vertices give (0,1,2), (0,2,3) and (0,3,4).
            for (var i = 0; i < outTriCount; ++i)
            {
                int index = i * 3;
                resultIndices[index] = 0;
                resultIndices[index + 1] = i + 1;
                resultIndices[index + 2] = i + 2;
            }

            // Old decals are freed before writing when the new polygon would reach the ring size.
            // Example: 49150 active plus 5 new is 49155, so at least 3 slots are released, and
            // more if the oldest decals are larger.
            if (m_numActiveVertices + outVerts.Count >= m_maxTriangles * 3)
            {
                int numVertsToRelease = (m_numActiveVertices + outVerts.Count) - (m_maxTriangles * 3);
                ReleaseOldDecals(numVertsToRelease);
            }

            Decal newDecal = new Decal();
            // ToArray copies the clipper's scratch list here, before the recursion below reuses
            // it.
            newDecal.InitVertsAndIndices(materialIndex, meshCollider, m_meshVertices, m_meshNormals, m_meshTangents, m_meshUv, m_meshColours, ref m_nextVertIndex, 
                outVerts.ToArray(), resultIndices, triPlaneNormal, projectedTangent, diffuseColFromLightProbes);

            m_decals.Add(newDecal);
            m_numActiveVertices += outVerts.Count;

            m_materialData[materialIndex].m_numActiveTriangles += outTriCount;
            m_materialData[materialIndex].m_needIndexRebuild = true;
        }

        // Without neighbour data, only the starting triangle receives the decal.
        if (triNeighbourInfo != null)
        {
            int[] neighbourIndices = triNeighbourInfo.GetNeighboursForTriangle(triangleIndex);

            // All unvisited neighbours are claimed in the visited set before any of them is
            // processed, so a deeper recursion cannot enter a sibling first; a neighbour that is
            // rejected stays marked and is not tried again through another path.
            var newHashedTriangles = new List<int>(neighbourIndices.Length);

            int count = neighbourIndices.Length;

            for (var i = 0; i < count; ++i)
            {
                int neighIndex = neighbourIndices[i];

                if (m_processedTriangleIndices.Contains(neighIndex))
                {
                    continue;
                }

                newHashedTriangles.Add(neighIndex);
            
                m_processedTriangleIndices.Add(neighIndex);
            }

            count = newHashedTriangles.Count;
            for (var i = 0; i < count; ++i)
            {
                var neighIdx = newHashedTriangles[i];

                // This triangle becomes the previous plane for its neighbours: the projected
                // centre, this triangle's normal and the projected axes are passed on, while
                // initialOrigin and decalRadius stay fixed.
                ProcessTriangle(decalTypeId, meshCollider, materialIndex, randIndex, neighIdx, triangles, xform, vertices, triNeighbourInfo, 
                    projectedDecalCentre, triPlaneNormal, projectedUp, projectedTangent, initialOrigin, initialNormal, decalRadius);
            }
            
        }
    }

    /// <summary>
    /// Collects the initial hit plus one hit per other mesh collider found around it, so a decal
    /// near an object's edge can spread onto adjacent objects. Five sphere casts of the decal
    /// radius start 4 radii out along the normal and along ±up and ±tangent, aim back at the hit
    /// point and travel 6 radii, ending 2 radii past it. Hits on non-mesh colliders, on colliders
    /// with an attached rigidbody or without a triangle index are skipped. Only the first hit per
    /// collider is kept, and because the initial hit is added first, its collider keeps the
    /// original triangle; a non-mesh initial collider yields an empty array.
    /// </summary>
    private CollisionInfo[] GetCollidersToConsider(CollisionInfo initialHit, Vector3 up, Vector3 tangent, float radius, int layerMask)
    {
        var result = new List<CollisionInfo>(4);

        // only interested in mesh colliders with triangle neighbour info
        bool initHitValid = initialHit.collider.GetType().IsAssignableFrom(typeof(MeshCollider));

        if (!initHitValid)
        {
            return result.ToArray();
        }

        result.Add(initialHit);

        var rays = new Ray[]
        {
            new Ray(initialHit.point + initialHit.normal * radius * 4.0f, initialHit.normal * -1.0f),
            new Ray(initialHit.point + up * radius * 4.0f, up * -1.0f),
            new Ray(initialHit.point - up * radius * 4.0f, up * 1.0f),
            new Ray(initialHit.point + tangent * radius * 4.0f, tangent * -1.0f),
            new Ray(initialHit.point - tangent * radius * 4.0f, tangent * 1.0f),
        };

        foreach (var ray in rays)
        {
            var hits = Physics.SphereCastAll(ray, radius, radius * 6.0f, layerMask);

            for (var i = 0; i < hits.Length; ++i)
            {
                var ci = new CollisionInfo(hits[i]);

                bool validHit = ci.collider.GetType().IsAssignableFrom(typeof(MeshCollider));

                if (!validHit)
                {
                    continue;
                }

                // hit a character?
                if (ci.collider.attachedRigidbody)
                {
                    continue;
                }

                // sphere cast returns no triangle info if it hits a convex mesh
                if (ci.triangleIndex < 0)
                {
                    var meshColl = ci.collider as MeshCollider;
                    if (meshColl.convex)
                    {
                        // Convex mesh hits from the sphere cast carry no triangle index, so a
                        // short ray is cast against that collider alone, from 0.02 outside the hit
                        // point back along the normal and limited to 1 unit, to obtain one.
                        var convexRay = new Ray(ci.point + ci.normal * 0.02f, -ci.normal);
                        RaycastHit outHit;
                        if (meshColl.Raycast(convexRay, out outHit, 1.0f))
                        {
                            ci = new CollisionInfo(outHit);
                        }
                    }
                }

                // if we've still not properly hit a convex or non-convex triangle, just bail entirely
                if (ci.triangleIndex < 0)
                {
                    continue;
                }

                bool alreadyHit = false;
                // duplicate collisions?
                foreach (var alreadyHitCi in result)
                {
                    if (alreadyHitCi.collider == ci.collider)
                    {
                        alreadyHit = true;
                        break;
                    }
                }

                if (!alreadyHit)
                {
                    result.Add(ci);
                }
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Starts a continuously damaging decal - returns an instance id that should be passed onto further update and end decal calls.
    /// </summary>
    public int StartContinuousDecal(DecalTypeId decalType, CollisionInfo initialHit, float radius, float overlap, int layerMask)
    {
        // Only records the session; nothing is drawn until UpdateContinuousDecal sees enough
        // movement or EndContinuousDecal runs, and the returned id is what both of those calls
        // look up.
        m_continuousImpactDecalDataLastId++;

        var data = new ContinuousImpactDecalData();
        data.instanceId = m_continuousImpactDecalDataLastId;
        data.lastHitData = initialHit;
        data.layerMask = layerMask;
        data.radius = radius;
        data.overlap = overlap;
        data.numDecals = 0;
        data.decalType = decalType;

        m_continuousImpactDecalData.Add(data);

        return m_continuousImpactDecalDataLastId;
    }

    /// <summary>
    /// Advances a trail to a new hit. Moves shorter than a quarter radius from the last placed
    /// point are ignored without moving that point, so small steps add up. The first accepted move
    /// lays a decal at the starting hit aligned with the motion; once the distance reaches 2 ×
    /// radius − overlap, decals are laid up to the new hit, which becomes the last point. Example:
    /// radius 0.5 and overlap 0.2 ignore moves below 0.125 and add decals from 0.8 on; unknown ids
    /// are ignored.
    /// </summary>
    public void UpdateContinuousDecal(int instanceId, CollisionInfo initialHit)
    {
        var data = m_continuousImpactDecalData.Find((ContinuousImpactDecalData d) => {
            return d.instanceId == instanceId;
        });

        if (data == null)
        {
            return;
        }

        var delta = initialHit.point - data.lastHitData.point;
        float dist = delta.magnitude;

        if (dist < data.radius * 0.25f)
        {
            return;
        }

        if (data.numDecals == 0)
        {
            // apply initial hit immediately
            var normal = initialHit.normal;
            var tangent = delta.normalized;

            // dp is the decal's up vector, perpendicular to both the normal and the motion;
            // crossing it back with the normal gives a tangent along the motion that lies in the
            // surface.
            var dp = Vector3.Cross(normal, tangent).normalized;
            tangent = Vector3.Cross(dp, normal).normalized;

            AddDecal(data.decalType, data.lastHitData, dp, tangent, data.radius, data.layerMask);
            data.numDecals += 1;
        }

        // recursively subdivide to prevent a huge gap between decals moving at high speed
        float maxPossibleDistance = (data.radius * 2.0f) - data.overlap;

        if (dist >= maxPossibleDistance)
        {
            // float.MaxValue as lastDist means the first subdivision level always passes the
            // shrink test.
            SubdivideContinuousDecal(data.decalType, data.lastHitData, initialHit, float.MaxValue, data.radius, data.overlap, data.layerMask);
            data.lastHitData = initialHit;
        }
    }

    /// <summary>
    /// Closes a session. If no decal was ever laid, as for a hit with too little movement, one
    /// single decal is placed at the final hit with a random rotation; continuous damage becomes
    /// single damage for it, while other types keep their type. The session record is removed
    /// whenever the id is known.
    /// </summary>
    public void EndContinuousDecal(int instanceId, CollisionInfo initialHit)
    {
        var data = m_continuousImpactDecalData.Find((ContinuousImpactDecalData d) => {
            return d.instanceId == instanceId;
        });

        if (data == null)
        {
            return;
        }

        // singular bullet
        if (data.numDecals == 0)
        {
            var singularDecalType = data.decalType;
            if (singularDecalType == DecalTypeId.kDecalTypeDamageContinuous)
            {
                singularDecalType = DecalTypeId.kDecalTypeDamageSingle;
            }

            AddSingleDecal(singularDecalType, initialHit, Rand.Range(0.0f, 360.0f), data.radius, data.layerMask);
        }

        m_continuousImpactDecalData.Remove(data);
    }

    /// <summary>
    /// Lays one decal at hitData with its tangent along delta projected onto the surface, using the
    /// same axis construction as UpdateContinuousDecal.
    /// </summary>
    private void AddContinousDecal(DecalTypeId decalType, CollisionInfo hitData, Vector3 delta, float radius, int layerMask)
    {
        var normal = hitData.normal;
        var tangent = delta.normalized;

        var dp = Vector3.Cross(normal, tangent).normalized;
        tangent = Vector3.Cross(dp, normal).normalized;

        AddDecal(decalType, hitData, dp, tangent, radius, layerMask);
    }

    /// <summary>
    /// Recursively subdivides a spline of continuous impact decals until they reach the maximum possible radius for them to overlap, which ensures no gaps are left between them.
    /// </summary>
    private void SubdivideContinuousDecal(DecalTypeId decalType, CollisionInfo lastHitData, CollisionInfo newHitData, float lastDist, float radius, float overlap, int layerMask)
    {
        // Splits the segment at a surface point below its midpoint while it is longer than 2 ×
        // radius and each split still shortens it by more than a tenth of that; otherwise it lays
        // one decal at newHitData. Decals therefore land at the far end of each final segment,
        // while the start is covered by the trail's earlier decal. Example: radius 0.5 and a
        // segment of 3 give halves of about 1.5, which split again into 0.75 and are not above 1,
        // so four decals are laid.
        var delta = newHitData.point - lastHitData.point;
        float maxPossibleDistance = radius * 2;
        float thisDist = delta.magnitude;

        float distanceReductionSinceLast = lastDist - thisDist;

        // The shrink test stops the recursion when a midpoint hit does not make the segment
        // shorter, as can happen down a slope.
        if (thisDist > maxPossibleDistance && distanceReductionSinceLast > (maxPossibleDistance*0.1f))
        {
            // our fixed overlap distance is too big, it means we're going much faster along the trajectory and now we've skipped a decal - so subdivide
            var normal = -(lastHitData.normal + newHitData.normal);

            // The negated sum of the two normals points into the surface; nearly opposite normals
            // cancel, leaving no direction to search, so the decal is laid without splitting.
            if (normal.sqrMagnitude < 0.001f)
            {
                // add decal as a continuation (stretched), this is so if we don't create a convolution
                AddContinousDecal(decalType, newHitData, delta, radius, layerMask);
                return;
            }

            normal.Normalize();

            var subDivCentre = (lastHitData.point + newHitData.point) * 0.5f;
            // The ray starts 1 unit outside the surface above the midpoint and searches 2 units
            // inward.
            subDivCentre -= normal * 1.0f;

            var ray = new Ray(subDivCentre, normal);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 2.0f, layerMask))
            {
                // still a valid hit even if it's further away - might be down a slope etc.

                // subdivide decal - this spawns 2 decals
                var subdividedHit = new CollisionInfo(hit);
                // Both halves get thisDist as their lastDist for the shrink test.
                SubdivideContinuousDecal(decalType, lastHitData, subdividedHit, thisDist, radius, overlap, layerMask);
                SubdivideContinuousDecal(decalType, subdividedHit, newHitData, thisDist, radius, overlap, layerMask);

            } else
            {
                // add decal as a continuation (stretched), this is so if we don't create a convolution
                AddContinousDecal(decalType, newHitData, delta, radius, layerMask);
            }
            
        }
        else
        {
            // add normal continuous decal
            AddContinousDecal(decalType, newHitData, delta, radius, layerMask);
        }
    }

    /// <summary>
    /// Builds decal axes from the hit normal and a reference axis, then rotates them by angle
    /// degrees about the normal. World Y is the reference unless the normal is within about 45
    /// degrees of it (|dot| &gt; 0.707); Z is used then, so the cross product does not collapse.
    /// </summary>
    public void AddSingleDecal(DecalTypeId decalType, CollisionInfo initialHit, float angle, float radius, int layerMask)
    {
        var normal = initialHit.normal;
        Vector3 randomDir = new Vector3(0.0f, 1.0f, 0.0f);

        if (Mathf.Abs(Vector3.Dot(normal, randomDir)) > 0.707f)
        {
            randomDir = new Vector3(0.0f, 0.0f, 1.0f);
        }

        var tan = Vector3.Cross(randomDir, normal).normalized;

        // apply angle
        var quatAngle = Quaternion.AngleAxis(angle, normal);
        tan = quatAngle * tan;

        // re-calculate up
        randomDir = Vector3.Cross(normal, tan).normalized;

        AddDecal(decalType, initialHit, randomDir, tan, radius, layerMask);
    }

    /// <summary>
    /// Core placement: finds mesh colliders near the hit, picks a material slot for each from the
    /// decal type and the collider's surface attributes, finds the starting triangle and runs
    /// ProcessTriangle from it. Colliders without a matching material slot, and glass surfaces for
    /// damage decals, are skipped. One random tile number is drawn per call, so all colliders and
    /// triangles of this decal share it.
    /// </summary>
    private void AddDecal(DecalTypeId decalTypeId, CollisionInfo initialHit, Vector3 up, Vector3 tangent, float radius, int layerMask)
    {
        int randomTexTile = Rand.Range(0, Int32.MaxValue);
        
        CollisionInfo[] collidersToConsider = GetCollidersToConsider(initialHit, up, tangent, radius, layerMask);

        Starship.Log("INITIAL DECAL HIT - " + (initialHit.collider.gameObject).name);

        foreach (var currHitData in collidersToConsider)
        {
            // only interested in mesh colliders with triangle neighbour info
            bool validHit = currHitData.collider.GetType().IsAssignableFrom(typeof(MeshCollider));

            if (!validHit)
            {
                continue;
            }

            var meshCollider = currHitData.collider as MeshCollider;
            int[] triangles = meshCollider.sharedMesh.triangles;
            Vector3[] vertices = meshCollider.sharedMesh.vertices;

            DecalMaterial.DecalMaterialTypeId matType = DecalMaterial.DecalMaterialTypeId.kDecalMaterialTypeConcreteDamage;

            switch (decalTypeId)
            {
                case DecalManager.DecalTypeId.kDecalTypeDamageSingle:
                case DecalManager.DecalTypeId.kDecalTypeDamageContinuous:

                    // Damage decals default to concrete; a Tarmac surface switches to tarmac
                    // damage, and BreakableGlass skips this collider entirely, because continue
                    // here acts on the foreach loop.
                    var attributes = meshCollider.gameObject.GetComponent<SfAttributes>();
                    if (attributes != null)
                    {
                        switch (attributes.SF_SurfacePhysicsType)
                        {
                            case SfAttributes.SurfacePhysicsType.BreakableGlass:
                                continue;

                            case SfAttributes.SurfacePhysicsType.Tarmac:
                                matType = DecalMaterial.DecalMaterialTypeId.kDecalMaterialTypeTarmacDamage;
                                break;

                            default:
                                break;
                        }                        
                    }

                    break;

                case DecalManager.DecalTypeId.kDecalTypeGooSplat:
                    matType = DecalMaterial.DecalMaterialTypeId.kDecalMaterialTypeBlackGooSplats;
                    break;
                default:
                    break;
            }

            int foundMatchingDecalMat = -1;

            // When several materials share a type, the first slot wins.
            for (var i = 0; i < m_materialData.Length; ++i)
            {
                if (m_materialData[i].m_materialTypeId == matType)
                {
                    foundMatchingDecalMat = i;
                    break;
                }
            }

            if (foundMatchingDecalMat < 0)
            {
                continue;
            }

            // always apply to initial hit
            MeshTriangleNeighbours triNeighbourInfo = meshCollider.gameObject.GetComponent<MeshTriangleNeighbours>();

            // don't bail if there's no triangle info, just don't do continuous bullet holes
            if (triNeighbourInfo == null)
            {
                Starship.Log("*****************");
                Starship.Log("MeshCollider " + meshCollider.name + " has no triangle neighbour data.");
                Starship.Log("*****************");
            }

            int startTriangleIndex = currHitData.triangleIndex;

            // was this collider used to spawn the decal or is it propagated? If it's propagated, then we need to find the closest triangle to the hitpoint
            if (currHitData.collider != initialHit.collider)
            {
                // A propagated collider's triangle index comes from the sphere cast rather than
                // the original point, so the triangle nearest the original point is searched for
                // in this collider's local space, where its mesh vertices are.
                float startBestTriangleDistSq = float.MaxValue;
                m_processedTriangleIndices.Clear();

                FindNearestNeighbouringTriangleToPoint(startTriangleIndex, ref startTriangleIndex, ref startBestTriangleDistSq, triangles, vertices, triNeighbourInfo,
                    meshCollider.transform.InverseTransformPoint(initialHit.point));
            }

            // always start by flagging the initial triangle as being hit
            m_processedTriangleIndices.Clear();
            // The start triangle is marked before processing so that the walk never comes back
            // into it.
            m_processedTriangleIndices.Add(startTriangleIndex);

            m_meshModified = true;

            // actually process triangle will recursively process neighbours if required
            ProcessTriangle(decalTypeId, meshCollider, foundMatchingDecalMat, randomTexTile, startTriangleIndex, triangles, meshCollider.gameObject.transform, vertices, triNeighbourInfo,
                initialHit.point, initialHit.normal, up, tangent, initialHit.point, initialHit.normal, radius);

            // Encapsulates the collider's world bounds into the decal mesh bounds.
            m_decalMaxBounds.Encapsulate(meshCollider.bounds);
        }
    }

    /// <summary>
    /// Clears the singleton so that Get returns null after the scene ends; the component itself is
    /// left as it is.
    /// </summary>
    public static void EndOfScene_Destroy()
    {
        ms_instance = null;
    }
}
