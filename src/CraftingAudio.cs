/*
 * Plays a looping sound for the current drawing type and sets its volume each frame from smoothed
 * stroke velocity. Callers start a stroke with BeginDrawing, feed velocity through UpdateDrawing
 * and finish with EndDrawing. Update reads the shared drawing flag and velocity to drive one
 * emitter kept across strokes.
 */
using UnityEngine;

public class CraftingAudio : MonoBehaviour
{
    //@default 0.25f
    public float m_endStrokeAudioFadeTime = 0.25f;

    //@default 0.01f
    public float m_speedSmoothBlending = 0.01f;
    public float m_speedSmoothBlending2 = 0.01f;

    public float m_startSpeedThreshold = 0.0f;

    #region ClipNames

    private const string kColouringClip1 = "crayon_line_1";
    private const string kColouringClip2 = "crayon_line_2";

    private const string kCuttingClip = "craft_cutting";

    private const string kChalkClip = "chalk_drawing";

    #endregion

    public enum DrawingType
    {
        Cutting,
        Chalk,
        Colouring,
    }

    public AnimationCurve m_velocityVolume;

    bool m_isDrawing;

    Vector2 m_currentVel;
    Vector2 m_slightlySmoothedVelocity;
    Vector2 m_verySmoothedVelocity;

    SoundEffectManager.Emitter m_emitter;
    DrawingType m_curType;

    public float m_velMetricMul = 0f;
    public float m_velMetricBias = 0f;

    /// <summary>
    /// Creates the emitter only when none exists, choosing the clip from m_curType; Cutting falls
    /// to the default case.
    /// </summary>
    void CheckEmitter()
    {
        if (m_emitter == null)
        {
            string clipName = string.Empty;

            switch (m_curType)
            {
                case DrawingType.Chalk:
                    clipName = kChalkClip;
                    break;

                case DrawingType.Colouring:
                    clipName = kColouringClip1;
                    break;

                default:
                    clipName = kCuttingClip;
                    break;
            }

            m_emitter = Singleton<SoundEffectManager>.Instance.PlayClip(clipName, 0f, true);
        }
    }

    public void BeginDrawing(DrawingType type)
    {
        // A new type needs a different clip, so the old loop is stopped and cleared for
        // CheckEmitter to replace; the same type reuses it.
        if (type != m_curType && m_emitter != null)
        {
            Singleton<SoundEffectManager>.Instance.StopClip(m_emitter, 0.1f);
            m_emitter = null;
        }

        // Cleared so smoothing does not carry velocity over from the previous stroke.
        m_currentVel = m_slightlySmoothedVelocity = m_verySmoothedVelocity = Vector2.zero;
        m_curType = type;

        m_isDrawing = true;

        CheckEmitter();

        // Starts silent; Update raises the volume once velocity arrives.
        m_emitter.volume = 0f;
        m_emitter.source.volume = 0f;
    }

    public void UpdateDrawing(Vector2 strokeVelocity)
    {
        m_currentVel = strokeVelocity;
        m_isDrawing = true;
    }

    public void EndDrawing()
    {
        // The emitter keeps looping; Update mutes it while not drawing.
        m_currentVel = Vector2.zero;
        m_isDrawing = false;
    }

    void Start()
    {
        CheckEmitter();
    }

    void Update()
    {
        if (m_emitter == null)
            return;

        if (!m_isDrawing)
        {
            m_emitter.source.volume = m_emitter.volume = 0f;
        }
        else
        {
            // Keeps a fraction b^dt of the old value whatever the frame rate: with b 0.01 and dt
            // 0.5, 0.1 of the old value is kept.
            m_slightlySmoothedVelocity = Vector2.Lerp(m_currentVel, m_slightlySmoothedVelocity, Mathf.Pow(m_speedSmoothBlending, Time.deltaTime));
            m_verySmoothedVelocity = Vector2.Lerp(m_currentVel, m_verySmoothedVelocity, Mathf.Pow(m_speedSmoothBlending2, Time.deltaTime));

            float speed = m_slightlySmoothedVelocity.magnitude;

            float dotSs_Vs = Vector2.Dot(m_slightlySmoothedVelocity, m_verySmoothedVelocity);

            // With m_velMetricMul at its default 0 this is just speed; speed 2, dot 3, bias 1 and
            // mul 0.5 give 4.
            float scalar = speed + (dotSs_Vs + m_velMetricBias) * m_velMetricMul;

            m_emitter.source.volume = m_emitter.volume = m_velocityVolume.Evaluate(scalar);
        }
    }

}
