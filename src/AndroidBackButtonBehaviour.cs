/*
 * Keeps one persistent object that handles the Android back button, which Unity reports as the
 * Escape key. When a GauntletOverlay instance exists, the press toggles that overlay. Otherwise
 * the press sends the app to the background.
 */
using UnityEngine;

public class AndroidBackButtonBehaviour : MonoBehaviour 
{
    private void Start()
    {
        // Survives scene loads, so back-button handling continues after scene changes.
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
    }
	
	private void Update() 
	{
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GauntletOverlay instance = GauntletOverlay.instance;
            if (instance != null)
            {
                // The overlay toggles only when it reports it can pause or resume; otherwise the
                // press is ignored.
                if (instance.CanForcePause() || instance.CanForceResume())
                {
                    instance.ShowHide();
                }
            }
            else
            {
                // JNI lookup of the running activity; moveTaskToBack(true) backgrounds the app
                // without finishing it.
                AndroidJavaObject jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call<bool>("moveTaskToBack", new object[] { true });
            }
        }
	}
}
