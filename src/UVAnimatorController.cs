/*
 * Animates a UVAnimator's UV offset and scale, with one channel per axis. Each channel either
 * plays its own curve on a timer or follows the normalized time of an Animator's current state.
 * LateUpdate computes all four channels, pushes them to the UVAnimator, then advances the timer by
 * TimingManager.gameDeltaTime. Awake caches each curve's keys so that the last key's time can
 * serve as the cycle length.
 */
using UnityEngine;

public class UVAnimatorController : MonoBehaviour {

    public UVAnimator m_uvAnimator;

    public AnimData m_uOffset;
    public AnimData m_vOffset;
    public AnimData m_uScale;
    public AnimData m_vScale;

    private float m_timer;

    /// <summary>
    /// Cached once in Awake. Only the last key's time is read, as the curve's cycle length.
    /// </summary>
    private Keyframe[] m_uOffsetKeys;
    private Keyframe[] m_vOffsetKeys;
    private Keyframe[] m_uScaleKeys;
    private Keyframe[] m_vScaleKeys;

    /// <summary>
    /// When true, re-enabling the component restarts every Curve-mode channel from time 0; AnimSync
    /// channels do not use the timer.
    /// </summary>
    public bool m_resetOnEnable = true;

    [System.Serializable]
    public class AnimData
    {
        public bool m_enabled;

        public enum Mode { Curve, AnimSync }

        public Mode m_mode;

        public Animator m_anim;
        /// <summary>
        /// The default curve rises from 0 to 1 over 5 seconds, so its cycle length is 5.
        /// </summary>
        public AnimationCurve m_curve = AnimationCurve.Linear(0, 0, 5, 1);
        public WrapMode m_curveRepeatMode = WrapMode.Loop;
        public float m_speedMultiplier = 1.0f;
    }

    void Awake()
    {
        if (m_uvAnimator == null)
        {
            m_uvAnimator = GetComponent<UVAnimator>();
        }

        m_uOffsetKeys = m_uOffset.m_curve.keys;
        m_vOffsetKeys = m_vOffset.m_curve.keys;
        m_uScaleKeys = m_uScale.m_curve.keys;
        m_vScaleKeys = m_vScale.m_curve.keys;
    }

    void OnEnable()
    {
        if( m_resetOnEnable )
        {
            m_timer = 0.0f;
        }
    }

    void LateUpdate()
    {
        // UI animation needs constant time because all the menus are deltaTime = 0
        // Updating on LateUpdate so we use correct animation state (since spring animation
        // that drives many of these animations takes a few game frames to start)

        if (m_uvAnimator)
        {
            Vector2 offset = Vector2.zero;
            Vector2 scale = Vector2.one;

            // Disabled channels return 0 for offsets and 1 for scales, which leave the texture
            // unshifted and unscaled.
            offset.x = CalcAnimData(m_uOffset, m_uOffsetKeys, 0.0f);
            offset.y = CalcAnimData(m_vOffset, m_vOffsetKeys, 0.0f);
            scale.x = CalcAnimData(m_uScale, m_uScaleKeys, 1.0f);
            scale.y = CalcAnimData(m_vScale, m_vScaleKeys, 1.0f);

            m_uvAnimator.uvOffset = offset;
            m_uvAnimator.uvScale = scale;
        }

        // The timer advances after sampling, so the first frame after a reset samples time 0.
        m_timer += TimingManager.gameDeltaTime;
    }

    /// <summary>
    /// Returns defaultValue when the channel is disabled or its mode has nothing to read, meaning a
    /// null curve in Curve mode or no Animator in AnimSync.
    /// </summary>
    private float CalcAnimData(AnimData animData, Keyframe[] keys, float defaultValue)
    {
        float returnValue = defaultValue;

        if (animData.m_enabled)
        {

            if (animData.m_mode == AnimData.Mode.Curve && animData.m_curve != null)
            {
                float animTime = 0.0f;

                // The last key's time is the cycle length; with no keys it stays 0.
                if (keys.Length > 0)
                {
                    animTime = keys[keys.Length - 1].time;
                }

                // repeat cycle based on curve time and repeat mode
                float curveTween = SplineHelpers.WrapValue(m_timer * animData.m_speedMultiplier, 0, animTime, animData.m_curveRepeatMode);

                // sample curve
                returnValue = animData.m_curve.Evaluate(curveTween);
            }
            else if (animData.m_mode == AnimData.Mode.AnimSync && animData.m_anim)
            {
                Animator anim = animData.m_anim;
                AnimatorStateInfo animState = anim.GetCurrentAnimatorStateInfo(0);

                // When the current state on layer 0 reports no length, the state being
                // transitioned to is read instead.
                if (animState.length <= 0.0f)
                {
                    animState = anim.GetNextAnimatorStateInfo(0);
                }

                // total anim time
                float animTime = 0.0f;

                // For example, a last key at 5, a normalized time of 0.5 and a speed of 1 give a
                // curve time of 2.5. Normalized times past 1 on a repeating state run past the
                // curve's end, and the wrap mode handles them.
                if( keys.Length > 0 )
                {
                    animTime = keys[ keys.Length-1 ].time;
                }

                // anim time in nomralized time
                float normalizedAnimTime = animState.normalizedTime;

                // anim time in curve time
                float curveTimeRaw = normalizedAnimTime * animTime * animData.m_speedMultiplier;

                // repeat cycle based on curve time and repeat mode
                float curveTween = SplineHelpers.WrapValue(curveTimeRaw, 0, animTime, animData.m_curveRepeatMode);
                
                // sample curve
                returnValue = animData.m_curve.Evaluate(curveTween);
            }
        }

        return returnValue;
    }
}
