using UnityEngine;

public static class RayExtension
{
    /// <summary>
    /// a closest point between an infinite ray and a point
    /// </summary>
    /// <param name="ray">this ray</param>
    /// <param name="point">A point</param>
    /// <returns>The closest point on the Ray to point</returns>
    public static Vector3 ClosestPoint(this Ray ray, Vector3 point)
    {
        // The projection assumes direction is unit length; otherwise the result is scaled by its
        // squared length. Points behind the origin give a point behind it too.
        float dot = Vector3.Dot(ray.direction, point - ray.origin);
        return ray.origin + ray.direction * dot;
    }
}
