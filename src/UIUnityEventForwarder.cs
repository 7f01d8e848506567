/*
 * Relays a click by sending an OnClick message to the receiver object, if one is set, without
 * requiring any script there to handle it.
 */
using UnityEngine;

public class UIUnityEventForwarder : MonoBehaviour
{
	
	public GameObject m_receiver;
	// Use this for initialization
	public void Awake()
	{
		
	}
	public void OnClick()
	{
		if (m_receiver!=null)
		{m_receiver.SendMessage("OnClick",null,SendMessageOptions.DontRequireReceiver);}
		
	}
}
