/*
 * Holds a speed curve and an optional flight-mode change for the rail section that registered
 * itself in m_railScene, and reports to that section whenever it fires. Awake takes the curve's
 * duration from its last key's time, so the default curve lasts 5 seconds. The blend-in time is
 * fixed at 0.2 seconds.
 */
using UnityEngine;

public class RailSpeedTrigger : WorldTrigger
{
    public AnimationCurve m_speedCurve = AnimationCurve.Linear(0f, 1f, 5f, 1f);

    public enum FlightMode
    {
        NoChange,
        Fly,
        Hover
    }
    public FlightMode m_newFlightMode;
    public float m_flightModeChangeDelay;

    [HideInInspector]
    public RailSceneBase m_railScene;
    private float m_speedCurveDuration;

    private float m_blendInTime = 0.2f;

    public float speedCurveDuration { get { return m_speedCurveDuration; } }
    public float blendInTime { get { return m_blendInTime; } }

    protected override void Awake()
    {
        m_color = Color.green;
        m_speedCurveDuration = m_speedCurve.keys[m_speedCurve.keys.Length - 1].time;

        base.Awake();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void Trigger()
    {
        base.Trigger();

        if (m_railScene)
        {
            m_railScene.SpeedTriggerActivated(this);
        }
    }
}
