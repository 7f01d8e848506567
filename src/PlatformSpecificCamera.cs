/*
 * On start, always applies the Android camera setup, whatever the platform.
 */
using UnityEngine;

public class PlatformSpecificCamera : MonoBehaviour
{
    public Transform parentForAndroid;
    public Transform parentForEditor;

    public GameObject activeRootForAndroid;
    public GameObject activeRootForEditor;

    public float cameraHeight;

    private void Start()
    {
        // Hides the editor-only hierarchy.
        activeRootForEditor.SetActive(false);
        base.transform.parent = parentForAndroid;
        // Requires a MouseLook component on this object; it is turned off.
        base.GetComponent<MouseLook>().enabled = false;
        // Sets local coordinates after reparenting, so the camera sits cameraHeight above the
        // Android parent's origin.
        base.transform.localPosition = new Vector3(0f, cameraHeight, 0f);
        base.transform.localRotation = Quaternion.identity;
    }

    private void Update()
    {
    }
}
