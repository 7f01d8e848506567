/*
 * Holds one public string field and has no behaviour of its own.
 */
using UnityEngine;

public class AnimationAudioCallbackHandler : MonoBehaviour {
    public string RemoveThis = "This component is deprecated";
}
