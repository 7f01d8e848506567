using UnityEngine;

public class WriteLightParams : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
        // Publishes this transform's forward direction globally each frame, so rotating it moves
        // the light for every shader reading the global.
        Shader.SetGlobalVector("PWC_LightDir", this.transform.forward);
	}
}
