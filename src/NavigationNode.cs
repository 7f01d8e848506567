/*
 * Holds one point of a navigation graph whose outgoing links are each tagged with a swipe
 * direction. Counting, indexing and random picks skip links with no node, while the left and right
 * lookups return the first link with a matching direction even when its node is null.
 */
using UnityEngine;

public class NavigationNode : MonoBehaviour
{
	[System.Serializable]
	public class Connection
	{
		public FingerGestures.SwipeDirection m_swipeDirection;
		public NavigationNode m_node;
	}
	
	[SerializeField]
	public Connection[] m_connections;
	
	[SerializeField]
	public bool m_isCoverNode = false;

	[SerializeField]
	public bool m_active = true;

	public int NumConnections()
	{
		int count = 0;
		for (int n = 0; n < m_connections.Length; n++)
		{
			if (m_connections[n].m_node != null)
				count++;
		}
		
		return count;
	}
	
	/// <summary>
	/// Counts down only over links that have a node, so with links [null, A, B] an index of 1
	/// returns B; an index past the last filled link returns null.
	/// </summary>
	public NavigationNode GetConnectionNode( int node )
	{
		for (int n = 0; n < m_connections.Length; n++)
		{
			if (m_connections[n].m_node != null)
			{
				node--;
				if (node < 0)
					return m_connections[n].m_node;
			}
		}
		
		return null;
	}
	
	public NavigationNode GetRandomConnection()
	{
		int numConnections = NumConnections();
		if (numConnections == 0)
			return null;
		
		// The integer Random.Range excludes its upper bound, so the index stays within the filled
		// links.
		return GetConnectionNode(Random.Range(0, numConnections));
	}
	
	public NavigationNode GetNodeToLeft()
	{
		for (int n = 0; n < m_connections.Length; n++)
		{
			if (m_connections[n].m_swipeDirection == FingerGestures.SwipeDirection.Left)
				return m_connections[n].m_node;
		}
		
		return null;
	}
	
	public NavigationNode GetNodeToRight()
	{
		for (int n = 0; n < m_connections.Length; n++)
		{
			if (m_connections[n].m_swipeDirection == FingerGestures.SwipeDirection.Right)
				return m_connections[n].m_node;
		}
		
		return null;
	}

	/// <summary>
	/// Draws a translucent green sphere so each node is visible in the scene view.
	/// </summary>
	void OnDrawGizmos()
	{
		Color indicatorColor = Color.green;
		indicatorColor.a = 0.7f;
		Gizmos.color = indicatorColor;
		Gizmos.DrawSphere(transform.position, 0.3f);
	}
}
