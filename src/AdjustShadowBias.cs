/*
 * Sets the attached Light's shadow bias at start, then swings it along a sine wave every frame.
 */
using UnityEngine;

public class AdjustShadowBias : MonoBehaviour
{
	Light light;
	float t;
	public float androidShadowBias = -0.7f;

	void Start()
	{
		light = GetComponent<Light>();
		light.shadowBias = androidShadowBias;
	}

	void Update()
	{
		t += Time.deltaTime * 2f;
		float bias = Mathf.Sin(t);
		light.shadowBias = bias;
	}
}
