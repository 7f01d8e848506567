/*
 * Button handlers for a dialog: each hides the dialog's game object and then, if the main camera
 * carries a GooglePlayStore component, asks it to retry, fetch the OBB or download the OBB.
 */
using UnityEngine;

public class DialogHandler : MonoBehaviour {
	
	public void OnOK()
	{
		GooglePlayStore googlePlayStore = Camera.main.GetComponent<GooglePlayStore>();

		this.gameObject.SetActive(false);

		if (googlePlayStore != null)
		{
			googlePlayStore.Retry();
		}
	}
	public void FetchOBB(){
		GooglePlayStore googlePlayStore = Camera.main.GetComponent<GooglePlayStore>();
		
		this.gameObject.SetActive(false);
		if (googlePlayStore != null) {
			googlePlayStore.FetchOBB ();
		}
	}
	public void DownloadOBB(){
		GooglePlayStore googlePlayStore = Camera.main.GetComponent<GooglePlayStore>();
		
		this.gameObject.SetActive(false);
		if (googlePlayStore != null) {
			googlePlayStore.DownloadOBB ();
		}
	}
}
