// Stand-in for the Unity engine: Random (seeded xorshift128; Range int excludes max, float includes it).
namespace UnityEngine
{
	public static class Random
	{
		static uint x, y, z, w;
		static Random() { InitState(0); }
		/// <summary>
		/// Internal here, whereas Unity's Random.InitState is public, so game code cannot reseed
		/// this generator.
		/// </summary>
		internal static void InitState(int seed)
		{
			x = (uint)seed; y = x * 1812433253u + 1u; z = y * 1812433253u + 1u; w = z * 1812433253u + 1u;
		}
		static uint Next()
		{
			uint t = x ^ (x << 11);
			x = y; y = z; z = w;
			return w = w ^ (w >> 19) ^ t ^ (t >> 8);
		}
		public static float value => (Next() & 0x7FFFFF) / 8388607f;
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (max > min) return min + (int)(Next() % (uint)(max - min));
			return min - (int)(Next() % (uint)(min - max));
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				float zz = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - zz * zz);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), zz);
			}
		}
		public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
		public static Vector2 insideUnitCircle
		{
			get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
		}
		public static Quaternion rotationUniform
		{
			get
			{
				float u1 = value, a = 2f * Mathf.PI * value, b = 2f * Mathf.PI * value, s1 = Mathf.Sqrt(1f - u1), s2 = Mathf.Sqrt(u1);
				return new Quaternion(s1 * Mathf.Sin(a), s1 * Mathf.Cos(a), s2 * Mathf.Sin(b), s2 * Mathf.Cos(b));
			}
		}
	}
}
