/*
 * Holds the camera settings for one area together with the child region boxes that select it.
 * TreehouseExteriorCamera reads the public fields and calls TestRegions to decide whether this
 * area applies to the target position. The gizmo shows the look direction's axes at the object's
 * position.
 */
using UnityEngine;

public class TreehouseExteriorCameraData : MonoBehaviour
{
    /// <summary>
    /// When several areas contain the position, the highest value wins.
    /// </summary>
    public int m_priority = 0;

    private TreehouseExteriorCameraRegion[] m_regions;

    public float m_fov = 60.0f;
    public float m_distance = 5.0f;
    public float m_facingDistanceAdjust = 1.0f;

    // Value added onto target position
    public Vector3 m_targetOffset = Vector3.zero;

    /// <summary>
    /// Euler angles of the look direction: the default pitches 12 degrees down and faces yaw 180.
    /// </summary>
    public Vector3 m_lookDirectionAngles = new Vector3(12, 180, 0);

    void Awake()
    {
        // Grab all the camera region objects
        m_regions = this.GetComponentsInChildren<TreehouseExteriorCameraRegion>(true);
    }

    public bool TestRegions(Vector3 testPosition)
    {
        // Each region is a unit cube in its own local space, so its position, rotation and scale
        // set the box; a scale of (4, 2, 4) covers ±2, ±1, ±2 around its centre.
        foreach (TreehouseExteriorCameraRegion camRegion in m_regions)
        {
            Vector3 relativePos = camRegion.transform.InverseTransformPoint(testPosition);
            if (Mathf.Abs(relativePos.x) < 0.5f && Mathf.Abs(relativePos.y) < 0.5f && Mathf.Abs(relativePos.z) < 0.5f)
            {
                return true;
            }
        }
        return false;
    }

    void OnDrawGizmos()
    {
        Quaternion rotation = Quaternion.Euler(m_lookDirectionAngles);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(this.transform.position, this.transform.position + rotation * Vector3.right * 1.5f);

        Gizmos.color = Color.green;
        Gizmos.DrawLine(this.transform.position, this.transform.position + rotation * Vector3.up * 1.5f);

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(this.transform.position, this.transform.position + rotation * Vector3.forward * 1.5f);
    }
}
