/*
 * Keeps an ice chunk in place for a random 5 to 9 seconds of game time, then melts it away. When
 * that time runs out, its collider is turned off and its rigidbody is made kinematic, so it stops
 * colliding and falling. It then shrinks and sinks over m_meltTime seconds and is destroyed.
 */
using UnityEngine;

public class IceChunk : MonoBehaviour {
    private float m_life;
    private float m_scaleElapsed;
    private float m_meltTime = 4f;
    private Collider m_collider;
    private Rigidbody m_rigidBody;

    void Start()
    {
        m_life = Random.Range(5f, 9f);
        m_scaleElapsed = 0f;
        m_collider = GetComponent<Collider>();
        m_rigidBody = GetComponent<Rigidbody>();
    }

    void Update() {
        if (m_life > 0f)
        {
            m_life -= TimingManager.gameDeltaTime;
            // This runs only on the frame the life crosses zero, so the physics parts are turned
            // off once.
            if (m_life <= 0f)
            {
                if (m_collider)
                {
                    m_collider.enabled = false;
                }
                if (m_rigidBody)
                {
                    m_rigidBody.isKinematic = true;
                }
            }
        }

        if (m_life <= 0f)
        {
            m_scaleElapsed += TimingManager.gameDeltaTime;
            if (m_scaleElapsed > m_meltTime)
            {
                Object.Destroy(gameObject);
            }
            else
            {
                float scaleMult = m_scaleElapsed / m_meltTime;
                // The falloff is quadratic, so shrinking speeds up near the end. Halfway through a
                // 4 s melt, 0.5 squared is 0.25, which gives a scale of 0.75.
                scaleMult = 1f - (scaleMult * scaleMult);
                transform.localScale = new Vector3(scaleMult, scaleMult, scaleMult);
                Vector3 pos = transform.position;
                pos.y -= TimingManager.gameDeltaTime * (1f - scaleMult) * 0.33f;
                transform.position = pos;
            }
        }
    }
}
