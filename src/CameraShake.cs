/*
 * Drives a 2D camera offset with a damped spring. TriggerShake adds a random, mostly upward
 * velocity impulse, scaled down with the source's distance from the camera. Update integrates the
 * spring only while active and stops once both offset and velocity are near zero. Callers read the
 * result through offsetPos and offsetVel. Awake registers the single static instance, and
 * EndOfScene_Destroy clears it.
 */
using System;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private bool m_active;
    private Vector2 m_offsetPos;
    private Vector2 m_offsetVel;

    public float m_dampingConstant = 5f;
    public float m_elasticConstant = 600f;

    public float m_impulseDotMin = 0.9f;
    public float m_falloffDist = 50f;
    public float m_falloffPower = 1f;

    private static CameraShake ms_instance = null;

    public CameraShake()
    {
        this.m_offsetPos = Vector2.zero;
        this.m_offsetVel = Vector2.zero;
    }

    public static CameraShake Get()
    {
        return ms_instance;
    }

    public Vector2 offsetPos
    {
        get
        {
            return m_offsetPos;
        }
    }

    public Vector2 offsetVel
    {
        get
        {
            return m_offsetVel;
        }
    }

    void Awake()
    {
        ms_instance = this;
    }

    public static void EndOfScene_Destroy()
    {
        ms_instance = null;
    }

    void Start()
    {

    }

    void Update()
    {
        if (m_active)
        {
            float actualStep = Time.deltaTime;
            float time = actualStep;
            // Splits the frame into steps of at most 1/60 s; a remainder at or below 0.0001 s is
            // dropped.
            while (time > 0.0001f)
            {
                float step = Mathf.Min(time, (1.0f / 60.0f));
                if (step > time)
                    step = time;

                time -= step;

                // Position advances with the velocity from before this step's force is applied.
                m_offsetPos += m_offsetVel * step;

                Vector2 elasticForce = m_offsetPos * -m_elasticConstant;
                Vector2 dampingForce = m_offsetVel * -m_dampingConstant;
                Vector2 force = elasticForce + dampingForce;

                m_offsetVel += force * step;

                // Both magnitudes must fall below 0.001 to stop; the tiny remaining offset is left
                // unchanged.
                if (m_offsetVel.sqrMagnitude < 0.000001f && m_offsetPos.sqrMagnitude < 0.000001f)
                {
                    m_active = false;
                }
            }
        }
    }

    public void TriggerShake(float shakeAmount, Vector3 sourceWorldPosition, bool useDistanceFalloff, float distanceFalloff = -1)
    {
        float falloffMult = 1.0f;
        if (useDistanceFalloff)
        {
            float usedFalloffDist = m_falloffDist;
            // Zero or negative distanceFalloff keeps m_falloffDist.
            if (distanceFalloff > 0)
            {
                usedFalloffDist = distanceFalloff;
            }
            float dist = Vector3.Distance(sourceWorldPosition, CameraManager.Instance.theCamera.transform.position);
            // Example: dist 25, falloff 50, power 1 gives 0.5; at or beyond the falloff distance
            // gives 0.
            falloffMult = Mathf.Pow(Mathf.Max(0, 1.0f - (dist / usedFalloffDist)), m_falloffPower);
        }

        Vector2 randomDir = UnityEngine.Random.insideUnitCircle.normalized;
        // Resamples until the direction's dot with up reaches m_impulseDotMin; a zero sample
        // normalizes to zero and is rejected.
        while (Vector2.Dot(randomDir, Vector2.up) < m_impulseDotMin)
        {
            randomDir = UnityEngine.Random.insideUnitCircle.normalized;
        }

        m_offsetVel += randomDir * shakeAmount * falloffMult;
        m_active = true;
    }
}
