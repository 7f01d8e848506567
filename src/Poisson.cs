using Random = UnityEngine.Random;

public static class Poisson
{
	// Counts unit-rate exponential arrivals before time mean.
	public static int GetPoisson(float mean)
	{
		int count = 0;
		double time = -System.Math.Log(1.0 - Random.value);
		while (time < mean)
		{
			count++;
			time -= System.Math.Log(1.0 - Random.value);
		}
		return count;
	}
}
