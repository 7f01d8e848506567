/*
 * Plays sound effects through a fixed pool of AudioSource emitters created in Awake, with clips
 * and mix parameters gathered from child SoundEffectBank and SoundEffectMix components into lookup
 * dictionaries. Awake must build the pool, then BuildData fills the dictionaries, then
 * BakeParameterReferences gives every clip a parameters object, which PlayClip reads without a
 * null check. PlayClip takes an emitter from GetEmitter, configures its source from the clip's
 * parameters and returns it, so the caller can later stop or fade it through StopClip. Each frame,
 * Update moves tracking emitters, scales pitch with the time scale and ramps down emitters in
 * release. ProcessAnimationAudioEvent turns a text event into a PlayRandomClip call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[Serializable]
public class SoundEffectManager : Singleton<SoundEffectManager>
{
    /// <summary>
    /// The setter clamps to 0..1 and only pushes the new value to playing sources when it moved by
    /// more than 0.01. For example, setting 1.5 stores 1, and going from 1 to 0.995 stores the
    /// value but leaves playing sources at their old volume.
    /// </summary>
    public float sfxVolume { get { return m_sfxVolume; } set { float old = m_sfxVolume; m_sfxVolume = Mathf.Clamp01(value); if (Mathf.Abs(m_sfxVolume - old) > 0.01f) { VolumeChanged(); }; } }

    public bool m_showMissingSoundErrors = false;
    public bool m_showTriggeredSounds = false;

    static Dictionary<string, int> gs;

    /// <summary>
    /// Flat array of every clip from every bank, including clips whose ID was rejected as a
    /// duplicate by the dictionary.
    /// </summary>
    SoundEffectBank.Clip[] m_audioClips = null;
    List<SoundEffectMix.Parameters> m_parameters = null;
    Dictionary<string, SoundEffectBank.Clip> m_clipDictionary = null;
    Dictionary<string, SoundEffectMix.Parameters> m_mixParamsDictionary = null;

    /// <summary>
    /// Replaced in Awake by the quality setting; every pool loop is bounded by this value.
    /// </summary>
    int m_poolSize = 48;
    /// <summary>
    /// Round-robin cursor; GetEmitter starts searching one slot past it, so consecutive plays
    /// spread across the pool.
    /// </summary>
    int m_lastPoolIndex = 0;
    [Serializable]
    public class Emitter
    {
        public AudioSource source = null;
        public Transform emitterTransform = null;
        public Transform trackingTransform = null;  // if null, the source stays at the point of emission
        public float volume;                        // a combination of mix parameters and softcode-controllable per-emitter volume
        public float releaseDuration = 0f;          // > 0 indicates that the sound will progressively lose volume over that amount of time
        public float releaseElapsed = 0f;   // how long since release started (used to calculate volume)
        public bool affectedByBulletTime;
        public float initialPitch;
        /// <summary>
        /// GetEmitter's first two passes skip locked emitters, but its last two passes ignore the
        /// flag. StopClip clears it.
        /// </summary>
        public bool isLocked = false;
        /// <summary>
        /// Set by PlayClip to the clip's baked parameters.
        /// </summary>
        public SoundEffectMix.Parameters parameters = null;
    };
    Emitter[] m_emitterPool = null;
    float m_sfxVolume = 1f;
    
    /// <summary>
    /// Returns null for an unknown ID. A null ID throws, because Dictionary does not accept null
    /// keys.
    /// </summary>
    SoundEffectBank.Clip FindClip(string clipId)
    {
        SoundEffectBank.Clip clip = null;
        m_clipDictionary.TryGetValue(clipId, out clip);
        return clip;
    }

    public void ReportPlayingSoundEffects()
    {
        for (int i = 0; i < m_poolSize; ++i)
        {
            if (m_emitterPool[i].source.isPlaying)
            {
                Starship.Log("SFX PLAYING : " + m_emitterPool[i].source.name + " (" + m_emitterPool[i].source.clip.name + ")");
            }
        }
    }

    /// <summary>
    /// Searches in four passes: first idle unlocked emitters, then, failing that, any non-looping
    /// emitter, even a playing or locked one, which PlayClip then stops. Each pass wraps around
    /// from the cursor.
    /// </summary>
    Emitter GetEmitter()
    {
        // With a pool of 4 and a cursor of 2, start is 3, so slot 3 is checked first and then
        // slots 0 to 2. When the cursor is the last slot, start equals the pool size and only the
        // wrap-around loops run.
        int start = m_lastPoolIndex + 1;

        // check from last stored for entry that is not locked and not playing
        for (int i = start; i < m_poolSize; ++i)
        {
            Emitter emitter = m_emitterPool[i];
            if (emitter.isLocked) { continue; }
            if (emitter.source.isPlaying) { continue; }

            m_lastPoolIndex = i;
            return emitter;
        }

        // check from beginning for entry that is not locked and not playing
        for (int i = 0; i < start; ++i)
        {
            Emitter emitter = m_emitterPool[i];
            if (emitter.isLocked) { continue; }
            if (emitter.source.isPlaying) { continue; }

            m_lastPoolIndex = i;
            return emitter;
        }

        // check from last stored for entry that is not looping
        for (int i = start; i < m_poolSize; ++i)
        {
            // Looping sounds are never stolen; a one-shot that is still playing is cut off
            // instead.
            if (m_emitterPool[i].source.loop) { continue; }

            m_lastPoolIndex = i;
            return m_emitterPool[i];
        }

        // check from beginning for entry that is not looping
        for (int i = 0; i < start; ++i)
        {
            if (m_emitterPool[i].source.loop) { continue; }

            m_lastPoolIndex = i;
            return m_emitterPool[i];
        }

        // Reached only when every emitter is looping, or the pool is empty. PlayClip then plays
        // nothing and returns null.
        return null;
    }

    private void Awake()
    {
        // A size of zero makes GetEmitter always return null, so no sound can play.
        m_poolSize = QualityDetection.numAudioVoices;

        m_emitterPool = new Emitter[m_poolSize];

        GameObject rootObject = new GameObject("audio_sources");
        rootObject.transform.parent = RuntimeObjects.GetRootObject().transform;
        rootObject.transform.position = Vector3.zero;
        rootObject.transform.rotation = Quaternion.identity;
        
        for (int i = 0; i < m_poolSize; ++i)
        {
            GameObject gameObject = new GameObject("audio source " + i);
            gameObject.transform.parent = rootObject.transform;

            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.name = "audio source " + i;
            // Sources stay silent until PlayClip configures and starts them.
            audioSource.playOnAwake = false;
            audioSource.loop = false;

            m_emitterPool[i] = new Emitter();
            m_emitterPool[i].source = audioSource;
            m_emitterPool[i].emitterTransform = gameObject.transform;
        }

        // BakeParameterReferences reads the dictionaries and clip array built here, so this order
        // is required.
        BuildData();
        BakeParameterReferences ();
    }

    /// <summary>
    /// Passing true to GetComponentsInChildren also picks up banks and mixes on inactive children.
    /// For duplicate IDs or names, the first entry wins; later ones raise an assert and are
    /// skipped.
    /// </summary>
    private void BuildData()
    {
        // Collect all sound effect clips in the banks
        SoundEffectBank [] banks = GetComponentsInChildren<SoundEffectBank>(true);
        SoundEffectMix [] mixes = GetComponentsInChildren<SoundEffectMix>(true);

        List<SoundEffectBank.Clip> clips = new List<SoundEffectBank.Clip>();
        foreach (SoundEffectBank bank in banks) { clips.AddRange(bank.m_audioClips); }
        m_audioClips = clips.ToArray();

        // Build dictionary of sound clips
        m_clipDictionary = new Dictionary<string, SoundEffectBank.Clip>(clips.Count);
        foreach (SoundEffectBank.Clip clip in clips)
        {
            if (m_clipDictionary.ContainsKey(clip.clipId))
            {
                Starship.Assert(false, "SoundEffectManager.BuildData : Found multiple sound clips with the same ID (" + clip.clipId + ")");
                continue;
            }

            m_clipDictionary[clip.clipId] = clip;
        }

        // collect all the mix parameters
        m_parameters = new List<SoundEffectMix.Parameters>();

        // get editor set mix parameters
        foreach (SoundEffectMix mix in mixes)
        {
            m_parameters.AddRange(mix.m_parameters);
        }

        // Built before BakeParameterReferences can add a fallback default, so that fallback is
        // never reachable by name.
        m_mixParamsDictionary = new Dictionary<string, SoundEffectMix.Parameters>(m_parameters.Count);
        foreach(SoundEffectMix.Parameters parameter in m_parameters)
        {
            if (m_mixParamsDictionary.ContainsKey(parameter.m_name))
            {
                Starship.Assert(false, "SoundEffectManager.BuildData : Found multiple mix parameters with the same name (" + parameter.m_name + ")");
                continue;
            }
            m_mixParamsDictionary[parameter.m_name] = parameter;
        }
    }

    /// <summary>
    /// Uses the first mix parameter named "default", or creates one with MakeDefault. It then links
    /// each clip to its named parameters, falling back to the default for an empty or unknown name,
    /// so no clip ends with null parameters.
    /// </summary>
    void BakeParameterReferences()
    {
        SoundEffectMix.Parameters defaultParams = null;
        for (int i = 0; i < m_parameters.Count; ++i)
        {
            if (m_parameters[i].m_name == "default") { defaultParams = m_parameters[i]; break; }
        }

        if (defaultParams == null)
        {
            defaultParams = new SoundEffectMix.Parameters();
            defaultParams.MakeDefault();
            m_parameters.Add(defaultParams);
        }

        foreach (SoundEffectBank.Clip clip in m_audioClips)
        {
            clip.parameters = null;
            if (clip.m_parametersName.Length > 0)
            {
                if (m_mixParamsDictionary.ContainsKey(clip.m_parametersName))
                {
                    clip.parameters = m_mixParamsDictionary[clip.m_parametersName];
                }
                else
                {
                    // An unknown name falls through to the default below.
                    Starship.Assert(false, "SoundEffectManager.BakeParameterReferences : Clip " + clip.clipId + " refers to a mix param that does not exist! (" + clip.m_parametersName + ")");
                }
            }
            if (clip.parameters == null)
            {
                clip.parameters = defaultParams;
            }
        }
    }

    /// <summary>
    /// Emitters in release are skipped because Update recomputes their volume every frame,
    /// including the current sfxVolume.
    /// </summary>
    void VolumeChanged()
    {
        for (int i = 0; i < m_poolSize; ++i)
        {
            Emitter emitter = m_emitterPool[i];
            if (emitter.source.isPlaying && (emitter.releaseDuration <= 0f))
            {
                emitter.source.volume = emitter.volume * m_sfxVolume;
            }
        }
    }

    /// <summary>
    /// Only playing emitters are processed; a stopped emitter keeps its tracking and release fields
    /// until PlayClip reuses it.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < m_poolSize; ++i)
        {
            Emitter emitter = m_emitterPool[i];
            if (emitter.source.isPlaying)
            {
                // if tracking a transform, move emitter to track it
                if (emitter.trackingTransform != null)
                {
                    emitter.emitterTransform.position = emitter.trackingTransform.position;
                    emitter.emitterTransform.rotation = emitter.trackingTransform.rotation;
                }

                // affect the pitch to account for time scale (only down to 5% otherwise we get crunchy sounds)
                if (emitter.affectedByBulletTime && Time.timeScale > 0.05f)
                {
                    // Pitch follows time scale only between 0.05 and 0.99; at 0.05 or below, the
                    // last pitch is kept. For example, an initial pitch of 1.1 at a time scale of
                    // 0.5 gives 0.55.
                    if (Time.timeScale < 0.99f)
                    {
                        emitter.source.pitch = emitter.initialPitch * Time.timeScale;
                    }
                    else
                    {
                        // release backs to normal pitch:
                        if (Mathf.Abs(emitter.source.pitch - emitter.initialPitch) > 0.01f)
                        {
                            emitter.source.pitch = emitter.initialPitch;
                        }
                    }

                }

                // handle release (ramp down volume)
                if (emitter.releaseDuration > 0f)
                {
                    // Uses the game delta time from TimingManager, so the fade advances with that
                    // clock rather than a fixed real-time rate.
                    emitter.releaseElapsed += TimingManager.gameDeltaTime;
                    if (emitter.releaseElapsed >= emitter.releaseDuration)
                    {
                        // release completed
                        emitter.releaseElapsed = emitter.releaseDuration;
                        // A zero fade stops the source at once and unlocks the emitter.
                        // releaseDuration stays above zero until PlayClip resets it.
                        StopClip(emitter, 0f);
                    }
                    else
                    {
                        // adjust volume to account for fade
                        emitter.source.volume = emitter.volume * m_sfxVolume * (1f - (emitter.releaseElapsed / emitter.releaseDuration));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the clip data on every call and then scans linearly, so it reflects the current
    /// banks and reports duplicate asserts again. Returns the first matching ID, or an empty string
    /// if there is none.
    /// </summary>
    public string GetIdForAudioClip(AudioClip clip)
    {
        BuildData();

        foreach (SoundEffectBank.Clip sfxClip in m_audioClips)
        {
            if (sfxClip.clip == clip)
            {
                return sfxClip.clipId;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so each ID is equally likely. A null or
    /// empty array returns null.
    /// </summary>
    public Emitter PlayRandomClip(string[] clipIDs, float volume = 1f, bool loop = false, Transform emissionTransform = null, bool trackTransform = false)
    {
        if ((clipIDs != null) && (clipIDs.Length > 0))
        {
            string clipId = clipIDs[UnityEngine.Random.Range(0, clipIDs.Length)];
            return PlayClip(clipId, volume, loop, emissionTransform, trackTransform);
        }
        
        return null;
    }

    /// <summary>
    /// Uses the same test as PlayClip: an unknown ID or a clip without an AudioClip counts as
    /// missing.
    /// </summary>
    public bool CheckClipExists (string clipID)
    {
        SoundEffectBank.Clip clip = FindClip(clipID);

        if (clip == null || clip.clip == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null when the clip is unknown, has no AudioClip, or no emitter is free. Volume
    /// example: call volume 0.5, master 0.8 and clip volume 1 give an emitter volume of 0.4; with
    /// sfxVolume 0.5, the source plays at 0.2.
    /// </summary>
    public Emitter PlayClip(string clipID, float volume = 1f, bool loop = false, Transform emissionTransform = null, bool trackTransform = false)
    {
        SoundEffectBank.Clip clip = FindClip(clipID);
        if ((clip != null) && (clip.clip != null))
        {
            Emitter emitter = GetEmitter();
            if (emitter != null)
            {
                AudioSource source = emitter.source;
                // Needed when GetEmitter stole a busy one-shot.
                if (source.isPlaying) { source.Stop(); }

                // set up the transform
                if (emissionTransform != null)
                {
                    emitter.emitterTransform.position = emissionTransform.position;
                    emitter.emitterTransform.rotation = emissionTransform.rotation;
                }
                else
                {
                    // Without a transform, the sound is placed at the world origin.
                    emitter.emitterTransform.position = Vector3.zero;
                    emitter.emitterTransform.rotation = Quaternion.identity;
                }
                 
                // hook up mix parameters
                emitter.parameters = clip.parameters;
                SoundEffectMix.Parameters parameters = clip.parameters;

                // set up the audio clip
                source.clip = clip.clip;
                source.loop = loop;

                // set up the source settings
                emitter.volume = volume * parameters.m_masterVolume * clip.m_volume;
                source.volume = emitter.volume * m_sfxVolume;
                
                // The float Random.Range includes both ends, so equal min and max give a fixed
                // pitch.
                emitter.initialPitch = UnityEngine.Random.Range(parameters.m_randomPitchRangeMin, parameters.m_randomPitchRangeMax);

                emitter.affectedByBulletTime = parameters.m_affectedByBulletTime;
                source.pitch = emitter.initialPitch;
                if (emitter.affectedByBulletTime && (Time.timeScale > 0.05f))
                {
                    if (Time.timeScale < 0.99f)
                    {
                        source.pitch = emitter.initialPitch * Time.timeScale;
                    }
                }

                if (parameters.m_rollOffType == SoundEffectMix.RollOffType.Linear)
                {
                    source.rolloffMode = UnityEngine.AudioRolloffMode.Linear;
                }
                else
                {
                    source.rolloffMode = UnityEngine.AudioRolloffMode.Logarithmic;
                }

                source.minDistance = parameters.m_minDistance;
                source.maxDistance = parameters.m_maxDistance;
                source.dopplerLevel = parameters.m_dopplerLevel;
                source.spread = parameters.m_spread;
                // Non-pausable clips keep playing while AudioListener.pause is set.
                source.ignoreListenerPause = !clip.m_pausable;

                source.mute = false;
                source.pan = 0f;
                // Restarts playback from the first sample, in case the source was reused.
                source.timeSamples = 0;

                // play the sound
                source.Play();

                // set up the post-play emitter settings
                if (trackTransform)
                {
                    // If trackTransform is true but emissionTransform is null, tracking is null
                    // and the sound stays at the origin.
                    emitter.trackingTransform = emissionTransform;
                }
                else
                {
                    emitter.trackingTransform = null;
                }

                // Clears any release left from the emitter's previous use, so a reused emitter is
                // not faded out.
                emitter.releaseDuration = 0f;

                return emitter;
            }
        }

        return null;
    }

    /// <summary>
    /// Emitters that have finished playing are ignored even if they still reference xform.
    /// </summary>
    public void StopClipsTrackingTransform(Transform xform, float fadeTime = 0f)
    {
        if (xform == null) return;

        for (int i = 0; i < m_poolSize; ++i)
        {
            Emitter emitter = m_emitterPool[i];

            if (emitter.source.isPlaying && (emitter.trackingTransform == xform))
            {
                StopClip(emitter, fadeTime);
            }
        }
    }

    /// <summary>
    /// Unlocks the emitter even if it is not playing. A positive fade hands the emitter to Update's
    /// release ramp; calling again restarts the fade from full volume.
    /// </summary>
    public void StopClip(Emitter emitter, float fadeTime = 0f)
    {
        if (emitter != null)
        {
            emitter.isLocked = false;

            if (emitter.source != null && emitter.source.isPlaying)
            {
                if (fadeTime <= 0f)
                {
                    emitter.source.Stop();
                }
                else
                {
                    emitter.releaseDuration = fadeTime;
                    emitter.releaseElapsed = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Caches child lookups for ProcessAnimationAudioEvent. Entries are only added, and only for
    /// names that were found.
    /// </summary>
    Dictionary<ChildTransformCacheKey, Transform> m_childTransformCache = new Dictionary<ChildTransformCacheKey, Transform>(128);
    private class ChildTransformCacheKey
    {
        public GameObject m_rootObject;
        public string m_childTransformName;
        
        public ChildTransformCacheKey(GameObject rootObject, string childTransformName)
        {
            m_rootObject = rootObject;
            m_childTransformName = childTransformName;
        }

        public override bool Equals(object obj)
        {
            ChildTransformCacheKey other = obj as ChildTransformCacheKey;
            if (other.m_rootObject == m_rootObject && other.m_childTransformName == m_childTransformName)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            // With hash starting at 0, the first step yields just the root object's hash; the
            // second step mixes in the name.
            hash = hash * 397 ^ m_rootObject.GetHashCode();
            hash = hash * 397 ^ m_childTransformName.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// Parses space-separated key=value tokens such as "snd=a,b pos=Muzzle trk=1 loop=0 vol=0.5".
    /// Tokens without exactly one '=' and unknown keys are ignored. Emission defaults to the
    /// animation root's transform.
    /// </summary>
    public Emitter ProcessAnimationAudioEvent(string ev, GameObject animationRoot)
    {
        string[] tokens = ev.Split(new char[] { ' ' });
        char[] assigner = new char[] { '=' };
        char[] splitter = new char[] { ',' };

        string[] soundIds = null;
        Transform emissionTransform = animationRoot.transform;
        bool track = false;
        bool loop = false;
        float volume = 1f;

        foreach (string token in tokens)
        {
            string[] keyValue = token.Split(assigner);

            if (keyValue.Length != 2) continue;

            switch (keyValue[0])
            {
                case "snd":
                    soundIds = keyValue[1].Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case "pos":
                    string targetName = keyValue[1];
                    ChildTransformCacheKey cachekey = new ChildTransformCacheKey(animationRoot, targetName);
                    // On a cache miss, TryGetValue overwrites the root default with null. If no
                    // child has that name, the sound plays at the origin. A destroyed cached
                    // transform compares equal to null, which triggers a rescan.
                    m_childTransformCache.TryGetValue(cachekey, out emissionTransform);
                    if (emissionTransform == null)
                    {
                        Transform[] transforms = animationRoot.GetComponentsInChildren<Transform>(true);
                        foreach (Transform xform in transforms)
                        {
                            if (xform.gameObject.name == targetName)
                            {
                                emissionTransform = xform;
                                m_childTransformCache[cachekey] = emissionTransform;
                                break;
                            }
                        }
                    }
                    break;
                case "trk":
                    // Only the exact value "1" enables tracking or looping; any other value leaves
                    // it off.
                    if (keyValue[1] == "1") track = true;
                    break;
                case "loop":
                    if (keyValue[1] == "1") loop = true;
                    break;
                case "vol":
                    // A failed parse sets volume to 0, so a malformed value plays the sound
                    // silently.
                    float.TryParse (keyValue[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out volume);
                    break;
            }
        }

        // Without a snd token, soundIds is null and nothing plays.
        return PlayRandomClip(soundIds, volume, loop, emissionTransform, track);
    }

    public enum RollOffType
    {
        Logarithmic = 0,
        Linear = 1,
    }
}
