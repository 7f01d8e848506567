using UnityEngine;

/// <summary>
/// Snapshot of an AreaCubeMap taken by BlendAreaEnvMap.CollectCubemapProbes.
/// </summary>
[System.Serializable]
public struct AreaCubeMapInfo
{
	public AreaEnvShape eShape;
	public Vector3 position;
	public Vector3 vScale;
	public Transform transform;
}
