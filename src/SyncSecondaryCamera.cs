/*
 * Each frame copies the source camera's field of view and, when syncClipPlanes is set, its near
 * and far planes onto this GameObject's Camera, which is fetched once in Start.
 */
using UnityEngine;

public class SyncSecondaryCamera : MonoBehaviour
{
    public Camera sourceCamera;
    private Camera myCamera;
    public bool syncClipPlanes = true;

    // Use this for initialization
    void Start()
    {
        myCamera = gameObject.GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        myCamera.fieldOfView = sourceCamera.fieldOfView;
        if (syncClipPlanes)
        {
            myCamera.nearClipPlane = sourceCamera.nearClipPlane;
            myCamera.farClipPlane = sourceCamera.farClipPlane;
        }
    }
}
