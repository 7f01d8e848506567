/*
 * Copies world position and rotation, then rescales dst so its world-scale magnitude matches
 * src's.
 */
using UnityEngine;

public static class TransformExtension
{
	public static void CopyFrom(this Transform dst, Transform src)
	{
		dst.position = src.position;
		dst.rotation = src.rotation;
		dst.localScale *= (src.lossyScale.magnitude / dst.lossyScale.magnitude);
	}
}
