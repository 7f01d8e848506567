// Stand-in for the Unity engine: the Mecanim animator (held: parameters and played states are kept, nothing animates).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [System.NonSerialized] readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        [System.NonSerialized] readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [System.NonSerialized] readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [System.NonSerialized] readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public float speed = 1f;
        public bool applyRootMotion;
        public float playbackTime;
        /// <summary>
        /// Always 1 here; Unity reports the number of layers in the assigned controller.
        /// </summary>
        public int layerCount { get { return 1; } }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        /// <summary>
        /// A negative layer stores the state on layer 0 here; Unity plays the first layer that
        /// holds the state.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            states[layer < 0 ? 0 : layer] = new AnimatorStateInfo(stateNameHash, float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        public void StopPlayback() { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { AnimatorStateInfo s; states.TryGetValue(layerIndex, out s); return s; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default; }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default; }
        public float GetLayerWeight(int layerIndex) { float w; return layerWeights.TryGetValue(layerIndex, out w) ? w : layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }

        /// <summary>
        /// Any hash is accepted and an unset one reads 0 or false; Unity warns when the controller
        /// has no parameter of that name.
        /// </summary>
        public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; floats.TryGetValue(id, out v); return v; }
        public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; ints.TryGetValue(id, out v); return v; }
        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; bools.TryGetValue(id, out v); return v; }
        public void SetTrigger(string name) { bools[StringToHash(name)] = true; }
        public void SetTrigger(int id) { bools[id] = true; }
        public void ResetTrigger(string name) { bools[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { bools[id] = false; }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int hash, float time) { nameHash = hash; normalizedTime = time; length = 0f; }
        public int nameHash { get; }
        public float normalizedTime { get; }
        public float length { get; }
    }

    public struct AnimatorTransitionInfo
    {
        public int userNameHash { get; }
    }
}
