/*
 * Tracks a logical animation State per Animator layer, blends the layer weights over time, and
 * sets the Animator's playback speed. Awake allocates the per-layer arrays and Start calls Reset
 * to fill them, so Reset relies on Awake having run. On each Update, pending layer-weight blends
 * advance first. Then the animator's transition name hashes are read once per frame and matched to
 * State values by precomputed name hashes, which raises OnStateChanged and stores the new state.
 * Last, the playback speed becomes the external multiplier times either the animator's "AnimSpeed"
 * parameter or a fade driven by animation events.
 */
using UnityEngine;
using System.Globalization;

[RequireComponent(typeof(Animator))]

public class AnimState : MonoBehaviour
{
    [System.Serializable]
    public enum State
    {
        Idle,
        Running,
        Jumping,
        Rolling,
        Cover,
        Peeping,
        Shot,
        ThrowAim,
        Throwing,
        GunAim,
        Shooting,
        MeleeAttack,
        MeleeBlock,
        MeleeParry,
        MeleeHit,
        MeleeRecoil,
        MeleeStunned,
        Dashing,
        FlyingTakeoff,
        Flying,
        FlyingGunAim,
        FlyingShooting,
        FlyingEvading,
        FlyingLanding,
        Dead,
        MeleeNone,
        Flying_EndSequence
    }

    [System.Serializable]
    public enum Layer
    {
        Main,
        LeftUpperOverride,
        RightUpperOverride,
        NumLayers
    }
    [System.Serializable]
    public enum IdlePose
    {
        Normal,
        ProjectileCombat,
        Treehouse,
    }

    /// <summary>
    /// Inspector-set starting state for each layer, copied into m_state by Reset for as many
    /// entries as both arrays hold.
    /// </summary>
    public State[] m_defaultLayerStates = new State[(int)Layer.NumLayers];

    /// <summary>
    /// Current logical state per layer, indexed by (int)Layer; HandleAnimLayerStateChange updates
    /// it from animator transitions and ForceLayerState overwrites it directly.
    /// </summary>
    private State[] m_state = new State[(int)Layer.NumLayers];
    private Animator m_anim;
    private AnimatorStateInfo[] m_info;
    private AnimatorTransitionInfo[] m_transitionInfo;
    /// <summary>
    /// Per-layer flag set by CheckForStateTransition, only valid for the frame stored in
    /// m_lastCheckedFrame.
    /// </summary>
    private bool[] m_changedThisFrame;
    private int m_lastCheckedFrame = -1;

    /// <summary>
    /// Blend bookkeeping per layer: Update interpolates from the start weight to the target weight
    /// over the duration, after the delay has counted down to zero.
    /// </summary>
    private float[] m_startLayerWeights;
    private float[] m_targetLayerWeights;
    private float[] m_layerBlendDurations;
    private float[] m_layerBlendDelays;
    private float[] m_layerBlendElapsed;
    /// <summary>
    /// External multiplier from SetAnimSpeed, multiplied into Animator.speed each Update.
    /// </summary>
    private float m_animSpeed = 1.0f;
    private IdlePose m_idlePose = IdlePose.Normal;

    public class StateChangedEventArgs
    {
        public Layer m_layer = Layer.Main;
        public State m_lastState = State.Idle;
        public State m_newState = State.Idle;
    }

    public delegate void StateChangedEventHandler(System.Object sender, StateChangedEventArgs e);
    public event StateChangedEventHandler OnStateChanged;

    [System.Serializable]
    private class AnimEventSpeedControl
    {
        public bool m_active = false;
        public bool m_disabling = false;
        public float m_fadeElapsed = 0.0f;
        public float m_animSpeed = 0.5f;
        public float m_fadeDuration = 0.1f;
    }

    private AnimEventSpeedControl m_animEventSpeedControl = new AnimEventSpeedControl();

    /// <summary>
    /// Must stay in the same order as the State enum, because m_stateNameHashes is indexed by
    /// (int)State when transition hashes are matched.
    /// </summary>
    private static string[] m_stateNames = new string[]
    {
        "Idle",
        "Running",
        "Jumping",
        "Rolling",
        "Cover",
        "Peeping",
        "Shot",
        "ThrowAim",
        "Throwing",
        "GunAim",
        "Shooting",
        "MeleeAttack",
        "MeleeBlock",
        "MeleeParry",
        "MeleeHit",
        "MeleeRecoil",
        "MeleeStunned",
        "Dashing",
        "FlyingTakeoff",
        "Flying",
        "FlyingGunAim",
        "FlyingShooting",
        "FlyingEvading",
        "FlyingLanding",
        "Dead",
        "MeleeNone",
        "Flying_EndSequence"
    };

    private static int[] m_stateNameHashes = null;

    /// <summary>
    /// Hashes every state name once so HandleAnimLayerStateChange can compare integers against
    /// AnimatorTransitionInfo.userNameHash.
    /// </summary>
    static AnimState()
    {
        m_stateNameHashes = new int[m_stateNames.Length];
        for (int stateIndex = 0; stateIndex < m_stateNames.Length; ++stateIndex)
        {
            m_stateNameHashes[stateIndex] = Animator.StringToHash(m_stateNames[stateIndex]);
        }
    }

    /// <summary>
    /// Per-layer state and transition info, refreshed at most once per frame by
    /// CheckForStateTransition; layers beyond the animator's layer count keep their last value.
    /// </summary>
    public AnimatorStateInfo[] info
    {
        get { return m_info; }
    }

    public AnimatorTransitionInfo[] transitionInfo
    {
        get { return m_transitionInfo; }
    }

    public IdlePose idlePose
    {
        get { return m_idlePose; }
        // The animator float "IdleType" receives the pose's enum index (Normal 0, ProjectileCombat
        // 1, Treehouse 2), but only while the animator is enabled and active; otherwise only the
        // field changes.
        set
        {
            m_idlePose = value;
            if (m_anim.enabled && m_anim.gameObject.activeInHierarchy)
            {
                m_anim.SetFloat("IdleType", (float)m_idlePose);
            }
        }
    }

    public State GetLayerState(Layer layer)
    {
        // Layer.NumLayers is not a real layer and reads as Idle instead of indexing past the
        // array.
        return (layer != Layer.NumLayers ? m_state[(int)layer] : State.Idle);
    }

    /// <summary>
    /// Sets the state without raising OnStateChanged; returns false only for Layer.NumLayers.
    /// </summary>
    public bool ForceLayerState(Layer layer, State state)
    {
        if (layer == Layer.NumLayers)
            return false;
        else
        {
            m_state[(int)layer] = state;
            return true;
        }
    }

    public void SetAnimSpeed(float animSpeed)
    {
        m_animSpeed = animSpeed;
    }

    public float GetAnimSpeed()
    {
        return m_animSpeed;
    }

    void Awake()
    {
        // Searches this object and its children, so the Animator may sit on a child even though
        // RequireComponent puts one on this object.
        m_anim = GetComponentInChildren<Animator>();
        if (m_anim == null)
        {
            Starship.LogError("AnimLayerState component requires an Animator");
        }

        int numLayers = (int)Layer.NumLayers;

        m_info = new AnimatorStateInfo[numLayers];
        m_transitionInfo = new AnimatorTransitionInfo[numLayers];
        m_changedThisFrame = new bool[numLayers];
        m_startLayerWeights = new float[numLayers];
        m_targetLayerWeights = new float[numLayers];
        m_layerBlendDurations = new float[numLayers];
        m_layerBlendDelays = new float[numLayers];
        m_layerBlendElapsed = new float[numLayers];
    }

    /// <summary>
    /// Also called from Start, so it uses the arrays allocated in Awake and touches m_anim for
    /// layer weights.
    /// </summary>
    void Reset()
    {
        int numLayers = (int)Layer.NumLayers;

        for (int layerIndex = 0; layerIndex < m_state.Length; ++layerIndex)
        {
            m_state[layerIndex] = State.Idle;
        }

        for (int layerIndex = 0; layerIndex < m_defaultLayerStates.Length; ++layerIndex)
        {
            if (layerIndex >= m_state.Length)
            {
                break;
            }
            m_state[layerIndex] = m_defaultLayerStates[layerIndex];
        }

        for (int layerIndex = 0; layerIndex < numLayers; ++layerIndex)
        {
            m_changedThisFrame[layerIndex] = false;
            // Elapsed equals duration, so Update sees no blend in progress until SetLayerWeight
            // starts one.
            m_layerBlendElapsed[layerIndex] = 0.05f;
            m_layerBlendDurations[layerIndex] = 0.05f;
            m_layerBlendDelays[layerIndex] = 0.0f;
            m_targetLayerWeights[layerIndex] = 0.0f;
            m_startLayerWeights[layerIndex] = 0.0f;
            // Only layers the animator actually has are zeroed; layer 0 is handled after the loop.
            if (layerIndex > 0 && layerIndex < m_anim.layerCount)
            {
                m_anim.SetLayerWeight(layerIndex, 0.0f);
            }
        }

        // base layer always has weight 1
        m_startLayerWeights[0] = 1.0f;
        m_targetLayerWeights[0] = 1.0f;
        m_anim.SetLayerWeight(0, 1.0f);
    }

    void Start()
    {
        Reset();
    }

    void Update()
    {
        if (m_anim == null)
        {
            return;
        }

        // update layer blends
        for (int layerIndex = 1; layerIndex < m_targetLayerWeights.Length; ++layerIndex)
        {
            if (layerIndex >= m_anim.layerCount)
            {
                break;
            }
            // While a delay remains the layer is skipped; when the delay expires in this frame, a
            // zero-duration blend snaps to its target and a timed blend starts at once below.
            if (m_layerBlendDelays[layerIndex] > 0.0f)
            {
                m_layerBlendDelays[layerIndex] -= TimingManager.gameDeltaTime;
                if (m_layerBlendDelays[layerIndex] <= 0.0f)
                {
                    m_layerBlendDelays[layerIndex] = 0.0f;
                    if (m_layerBlendDurations[layerIndex] <= 0.0f)
                    {
                        m_anim.SetLayerWeight(layerIndex, m_targetLayerWeights[layerIndex]);
                    }
                }
                else
                {
                    continue;
                }
            }

            // A zero-length blend never enters here, so there is no division by zero;
            // such weights are applied at once, or when the delay ends.
            if (m_layerBlendElapsed[layerIndex] < m_layerBlendDurations[layerIndex])
            {
                m_layerBlendElapsed[layerIndex] += TimingManager.gameDeltaTime;
                if (m_layerBlendElapsed[layerIndex] > m_layerBlendDurations[layerIndex])
                {
                    m_layerBlendElapsed[layerIndex] = m_layerBlendDurations[layerIndex];
                }
                // Example: start 0, target 1, duration 0.05, elapsed 0.02 gives fraction 0.4 and
                // weight 0.4.
                float fraction = m_layerBlendElapsed[layerIndex] / m_layerBlendDurations[layerIndex];
                float blendWeight = Mathf.Clamp01(Mathf.Lerp(m_startLayerWeights[layerIndex], m_targetLayerWeights[layerIndex], fraction));
                m_anim.SetLayerWeight(layerIndex, blendWeight);
            }
        }

        // Each layer is checked, but CheckForStateTransition polls the animator only on the first
        // call of a frame.
        for (int layerIndex = 0; layerIndex < (int)Layer.NumLayers; ++layerIndex)
        {
            Layer layer = (Layer)layerIndex;
            int transitionNameHash = 0;
            if (CheckForStateTransition(layer, out transitionNameHash))
            {
                HandleAnimLayerStateChange(layer, transitionNameHash);
            }
        }

        float animControlSpeed = 1.0f;
        // Fade-in example with duration 0.1 and multiplier 0.5: at 0.05 s interpolator is 0.5 and
        // speed is 1 - 0.5 + 0.25 = 0.75; when fading out, the interpolator is reversed, so the
        // speed climbs back to 1, and m_active clears once the fade completes.
        if (m_animEventSpeedControl.m_active == true)
        {
            m_animEventSpeedControl.m_fadeElapsed += TimingManager.gameDeltaTime;
            if (m_animEventSpeedControl.m_fadeElapsed > m_animEventSpeedControl.m_fadeDuration)
            {
                m_animEventSpeedControl.m_fadeElapsed = m_animEventSpeedControl.m_fadeDuration;
                if (m_animEventSpeedControl.m_disabling)
                {
                    m_animEventSpeedControl.m_active = false;
                }
            }
            float interpolator = m_animEventSpeedControl.m_fadeElapsed / m_animEventSpeedControl.m_fadeDuration;
            if (m_animEventSpeedControl.m_disabling)
            {
                interpolator = 1.0f - interpolator;
            }
            animControlSpeed = 1.0f - interpolator + (interpolator * m_animEventSpeedControl.m_animSpeed);
        }
        else
        {
            // The animator parameter is clamped to 0.01–5.
            animControlSpeed = Mathf.Clamp(m_anim.GetFloat("AnimSpeed"), 0.01f, 5.0f);
        }
        m_anim.speed = m_animSpeed * animControlSpeed;
    }

    /// <summary>
    /// Matching uses Contains, so the keyword may appear anywhere in the string, and
    /// "speed_mult_on" is tested first; strings with the wrong word count are ignored, and a
    /// non-numeric parameter makes float.Parse throw.
    /// </summary>
    public void OnAnimationEvent(string ev)
    {
        string initString = "speed_mult_on";
        string disableString = "speed_mult_off";

        if (ev.Contains(initString))
        {
            string[] words = ev.Split(' ');
            if (words.Length == 3)
            {
                // Params: "speed_mult_on" <fade-duration> <speed-mult>
                // "speed_mult_on 0.1 0.5" for instance will make Jalrano go half-speed over 0.1s
                float fadeDuration = Mathf.Max(0.001f, float.Parse(words[1], CultureInfo.InvariantCulture));
                float speedMult = Mathf.Clamp(float.Parse(words[2], CultureInfo.InvariantCulture), 0.0f, 4.0f);

                m_animEventSpeedControl.m_active = true;
                m_animEventSpeedControl.m_disabling = false;
                m_animEventSpeedControl.m_fadeDuration = fadeDuration;
                m_animEventSpeedControl.m_animSpeed = speedMult;
                m_animEventSpeedControl.m_fadeElapsed = 0.0f;
            }
        }
        else if (ev.Contains(disableString))
        {
            // An off event has no effect unless a speed fade is active.
            if (m_animEventSpeedControl.m_active == true)
            {
                string[] words = ev.Split(' ');
                if (words.Length == 2)
                {
                    // Params: "speed_mult_off" <fade-duration>
                    // "speed_mult_off 0.1" will make Jalrano go back to full speed over 0.1s
                    float fadeDuration = Mathf.Max(0.001f, float.Parse(words[1], CultureInfo.InvariantCulture));

                    // Restarts the fade timer so Update runs the interpolation in reverse from the
                    // configured multiplier toward 1.
                    m_animEventSpeedControl.m_disabling = true;
                    m_animEventSpeedControl.m_fadeDuration = fadeDuration;
                    m_animEventSpeedControl.m_fadeElapsed = 0.0f;
                }
            }
        }
    }

    /// <summary>
    /// Drops the event-driven speed at once, with no fade; the next Update uses the "AnimSpeed"
    /// parameter again.
    /// </summary>
    public void ResetSpeedControl()
    {
        m_animEventSpeedControl.m_active = false;
    }

    /// <summary>
    /// The transition's user name hash is compared against the state name hashes, so a transition
    /// takes effect only if it is named after a State; on no match the layer's state is left
    /// unchanged and a warning is logged.
    /// </summary>
    void HandleAnimLayerStateChange(Layer layer, int nameHash)
    {
        foreach (State state in System.Enum.GetValues(typeof(State)))
        {
            if (m_stateNameHashes[(int)state] == nameHash)
            {
                // Subscribers run before m_state is updated, so GetLayerState inside a handler
                // still returns the previous state.
                if (OnStateChanged != null)
                {
                    StateChangedEventArgs args = new StateChangedEventArgs();
                    args.m_layer = layer;
                    args.m_lastState = m_state[(int)layer];
                    args.m_newState = state;

                    OnStateChanged(this, args);
                }

                m_state[(int)layer] = state;
                return;
            }
        }

        Starship.LogWarning("HandleAnimLayerStateChange : unhandled transition hash " + nameHash + " for " + name + ", layer " + layer);
    }

    /// <summary>
    /// Returns false without an animator or when the layer index is not below the animator's layer
    /// count.
    /// </summary>
    bool SetLayerWeight(Layer layer, float weight, float blendTime, float delayTime = 0.0f)
    {
        int layerIndex = (int)layer;
        if (m_anim == null || layerIndex >= m_anim.layerCount)
        {
            return false;
        }

        // Starting from the live weight lets a new request interrupt a running blend without a
        // jump.
        m_startLayerWeights[layerIndex] = m_anim.GetLayerWeight(layerIndex);
        m_targetLayerWeights[layerIndex] = weight;
        m_layerBlendDurations[layerIndex] = blendTime;
        m_layerBlendDelays[layerIndex] = delayTime;
        m_layerBlendElapsed[layerIndex] = 0.0f;

        // With neither a blend time nor a delay the weight is set now; a zero blend time with a
        // delay is applied when the delay expires in Update.
        if (blendTime <= 0.0f && delayTime <= 0.0f)
        {
            m_anim.SetLayerWeight(layerIndex, weight);
        }

        return true;
    }

    public bool IsLayerEnabled(Layer layer)
    {
        int layerIndex = (int)layer;
        if (m_anim == null || layerIndex >= m_anim.layerCount)
        {
            return false;
        }
        // Reports the requested target, so a layer counts as enabled as soon as EnableLayer is
        // called, even during its delay or blend.
        return m_targetLayerWeights[layerIndex] > 0.0f;
    }

    public bool EnableLayer(Layer layer, float blendTime = 0.05f, float delayTime = 0.0f)
    {
        return SetLayerWeight(layer, 1.0f, blendTime, delayTime);
    }

    public bool DisableLayer(Layer layer, float blendTime = 0.05f, float delayTime = 0.0f)
    {
        return SetLayerWeight(layer, 0.0f, blendTime, delayTime);
    }

    /// <summary>
    /// On the first call of a frame, every layer's state and transition info is refreshed; later
    /// calls in the same frame reuse the cached flags.
    /// </summary>
    bool CheckForStateTransition(Layer layer, out int transitionNameHash)
    {
        if (m_anim == null || m_info == null)
        {
            transitionNameHash = 0;
            return false;
        }

        int frame = Time.frameCount;

        if (frame != m_lastCheckedFrame)
        {
            for (int i = 0; i < (int)Layer.NumLayers; ++i)
            {
                m_changedThisFrame[i] = false;

                if (i >= m_anim.layerCount)
                {
                    continue;
                }

                m_info[i] = m_anim.GetCurrentAnimatorStateInfo(i);
                AnimatorTransitionInfo transitionInfo = m_anim.GetAnimatorTransitionInfo(i);

                // A change is flagged only when the hash differs from the previous poll and is
                // non-zero, so a transition is reported once, on the first polled frame it
                // appears, and ending a transition is not reported.
                if (m_transitionInfo[i].userNameHash != transitionInfo.userNameHash &&
                    transitionInfo.userNameHash != 0)
                {
                    m_changedThisFrame[i] = true;
                }

                m_transitionInfo[i] = transitionInfo;
            }

            m_lastCheckedFrame = frame;
        }

        transitionNameHash = m_transitionInfo[(int)layer].userNameHash;
        return m_changedThisFrame[(int)layer];
    }
}
