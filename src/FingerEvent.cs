using UnityEngine;

/// <summary>
/// This wrapper class fires events raised by the FingerGestures singleton instance
/// </summary>
public class FingerEvent
{
    string name = string.Empty;

    /// <summary>
    /// The public setters are internal, so code outside this assembly can only read these fields.
    /// </summary>
    FingerEventDetector detector;

    FingerGestures.Finger finger;
    RaycastHit hit = new RaycastHit();
    GameObject selection;

    public string Name
    {
        get { return name; }
        internal set { name = value; }
    }

    /// <summary>
    /// Reference to the source FingerEventDetector component
    /// </summary>
    public FingerEventDetector Detector
    {
        get { return detector; }
        internal set { detector = value; }
    }

    /// <summary>
    /// The source finger of the event
    /// </summary>
    public FingerGestures.Finger Finger
    {
        get { return finger; }
        internal set { finger = value; }
    }

    /// <summary>
    /// Position of the finger
    /// </summary>
    public virtual Vector2 Position
    {
        get { return finger.Position; }
        // Setting always throws, because the position is read from the finger; only a subclass
        // overriding Position can behave differently.
        internal set { throw new System.NotSupportedException("Setting position is not supported on " + GetType()); }
    }

    /// <summary>
    /// RaycastHit info from finger position (if it hits anything)
    /// </summary>
    public RaycastHit Hit
    {
        get { return hit; }
        internal set { hit = value; }
    }

    /// <summary>
    /// GameObject (if any) that the finger position hit
    /// </summary>
    public GameObject Selection
    {
        get { return selection; }
        internal set { selection = value; }
    }
}
