/*
 * Marks a box volume for camera area selection and has no runtime logic. Its gizmo draws the unit
 * cube in local space, the same box TestRegions checks.
 */
using UnityEngine;

public class TreehouseExteriorCameraRegion : MonoBehaviour
{
    void OnDrawGizmosSelected()
    {
        DrawCube(Color.yellow);
    }

    void OnDrawGizmos()
    {
        Color col = Color.yellow;
        col.a = 0.5f;
        DrawCube(col);
    }

    void DrawCube(Color c)
    {
        Gizmos.color = c;
        Gizmos.matrix = this.transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        // Restores the identity matrix so later gizmo drawing is not placed in this object's
        // space.
        Gizmos.matrix = Matrix4x4.identity;
    }
}
