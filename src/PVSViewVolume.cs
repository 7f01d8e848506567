/*
 * Marks a view volume; PVSManager treats its local space as a 100-unit cube centered on the
 * origin.
 */
using UnityEngine;

public class PVSViewVolume : MonoBehaviour
{
    public const float pvsVolumeLocalSize = 100f;
}
