/*
 * Gives scene objects an instance method that hides the shared InfoBox and runs its close action.
 */
using UnityEngine;

public class InfoBoxHide : MonoBehaviour {
	
	
	public void Hide()
	{
		InfoBox.Instance.Hide();
	}
}
