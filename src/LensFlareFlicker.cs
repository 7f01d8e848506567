/*
 * Every frame, sets the attached lens flare's brightness to a random value between brightnessMin
 * and brightnessMax; with the equal defaults it stays steady at 1.
 */
using System;

public class LensFlareFlicker : UnityEngine.MonoBehaviour
{
	UnityEngine.LensFlare flare;

	public float brightnessMin = 1.0f;
	public float brightnessMax = 1.0f;

	void Start() {
		flare = GetComponent<UnityEngine.LensFlare>();
	}
	
	void Update() {
		flare.brightness = brightnessMin + UnityEngine.Random.value * (brightnessMax - brightnessMin);
	}
}
