/*
 * Chooses a camera from the target's position, which defaults to the hero. Awake collects each
 * entry's trigger boxes once. GetCamera returns the camera of the highest-priority entry that has
 * a box containing the target, or the first entry's camera if no box contains it.
 */
using UnityEngine;

public class ExteriorCameraSelector : MonoBehaviour {
	
	[System.Serializable]
	public class CameraInfo {
		public CameraBase m_camera;
		public GameObject m_triggerBoxes;
		public int m_priority;
		[System.NonSerialized]
		public BoxCollider[] m_triggerColliders;
	}
	public CameraInfo[] m_cameraInfo;
	public Transform m_target;
	
	void Awake() {
		foreach (CameraInfo cam in m_cameraInfo) {
			cam.m_triggerColliders = cam.m_triggerBoxes.GetComponentsInChildren<BoxCollider>(true);
		}
	}
	
	void Start() {
        if (m_target == null)
            m_target = Singleton<TheGame>.Instance.hero.transform;
	}
	
	public CameraBase GetCamera() {
		if (m_target==null) {
			return m_cameraInfo[0].m_camera;
		}
		Vector3 theGoPos = m_target.position;
		CameraBase retCam = m_cameraInfo[0].m_camera;
		int camPriority = int.MinValue;
		foreach (CameraInfo cam in m_cameraInfo) {
			// Entries with equal priority are still tested, so among ties the later one in the
			// array wins.
			if (cam.m_priority < camPriority) {
				continue;
			}
			bool gameObjInsideCamBounds = false;
			foreach (BoxCollider box in cam.m_triggerColliders) {
				Vector3 v = box.transform.InverseTransformPoint(theGoPos);
				v -= box.center;
				// Doubling the local offset lets it be compared with the full box size: the point
				// is inside when each doubled component is smaller in magnitude than the size on
				// that axis.
				v *= 2;
				Vector3 vs = Vector3.Scale(v, v) - Vector3.Scale(box.size, box.size);
				if (vs.x<0 && vs.y<0 && vs.z<0) {
					gameObjInsideCamBounds = true;
					break;
				}
			}
			if (gameObjInsideCamBounds) {
				retCam = cam.m_camera;
				camPriority = cam.m_priority;
			}
		}
		return retCam;
	}
}
