/*
 * Deactivates its own GameObject whenever advanced particles are off, checking on Awake, Start and
 * each re-enable so any later reactivation is undone.
 */
using UnityEngine;

public class DisableObjForSlowDevices : MonoBehaviour
{
    void CheckAndDisable()
    {
        if (!QualityDetection.enableAdvancedParticles)
        {
            gameObject.SetActive(false);
        }
    }

    void Awake()
    {
        CheckAndDisable();
    }

    void Start()
    {
        CheckAndDisable();
    }
    void OnEnable()
    {
        CheckAndDisable();
    }
}
