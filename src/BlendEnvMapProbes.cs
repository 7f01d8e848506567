/*
 * Blends two cubemap environment probes chosen from a spline of probe positions and writes the
 * result into material properties for parallax-warped reflections. AssignCubeMaps finds the spline
 * segment nearest the object. It turns the object's position along that segment into a blend
 * factor, and its offsets from the segment's line into a warp vector per probe. SetMaterials then
 * writes one shared settings set to the raw-cubemap materials, and again to the second array with
 * convolved cubemaps swapped in. Shader property IDs are cached in Start, which must run before
 * AssignCubeMaps because SetMaterials indexes that cache.
 */
using UnityEngine;

public class BlendEnvMapProbes : MonoBehaviour {
    /// <summary>
    /// Scales the offset from each probe to the object's projection on the segment line before it
    /// is sent as that probe's warp vector.
    /// </summary>
    public float warpMul = 0.6f;
    public bool enableBlend = true;
    /// <summary>
    /// Width of the crossfade centred on a segment's midpoint, as a fraction of the segment: 0.8
    /// blends over the middle 80 percent and leaves the outer 10 percent at each end fully on one
    /// probe.
    /// </summary>
    public float blendDistance = 0.8f;

    public Camera probeCamera;
    public bool showGroundTruth;
    public bool doConvolution;
    public float DVVFactor;             // how distorted the environment map should be if it is a towards the direct reflection axis.
    public float WarpYC = 0.5f;
    public float WarpYX = -0.5f;
    public float lateralWarpMul = 1;
    public float DepthDependant = 1;
    public float EnvProbeMinDistance = 1.0f;
    public float specularConvolvePower = 10;
    public float specularConvolveBoost = 10;
    public Vector3 offsetVec;
    public float offsetWobbleSpeed;
    public bool ShowEnvMapPositions;    // debug option to show probe positions.
    public Vector3[] m_positions;
    public Cubemap[] m_probeCubemaps;
    public Cubemap[] m_convolvedProbeCubemaps;
    Cubemap m_referenceEnvMap;
    /// <summary>
    /// Filled in GetShaderIDs order, indices 0 to 8; SetMaterials relies on that exact order.
    /// </summary>
    int[] m_ShaderID;
    public bool debugMove;
    public float debugMoveSpeed = 1;

    // Use this for initialization
    void Start () {
        GetShaderIDs();
    }
	
    /// <summary>
    /// Returns the start index of the segment nearest testPosition, with ties going to the later
    /// segment because of &lt;=. unclampedLambda is the position along that segment's infinite line
    /// (0 at its start, 1 at its end), and extendedClosestPos is the point on that line. With fewer
    /// than two points the loop never runs, so 0 and zero vectors come back.
    /// </summary>
    int GetClosestPointOnSpline(Vector3[] linearSpline, Vector3 testPosition, out float unclampedLambda, out Vector3 closestPos, out Vector3 extendedClosestPos) {
        int closestNode = 0;
        float closestDistance = float.MaxValue;
        unclampedLambda = 0;

        extendedClosestPos = closestPos = Vector3.zero;

        for (int i = 0; i < linearSpline.Length - 1; i++) {
            Vector3 point1 = linearSpline[i];
            Vector3 point2 = linearSpline[i + 1];
            Vector3 delta = point2 - point1;
            // Example: for the segment (0,0,0) to (2,0,0) and the test point (3,1,0), the lambda
            // is 1.5, the clamped point is (2,0,0) and the extended point is (3,0,0).
            float unClampedLambda = Vector3.Dot(testPosition - point1, delta / delta.sqrMagnitude);
            float lambda = Mathf.Clamp01(unClampedLambda);
            Vector3 pos = point1 + (delta * lambda);
            Vector3 dir = pos - testPosition;
            float tempDist = dir.sqrMagnitude;
            if (tempDist <= closestDistance) {
                closestDistance = tempDist;
                closestNode = i;
                unclampedLambda = unClampedLambda;
                closestPos = pos;
                extendedClosestPos = point1 + (delta * unClampedLambda);
            }
        }
        return closestNode;
    }

    /// <summary>
    /// Spreads u from 0 to 1 evenly over the segments by index, not by length. With 5 points, u 0.6
    /// gives lambda 2.4, which is segment 2 at 40 percent along.
    /// </summary>
    Vector3 GetPointOnLinearSpline(Vector3[] points, float u) {
        float lambda = u * (points.Length - 1);
        // Clamping the floor keeps u of 1 on the last segment with localLambda 1, instead of
        // indexing past the end.
        float flambda = Mathf.Clamp(Mathf.Floor(lambda), 0, points.Length - 2);
        float localLambda = lambda - flambda;
        int index = (int)flambda;
        Vector3 a = points[index];
        Vector3 b = points[index + 1];
        return a + (b - a) * localLambda;
    }

    void GetShaderIDs() {
        m_ShaderID = new int[9];
        m_ShaderID[0] = Shader.PropertyToID("_Cube1");
        m_ShaderID[1] = Shader.PropertyToID("_Cube2");
        m_ShaderID[2] = Shader.PropertyToID("Cube1Warp");
        m_ShaderID[3] = Shader.PropertyToID("Cube2Warp");
        m_ShaderID[4] = Shader.PropertyToID("CubeBlend");
        m_ShaderID[5] = Shader.PropertyToID("DepthDependant");
        m_ShaderID[6] = Shader.PropertyToID("DVVFactor");
        m_ShaderID[7] = Shader.PropertyToID("WarpYC");
        m_ShaderID[8] = Shader.PropertyToID("WarpYX");
    }

    /// <summary>
    /// Every material in the array gets identical values.
    /// </summary>
    void SetMaterials(ref Material[] materials, ref EnvCubesettings info) {
        foreach (Material m in materials) {
            m.SetTexture(m_ShaderID[0], info.env0);
            m.SetTexture(m_ShaderID[1], info.env1);
            m.SetVector(m_ShaderID[2], info.probe0Warp);
            m.SetVector(m_ShaderID[3], info.probe1Warp);
            m.SetFloat(m_ShaderID[4], info.blendVal);
            m.SetFloat(m_ShaderID[5], info.DepthDependant);
            m.SetFloat(m_ShaderID[6], info.DVVFactor);
            m.SetFloat(m_ShaderID[7], info.WarpYC);
            m.SetFloat(m_ShaderID[8], info.WarpYX);
        }
    }

    // Assign and warp the cubemaps to approximate a normal env map with some parallax.
    public void AssignCubeMaps(ref Material[] materials, ref Material[] materialsconv, Vector3 objPos, SplineProbeList CurrentSplineProbeList) {
        if (m_probeCubemaps == null) return;
        if (CurrentSplineProbeList.ProbeIndices == null) return;
        if (CurrentSplineProbeList.m_positions == null) return;

        EnvCubesettings settings = new EnvCubesettings();

        Vector3 closestPosition;
        Vector3 extendedClosestPos;
        // blendVal temporarily holds the raw segment lambda; it is remapped further down.
        int closestIndex = GetClosestPointOnSpline(CurrentSplineProbeList.m_positions, objPos, out settings.blendVal, out closestPosition, out extendedClosestPos);

        Vector3 pos0 = CurrentSplineProbeList.m_positions[closestIndex];
        Vector3 pos1 = CurrentSplineProbeList.m_positions[closestIndex + 1];


        settings.probe0Warp = (extendedClosestPos - pos0) * warpMul;
        settings.probe1Warp = (extendedClosestPos - pos1) * warpMul;

        // The object's sideways offset from the segment line is added to both warps, so both
        // cubemaps shift together for lateral movement.
        Vector3 lateral = (objPos - extendedClosestPos) * warpMul * lateralWarpMul;
        settings.probe0Warp += lateral;
        settings.probe1Warp += lateral;

        // ProbeIndices maps each spline point to a cubemap index, so both ends of the segment need
        // an entry.
        if (CurrentSplineProbeList.ProbeIndices.Length < closestIndex + 2) return;

        int env0 = CurrentSplineProbeList.ProbeIndices[closestIndex];
        int env1 = CurrentSplineProbeList.ProbeIndices[closestIndex + 1];

        if (m_probeCubemaps.Length <= env0 || m_probeCubemaps.Length <= env1) return;

        settings.env0 = m_probeCubemaps[env0];
        settings.env1 = m_probeCubemaps[env1];

        // Example with blendDistance 0.8: a lambda of 0.2 gives 0.5 - 0.3/0.8 = 0.125, and a
        // lambda of 0.9 or more reaches 1 after clamping. The epsilon keeps a blendDistance of 0
        // from dividing by zero.
        settings.blendVal = 0.5f + (settings.blendVal - 0.5f) / (blendDistance + 1e-7f);
        settings.blendVal = Mathf.Clamp01(settings.blendVal);

        if (!enableBlend)
            settings.blendVal = 0;
        settings.DepthDependant = DepthDependant;
        settings.DVVFactor = DVVFactor;
        settings.WarpYC = WarpYC;
        settings.WarpYX = WarpYX;

        SetMaterials(ref materials, ref settings);

        // The warp and blend computed above are reused unchanged; only the cubemaps differ for the
        // convolved materials.
        settings.env0 = m_convolvedProbeCubemaps[env0];
        settings.env1 = m_convolvedProbeCubemaps[env1];
        SetMaterials(ref materialsconv, ref settings);
    }

    void OnDrawGizmos() {
        // Draw probe positions
        if (ShowEnvMapPositions && m_positions.Length > 0) {
            for (int i = 0; i < m_positions.Length; ++i) {
                Vector3 position = m_positions[i];
                Color c = Color.red;
                c.a = 0.5f;
                Gizmos.color = c;
                // Each stored position is drawn as a half-transparent red sphere of radius 10.
                Gizmos.DrawSphere(position, 10);
            }
        }
    }

}
