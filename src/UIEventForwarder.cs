using UnityEngine;
using UnityEngine.EventSystems;

public class UIEventForwarder : MonoBehaviour
{
	
	/// <summary>
	/// Holds a receiver reference; there is no forwarding logic in this class.
	/// </summary>
	public GameObject m_receiver;
	// Use this for initialization
	public void Awake()
	{
		
	}
}
