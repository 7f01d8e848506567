/*
 * Marker component with an empty Start and Update; it carries no data.
 */
using UnityEngine;

public class PVSTagObjectRemoved : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
