// Stand-in for the Unity engine: audio sources, clips, listener and filters (held: nothing is heard or plays).
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object
    {
        public int frequency = 44100;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, pan, spread, time, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public int timeSamples;
        public bool loop, mute, ignoreListenerPause, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public bool isPlaying { get { return false; } }

        public void Play() { }
        public void PlayDelayed(float delay) { }
        public void Stop() { }
        public void Pause() { }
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
