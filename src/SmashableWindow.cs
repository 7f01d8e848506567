using UnityEngine;

/// <summary>
/// A breakable window; WindowSmashManager throws one glass fragment from each shatter point and
/// then deactivates the window.
/// </summary>
public class SmashableWindow : MonoBehaviour
{
	// In the window's local space.
	public Vector3[] shatterFragmentPoints = new Vector3[0];

	public bool isSmashed
	{
		get { return !gameObject.activeSelf; }
	}
}
