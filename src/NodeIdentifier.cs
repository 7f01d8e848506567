using UnityEngine;

/// <summary>
/// Names a scene node so code can find it by id.
/// </summary>
public class NodeIdentifier : MonoBehaviour
{
	public string m_id;

	// Returns null when no active node has that id.
	public static NodeIdentifier Find(string id)
	{
		foreach (NodeIdentifier node in FindObjectsOfType<NodeIdentifier>())
		{
			if (node.m_id == id)
			{
				return node;
			}
		}
		return null;
	}
}
