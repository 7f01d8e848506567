/*
 * On start, writes the screen size and supported resolutions to a GUIText, then destroys that
 * component.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private GUIText fpsText;

    private string baseRes;
    private void Start()
    {
        fpsText = base.GetComponent<GUIText>();

        // For example, "St= 1280,720 : 2 : (800 x 600) (1280 x 720) ".
        baseRes = "St= " + Screen.width + "," + Screen.height + " : " + Screen.resolutions.Length + " : ";
        foreach (Resolution resolution in Screen.resolutions)
        {
            baseRes += "(" + resolution.width + " x " + resolution.height + ") ";
        }

        fpsText.text = baseRes;

        DestroyObject(fpsText);
    }

    private void Update()
    {
    }
}
