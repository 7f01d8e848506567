/*
 * At start, writes the fixed vector (0,0,0,5) to _ClipPlane on the per-renderer materials of every
 * child SkinnedMeshRenderer, inactive ones included.
 */
using ArabicSupport;


using UnityEngine;

public class FixSuitClipPlane : MonoBehaviour
{

	// Use this for initialization
	void Start() {
		Vector4 clipPlane = new Vector4(0,0,0,5.0f);
		SkinnedMeshRenderer[] rends = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach(SkinnedMeshRenderer rend in rends) {
			Material[] mats = rend.materials;
			foreach(Material mat in mats) {
				mat.SetVector("_ClipPlane",clipPlane);
				
			}
		}
	}
}
