/*
 * Caches the NavigationNode components of this object and its children in Awake; GetNodes returns
 * null before then.
 */
using UnityEngine;

public class NavigationNodeRoot : MonoBehaviour
{
	private NavigationNode[] m_nodes;	
	
	public NavigationNode[] GetNodes()
	{
		return m_nodes;
	}
	
	void Awake()
	{
		m_nodes = gameObject.GetComponentsInChildren<NavigationNode>();
	}
}
