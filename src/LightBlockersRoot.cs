/*
 * Marker component with an empty Start; it carries no data or behavior.
 */
using UnityEngine;

public class LightBlockersRoot : MonoBehaviour
{
	private void Start()
	{
	}
}
