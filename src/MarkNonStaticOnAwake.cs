/*
 * On Awake, clears the static flag on this object and on every descendant, inactive ones included.
 */
using UnityEngine;

public class MarkNonStaticOnAwake : MonoBehaviour
{
	private void Awake()
	{
		Transform[] componentsInChild = GetComponentsInChildren<Transform>(true);
		foreach (Transform transform in componentsInChild)
		{
			transform.gameObject.isStatic = false;
		}
	}
}
