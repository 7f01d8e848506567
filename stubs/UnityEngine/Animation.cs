// Stand-in for the Unity engine: legacy animation (held: states keep their values, nothing plays).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationClip clip;
        public bool isPlaying { get { return false; } }

        /// <summary>
        /// Unlike Unity, which gives null for a name with no state, this makes and keeps a new
        /// state.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState();
                return s;
            }
        }
        public bool Play() { return false; }
        public bool Play(string animation) { return false; }
        public void Stop() { }
        public void Rewind() { }
    }

    public class AnimationState
    {
        public float normalizedTime;
        public float speed = 1f;
    }

    public class AnimationClip : Object { }
}
