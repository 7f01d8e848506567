/*
 * Holds inspector settings for a profiling session, with no behaviour of its own.
 */
using UnityEngine;

public class LiveProfiler : MonoBehaviour {
    public string SessionName;
    public int samplesPerSecond = 5;
    public bool EnableTrace = true;
    public bool SaveNewTrace = true;
    public bool Continuous;
    public float DelayStart; 
}
