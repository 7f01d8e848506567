/*
 * Button handler that forwards to MiniHUD.ShowItems, but only while this object is active in the
 * hierarchy.
 */
using UnityEngine;

public class MiniHUDbutton : MonoBehaviour 
{
	public void ShowCurrentItems()
	{
		if(gameObject.activeInHierarchy)
		{
			MiniHUD.Instance.ShowItems();
		}
	}
}
