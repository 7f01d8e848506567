/*
 * Hides a camera's output by rendering it into an offscreen texture the size of the screen, or
 * removes itself when hideUserInterface is false.
 */
using UnityEngine;

public class MakeGUICameraInvisible : MonoBehaviour {

	public bool hideUserInterface;
	private Camera cameraComponent;
	private RenderTexture hideRT;
	
	// Use this for initialization
	void Start () {
		if(!hideUserInterface) {
			Destroy (this);
			return;	
		}
		this.cameraComponent = this.GetComponent<Camera>();
		hideRT = new RenderTexture(Screen.width, Screen.height, 24);
		hideRT.Create();
		cameraComponent.targetTexture = hideRT;
	}
	
	
	void LateUpdate() {
		// Rebuilds the texture when it has been lost or the screen size has changed, detaching it
		// from the camera before destroying it.
		if (!hideRT.IsCreated() || hideRT.width != Screen.width || hideRT.height != Screen.height) {
			cameraComponent.targetTexture = null;
			Destroy(hideRT);
			hideRT = new RenderTexture(Screen.width, Screen.height, 24);
			hideRT.Create();
			cameraComponent.targetTexture = hideRT;			
		}
	}
	
	void OnDestroy() {
		if (hideRT != null) {
			if (cameraComponent != null && cameraComponent.targetTexture == hideRT) {
				cameraComponent.targetTexture = null;
			}
			Destroy(hideRT);
		}
	}
	
}
