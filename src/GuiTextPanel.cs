/*
 * Exposes a Hide method with an empty body, so calling it changes nothing.
 */
using UnityEngine;

public class GuiTextPanel : MonoBehaviour {
	public void Hide()
	{
		
	}
}
