using UnityEngine;

/// <summary>
/// Marker for the environment root before PVS preprocessing.
/// </summary>
public class UnprocessedEnvironmentRoot : MonoBehaviour
{
}
