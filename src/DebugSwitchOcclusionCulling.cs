/*
 * Starting a drag gesture toggles the camera's occlusion culling and the MyTonemap component
 * through four combinations, and shows the result in debugText.
 */
using UnityEngine;

public class DebugSwitchOcclusionCulling : MonoBehaviour {
	public GUIText debugText = null;
	
	bool occlusionCull = true;
	bool postProcess = true;
		
	void Start() {
        Screen.SetResolution(800, 480, true);
	}
	
	void OnDrag(DragGesture gesture) {
		
		// Switch between occ culling and tonemapper (for measuring comparison)
		
		if(gesture.Phase == ContinuousGesturePhase.Started){
			
			occlusionCull = !occlusionCull;
			// Post-processing flips only when culling turns back on, so the cycle from the
			// starting state is: off/on, on/off, off/off, on/on.
			if( occlusionCull ) postProcess = !postProcess;
			debugText.text = (occlusionCull) ? "Occl ON" : "Occl OFF" ;
			debugText.text +=  (postProcess) ? ", Post ON" : ", Post OFF" ;
			
			GetComponent<MyTonemap>().enabled = postProcess;
			GetComponent<Camera>().useOcclusionCulling = occlusionCull;
		}
		
	}
	
}
