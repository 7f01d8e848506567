/*
 * Resizes this Text's font once at start by screen height over 700, times 1.33 above a 1.7 aspect
 * ratio when m_WidescreenIncrease is set. For example, size 20 at 1080 pixels high truncates to
 * 30, or to 41 with the widescreen boost.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaxtScale : MonoBehaviour
{
	public bool m_WidescreenIncrease = false;
	private int m_nIinitialSize;
	private Text m_TextControl;
	
	private void Start()
	{
		float fAspect = (float)Screen.width / (float)Screen.height;

		m_TextControl = this.gameObject.GetComponent<Text>();
		
		if(m_TextControl != null)
		{
			float fScale = (Screen.height / 700.0f);

			m_nIinitialSize = m_TextControl.fontSize;
			
			if(m_WidescreenIncrease && fAspect > 1.7f)
			{
				fScale *= 1.33f;
			}
			
			m_TextControl.fontSize = (int)((float)m_nIinitialSize * fScale);
		}
	}
}
