// Stand-in for the Unity engine: colliders and physic materials (held; bounds worked out from the transform).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        /// <summary>
        /// Always reports no hit here; Unity tests the ray against this collider's shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }

        // World axis-aligned box around a local box (centre, size) under this transform.
        protected Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            Vector3 min = Vector3.one * float.PositiveInfinity, max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                Vector3 p = transform.TransformPoint(center + Vector3.Scale(size, corner));
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return WorldBounds(center, size); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        public override Bounds bounds { get { return sharedMesh == null ? base.bounds : WorldBounds(sharedMesh.bounds.center, sharedMesh.bounds.size); } }
    }

    public class PhysicMaterial : Object { }
}
