/*
 * Holds one Text and two Buttons as public fields that Unity's inspector can assign; the class has
 * no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertBox : MonoBehaviour 
{
	public Text m_MainText;
	public Button m_OK;
	public Button m_Cancel;
}
