using UnityEngine;

public class orbsanim : MonoBehaviour{


	// Use this for initialization
	public orbsanim(){
	}
	


	/// <summary>
	/// Hides the object, e.g. when called from an animation event at the end of a clip.
	/// </summary>
	public void Complete(){
		gameObject.SetActive(false);
	}
}
