using UnityEngine;

public class MouseLookToggle : MonoBehaviour
{
    Component[] mouseLook;

    // Use this for initialization
    void Start()
    {
        // Collected once at Start, so MouseLook components added later are not toggled.
        mouseLook = GetComponentsInChildren(typeof(MouseLook));
    }

    // Update is called once per frame
    void Update()
    {
        // Each component flips on its own, so ones that were disabled become enabled.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            foreach (MouseLook mouseLookComponent in mouseLook)
                mouseLookComponent.enabled = !mouseLookComponent.enabled;
        }
    }
}
