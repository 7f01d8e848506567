// Stand-in for the Unity engine: physics queries, hits, contacts and layers (held: no simulation, queries never hit).
namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        const float Inf = float.PositiveInfinity;
        static readonly RaycastHit[] NoHits = new RaycastHit[0];
        static readonly Collider[] NoColliders = new Collider[0];

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return NoHits; }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return NoHits; }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return NoHits; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) { return NoColliders; }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        /// <summary>
        /// IgnoreCollision does nothing and GetIgnoreLayerCollision always gives false here; Unity
        /// stores and reports which collider pairs and layer pairs skip contacts.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return false; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public int triangleIndex;
        public Vector2 textureCoord;
        public Collider collider { get; set; }
        /// <summary>
        /// Uses the collider's transform only; Unity first returns the transform of the collider's
        /// attached Rigidbody when there is one.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }

    public struct LayerMask
    {
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Hero", "PickingAndWeaponCollision", "WorldTrigger", "LevelTapHotspot", "CraftDraggable",
            "DropShadowObjects", "CutPiece", "WorldThroughPortal", "WorldThroughPortalAndRealWorld" };
        /// <summary>
        /// Layer numbers come from the fixed list above, while Unity reads the project's layer
        /// settings.
        /// </summary>
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(names, layerName); }
    }
}
