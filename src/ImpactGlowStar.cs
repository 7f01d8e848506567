/*
 * Scales a spawned glow along an animation curve over game time, with a random spin about its
 * forward axis. It destroys itself once time passes the curve's last key.
 */
using UnityEngine;

public class ImpactGlowStar : MonoBehaviour {
    public AnimationCurve m_scaleCurve;
    float m_time;
    public float m_curveDurationMultiplier = 1f;
    public float m_scaleMultiplier = 1f;
	// Use this for initialization
	void Start () {
        float angle = UnityEngine.Random.Range(0f, 360f);
        gameObject.transform.localRotation = Quaternion.AngleAxis(-180f, gameObject.transform.up) * Quaternion.AngleAxis(angle, gameObject.transform.forward);
	}
	
	// Update is called once per frame
	void Update () {
        // With no curve or no keys the end time stays 0, so the first frame that advances time
        // destroys the object.
        float keyLength = 0f;
        if (m_scaleCurve != null && m_scaleCurve.keys.Length > 0)
        {
            keyLength = m_scaleCurve.keys[m_scaleCurve.keys.Length - 1].time;
        }
        m_time += TimingManager.gameDeltaTime * m_curveDurationMultiplier;
        if (m_time > keyLength)
        {
            Destroy(gameObject);
            return;
        }
        float scale = m_scaleCurve.Evaluate(m_time) * m_scaleMultiplier;
        gameObject.transform.localScale = new Vector3(scale, scale, scale);
	}
}
