/*
 * Estimates the object's velocity each Update as the change in position since the previous frame
 * divided by TimingManager.gameDeltaTime. When that delta is 0.001 or less, the last velocity is
 * kept. Start seeds the last position so the first frame measures no jump.
 */
using UnityEngine;

public class VelocityTracker : MonoBehaviour
{
    void Start()
    {
        m_lastPos = transform.position;
        m_velocity = new Vector3(0.0f, 0.0f, 0.0f);
    }

    void Update()
    {
        Vector3 newPos = transform.position;
        if (TimingManager.gameDeltaTime > 0.001f)
        {
            m_velocity = (newPos - m_lastPos) / TimingManager.gameDeltaTime;
        }
       
        m_lastPos = newPos;
    }

    // Last position of the object
    private Vector3 m_lastPos;

    Vector3 m_velocity;
    public Vector3 velocity
    {
        get
        {
            return m_velocity;
        }
    }
}
