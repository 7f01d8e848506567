/*
 * Reports whether its GameObject sits inside the RailCam's viewable window and how long it has
 * stayed on the current side. Reset samples the starting state. Update tracks changes each frame
 * and counts the object as seen only after half a second in view.
 */
using UnityEngine;

// Tracks whether the object it is attached to lies within the active RailCam's viewable range.
public class RailCamVisibilityTracker : MonoBehaviour 
{
    RailCam m_railCam;
    bool m_startedInNonVisibleRegion;
    bool m_hasBeenVisible;
    bool m_inNonVisibleRegion;
    float m_timeInCurrentRegion;

    public bool inNonVisibleRegion {get {return m_inNonVisibleRegion;}}
    public bool startedInNonVisibleRegion {get{return m_startedInNonVisibleRegion;}}
    public bool hasBeenVisible {get {return m_hasBeenVisible;}}
    public float timeInCurrentRegion {get {return m_timeInCurrentRegion;}}

    void Awake()
    {
        // Looked up once, so a RailCam activated later is never used. With none, the object counts
        // as visible and Update disables the tracker.
        m_railCam = RailCam.GetActiveInstance();
    }

	void Start () 
    {
        Reset();
	}

    public void Reset()
    {
        m_inNonVisibleRegion = false;
        m_startedInNonVisibleRegion = false;
        m_hasBeenVisible = true;
        m_timeInCurrentRegion = 0f;

        if(m_railCam)
        {
            m_inNonVisibleRegion = !m_railCam.IsWorldPositionViewable(transform.position);
            m_startedInNonVisibleRegion = m_inNonVisibleRegion;
            m_hasBeenVisible = !m_inNonVisibleRegion;
        }
    }

    void Update()
    {
        if(m_railCam == null)
        {
            enabled = false;
            return;
        }

        m_timeInCurrentRegion += TimingManager.gameDeltaTime;
        bool isInNonVisibleRegion = !m_railCam.IsWorldPositionViewable(transform.position);

        if(isInNonVisibleRegion != m_inNonVisibleRegion)
        {
            // Crossing the boundary restarts the timer, so it always measures unbroken time on one
            // side.
            m_timeInCurrentRegion = 0f;
            m_inNonVisibleRegion = isInNonVisibleRegion;
        }

        // Only more than 0.5 s of game time continuously in view sets this, so a brief pass
        // through the window does not count.
        if(!m_inNonVisibleRegion && !m_hasBeenVisible && m_timeInCurrentRegion > 0.5f)
        {
            m_hasBeenVisible = true;
        }
    }
}
