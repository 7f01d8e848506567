// Stand-in for the Unity engine: navigation mesh queries (held: there is no baked mesh, so nothing is found).
namespace UnityEngine
{
    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) { hit = default; return false; }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) { return false; }
    }

    public struct NavMeshHit { public Vector3 position; }

    public class NavMeshPath { public Vector3[] corners { get; } = new Vector3[0]; }
}
