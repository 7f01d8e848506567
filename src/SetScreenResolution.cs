using UnityEngine;

public class SetScreenResolution : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		// Survives scene loads.
		DontDestroyOnLoad(this);
	}
}
