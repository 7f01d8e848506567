using UnityEngine;

[System.Serializable]
public class MayaSplineFollower : MonoBehaviour
{
    /// <summary>
    /// Closed loop: the segment after the last point joins back to the first.
    /// </summary>
    [System.Serializable]
    public class ClosedBezier
    {
        // The spline points
        public Vector3[] points;

        // The actual point tangents
        private Vector3[] tangents;

        // A scale factor applied to converting Maya handle direction to Unity tangents
        private const float tangentScale = 1.0f / 6.0f;

        private bool tangentsDone;

        // Repeating modulo, handling negative numbers
        static int IMod(int i, int v) {
            while (i < 0) i += v;
            while (i >= v) i -= v;
            return i;
        }

        // Evaluate position and gradient for a parameter
        public Vector3 Evaluate(
            float u,
            out Vector3 gradient) {
            CalculateTangents();

            // We reference 2 neighbouring points and 2 neighbouring tangents.
            // Current point is at par20.
            int npoints = points.Length;
            // u is taken modulo 1 over the whole loop, e.g. u = 1.3 with 4 points gives segment 1
            // at local 0.2. Negative u gives a negative remainder, which IMod wraps.
            float par100 = (u % 1.0f) * npoints;
            float cp = Mathf.Floor(par100);
            float par20 = par100 - cp;
            int segStart = (int)cp;
            Vector3 source0 = points[IMod(segStart + 0, npoints)];
            Vector3 tangent0 = tangents[IMod(segStart + 0, npoints)];
            Vector3 source1 = points[IMod(segStart + 1, npoints)];
            Vector3 tangent1 = tangents[IMod(segStart + 1, npoints)];


            // Compute tangent offsets for cubic Bezier.
            // e.g. handle0 = source[0];
            //      handle1 = source[0] + tangent[0];
            //      handle2 = source[1] - tangent[1];
            //      handle3 = source[1];
            Vector3 handle0 = source0;
            Vector3 handle1 = source0 + tangent0;
            Vector3 handle2 = source1 - tangent1;
            Vector3 handle3 = source1;

            // We use Hermite curve evaluation to enable derivatives.
            float u2 = par20 * par20;
            float u3 = u2 * par20;
            float mu0 = 1.0f - par20;
            float mu02 = mu0 * mu0;
            float mu03 = mu02 * mu0;

            float a0 = mu03;
            float a1 = 3.0f * par20 * mu02;
            float a2 = 3.0f * u2 * mu0;
            float a3 = u3;

            // Derivative of the cubic Bezier weights above with respect to the local parameter.
            float b0 = -3.0f * mu02;
            float b1 = 3.0f * mu02-6.0f * par20 * mu0;
            float b2 = 6.0f * mu0 * par20-3.0f * u2;
            float b3 = 3.0f * u2;

            // Gradient
            gradient = handle0 * b0 + handle1 * b1 + handle2 * b2 + handle3 * b3; ;

            // Position
            return handle0 * a0 + handle1 * a1 + handle2 * a2 + handle3 * a3; ;
        }

        /// <summary>
        /// Computed once on first use; later edits to points are not reflected.
        /// </summary>
        private void CalculateTangents() {
            if (tangentsDone) return;
            int npoints = points.Length;
            tangents = new Vector3[npoints];
            // Catmull-Rom style tangent: neighbour difference scaled by 1/6 to act as Bezier
            // handle offsets.
            for (int i = 0; i < npoints; ++i) tangents[i] = (points[IMod(i + 1, npoints)] - points[IMod(i - 1, npoints)]) * tangentScale;
            tangentsDone = true;
        }
    }

    public ClosedBezier sourceCurve;

    public float curveSpeed;
    public float curU;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 gradient;
        Vector3 newPos = sourceCurve.Evaluate(curU, out gradient);
        curU += Time.deltaTime * curveSpeed;

        transform.position = newPos;
        // The rotation faces along the curve's direction of travel.
        transform.rotation = Quaternion.LookRotation(gradient);
    }
}
