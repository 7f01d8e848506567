/*
 * Plays an idle clip at start, then switches once to another clip the first time the attached
 * Rigidbody moves fast enough.
 */
using UnityEngine;

public class GremlinPortal : MonoBehaviour {
    /// <summary>
    /// Never reset, so the switch happens at most once.
    /// </summary>
    private bool flailing = false;
    void Start() {
        Animation animation = GetComponent<Animation>();
        if (animation) {
            animation.Play("Grunt Idle");
        }
    }
    void Update() {
        Animation animation = GetComponent<Animation>();
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody && !flailing) {
            // Squared speed above 0.1 means speed above about 0.316 units per second.
            if (rigidbody.velocity.sqrMagnitude > 0.1f) {
                flailing = true;
                if (animation) {
                    animation.Play("Take 001");
                }
            }
        }
    }
}
