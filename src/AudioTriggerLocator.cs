/*
 * A marker component whose transform gives AudioTrigger the point its sounds play from.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AudioTriggerLocator : MonoBehaviour
{
	private Color m_color;
	public bool m_showInEditor = true;
	
	public void Awake()
	{
		m_color = new Color(1f, 0.5f, 0f, 0.75f);
	}

	public void OnDrawGizmos()
	{
	}
}
