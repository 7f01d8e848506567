using UnityEngine;

// This hack is needed because we can't react to things being deparented
// it overrides the local offset applied by Animation
public class OffsetAnimatingTransform : MonoBehaviour
{
	public Vector3 offset;
    public bool isAnimating = true;	// temp hack - if the animation doesn't move us, we need to in a single frame
	
	// Use this for initialization
	void Start ()
	{
        // Without animation, the offset is applied once at start.
        if (!isAnimating)
        {
            transform.position += offset;
        }
	}
	
	void LateUpdate ()
	{
        // With animation, the offset is added after Animation writes the pose each frame, so it
        // does not pile up.
        if (isAnimating)
        {
            transform.position += offset;
        }
	}
}
