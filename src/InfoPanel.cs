/*
 * Gives scene objects an instance method that hides the shared InfoBox and runs its close action.
 */
using UnityEngine;

public class InfoPanel : MonoBehaviour {

	public void HideInfoBox()
	{
		InfoBox.Instance.Hide();
	}

}
