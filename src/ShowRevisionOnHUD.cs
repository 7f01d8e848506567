using UnityEngine;
using UnityEngine.UI;

public class ShowRevisionOnHUD : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		// Label text is the prefix "SVN:" followed by Revision.Current.
		GetComponent<Text>().text = "SVN:" + Revision.Current;
		
	}
}
