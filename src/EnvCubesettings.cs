using UnityEngine;

/// <summary>
/// Material parameters for blending two environment cubemaps.
/// </summary>
public struct EnvCubesettings
{
	public Cubemap env0;
	public Cubemap env1;
	public float blendVal;
	public Vector3 probe0Warp;
	public Vector3 probe1Warp;
	public float DVVFactor;
	public float DepthDependant;
	public float WarpYC;
	public float WarpYX;
}
