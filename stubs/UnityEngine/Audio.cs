// Stand-in for the Unity engine: audio sources, clips, listener and filters (nothing is heard; a source plays from Play until Stop, Pause or its clip's end).
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object
    {
        public int frequency = 44100;
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, pan, spread, time, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public int timeSamples;
        public bool loop, mute, ignoreListenerPause, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float end;
        // A looping clip plays until stopped; any other ends once its length has passed after the start (and delay).
        public bool isPlaying { get { return playing && clip != null && (loop || Time.unscaledTime < end); } }

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay) { playing = true; end = Time.unscaledTime + delay + (clip != null ? clip.length : 0f); }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}
