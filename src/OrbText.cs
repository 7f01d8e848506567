/*
 * Lazily found singleton that holds a Text. If m_Text is unassigned, Instance fills it from the
 * Text component on the same object. OnDestroy clears the cache so a new instance is looked up.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrbText : MonoBehaviour {
	
	static OrbText m_instance;
	
	public Text m_Text;
	
	public static OrbText Instance
	{
		get {
			if (m_instance == null)
			{
				m_instance = GameObject.FindObjectOfType (typeof (OrbText)) as OrbText;
			}
			
			if (m_instance && m_instance.m_Text == null )
			{
				m_instance.m_Text = m_instance.gameObject.GetComponent<Text>();
			}
			
			return m_instance;	
		}
	}
	
	
	
	
	

	
	void OnDestroy()
	{
		m_instance = null;
	}
}
