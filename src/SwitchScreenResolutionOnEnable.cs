using UnityEngine;

public class SwitchScreenResolutionOnEnable : MonoBehaviour
{
    public int m_width = 1920;
    public int m_height = 1080;

    int m_previousWidth = 1920;
    int m_previousHeight = 1080;

    /// <summary>
    /// Enabling switches to the configured resolution, and disabling goes back to the size saved
    /// here. It always sets fullscreen.
    /// </summary>
    void OnEnable()
    {
        m_previousWidth = Screen.width;
        m_previousHeight = Screen.height;

        Screen.SetResolution(m_width, m_height, true);
    }

    void OnDisable()
    {
        Screen.SetResolution(m_previousWidth, m_previousHeight, true);
    }
}
