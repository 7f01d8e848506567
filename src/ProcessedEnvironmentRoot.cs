/*
 * Empty marker for the processed environment root, from which PVSManager reads nodes and baked
 * data.
 */
using UnityEngine;

public class ProcessedEnvironmentRoot : MonoBehaviour
{
}
