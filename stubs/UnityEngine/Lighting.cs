// Stand-in for the Unity engine: lights, light probes, lightmaps, skybox and lens flare (values held only).
namespace UnityEngine
{
	public enum LightType { Spot, Directional, Point }

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float range { get; set; } = 10f;
		public float shadowBias { get; set; } = 0.05f;
	}

	public class LightProbeGroup : Behaviour
	{
		public Vector3[] probePositions { get; set; } = new Vector3[0];
	}

	public class LightProbes : Object
	{
		// No baked probes: every coefficient is zero.
		public void GetInterpolatedLightProbe(Vector3 position, Renderer renderer, float[] coefficients) => System.Array.Clear(coefficients, 0, coefficients.Length);
	}

	public class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
		public Texture2D lightmapNear { get; set; }
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
		public static LightProbes lightProbes { get; set; } = new LightProbes();
	}

	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}

	public class LensFlare : Behaviour
	{
		public float brightness { get; set; } = 1f;
	}
}
