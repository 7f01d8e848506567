/*
 * Each frame, renders the attached camera into a cubemap from 0.5 units short of where a forward
 * raycast hits, then restores the camera's original position.
 */
using UnityEngine;

public class RenderDynamicEnvCubeMap : MonoBehaviour {

	public Cubemap outputCubemap;
	private Camera myCamera;
	
	// Use this for initialization
	void Start () {
		myCamera = this.GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {

		Vector3 orgpos = transform.position;
		Vector3 newpos = orgpos;
		
		RaycastHit hit;
		if(Physics.Raycast(new Ray(orgpos,transform.forward),out hit))
			newpos = hit.point - (transform.forward * 0.5f);

		transform.position = newpos;
		myCamera.RenderToCubemap(outputCubemap);
		transform.position = orgpos;
	}
}
