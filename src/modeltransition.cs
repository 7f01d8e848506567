/*
 * Morphs one skeleton into another by shrinking bones of the source model and growing the matching
 * bones of the target model, group by group, as animation curves direct. Start caches each bone's
 * direct children, resolves missing target bones by name under the target root, and narrows both
 * skeleton lists to bones that some group references. Each LateUpdate, after animation has posed
 * the rigs, it resets those bones to unit scale, snapshots their world positions and rotations,
 * applies the curve-driven scales, then writes the snapshot back so only scale visibly changes.
 * Per-group timers and one-shot flags persist across frames, so each group's shake and particle
 * burst happen once.
 */
using UnityEngine;
using System;

public class ModelTransition : MonoBehaviour
{
    /// <summary>
    /// Bits combine, so AxisX | AxisZ (value 5) locks two axes; a locked axis receives a factor of
    /// 1 instead of the curve scale.
    /// </summary>
    [Flags]
    public enum LocalAxisMasks {
        AxisX = 1 << 0,
        AxisY = 1 << 1,
        AxisZ = 1 << 2,
    }

    [System.Serializable]
    public class BoneInfo {
        public Transform sourceBone;
        public Transform targetBone;

        [EnumMask(typeof(LocalAxisMasks))]
        [SerializeField]
        public LocalAxisMasks lockedAxesMask;

        /// <summary>
        /// When true, children inherit the bone's scale; when false, the cached children are
        /// detached during scaling so their world size is kept.
        /// </summary>
        public bool applyScalingToChildren;

        /// <summary>
        /// Filled in Start with the bone's direct children at that moment; ApplyLocalScale
        /// reattaches exactly these after scaling.
        /// </summary>
        [HideInInspector]
        public Transform[] sourceChildren;
        [HideInInspector]
        public Transform[] targetChildren;

        public bool emitParticles = true;
    }

    [System.Serializable]
    public class TransitionGroup {
        public string name = "unnamed";
        public BoneInfo[] boneInfo;
        /// <summary>
        /// Time in seconds of group elapsed time (already multiplied by overallTimeMultiplier) that
        /// must pass before this group starts scaling.
        /// </summary>
        public float transitionStartTime;

        /// <summary>
        /// Defaults fall from 1 to 0 for the source and rise from 0 to 1 for the target over one
        /// unit of adjusted time; LateUpdate then remaps results into 0.2..1.
        /// </summary>
        public AnimationCurve sourceCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        public AnimationCurve targetCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [HideInInspector]
        public float elapsed;
        /// <summary>
        /// Only ever set to true in this class, so each effect fires at most once per group.
        /// </summary>
        [HideInInspector]
        public bool shakeDone;
        [HideInInspector]
        public bool particlesDone;
    }

    public Animation sourceAnimation;
    public Animation targetAnimation;

    public Transform sourceSkeletonRootTransform;
    public Transform targetSkeletonRootTransform;

    /// <summary>
    /// Counted down each LateUpdate; no group's elapsed advances until it reaches zero or below.
    /// </summary>
    public float initialDelay;

    public ParticleSystem particleSystemTemplate;

    /// <summary>
    /// Empty by default so the LateUpdate loops do nothing when a skeleton root is unset; Start
    /// replaces them with the referenced bones only.
    /// </summary>
    Transform[] sourceSkeletonTransforms = new Transform[0];
    Transform[] targetSkeletonTransforms = new Transform[0];

    /// <summary>
    /// Parallel to the skeleton transform arrays: index i holds the world pose of transform i
    /// captured earlier in the same LateUpdate.
    /// </summary>
    Vector3[] sourceSkeletonBonePositions;
    Vector3[] targetSkeletonBonePositions;

    Quaternion[] sourceSkeletonBoneRotations;
    Quaternion[] targetSkeletonBoneRotations;

    public TransitionGroup[] transitionGroups;

    /// <summary>
    /// boneTransitionTimeMultiplier stretches only the time past transitionStartTime, while
    /// overallTimeMultiplier scales all group time.
    /// </summary>
    public float boneTransitionTimeMultiplier = 1f;
    public float overallTimeMultiplier = 1f;

    /// <summary>
    /// Depth-first pre-order search that checks t itself first, so the first match in hierarchy
    /// order wins; returns null when no descendant has the name.
    /// </summary>
    Transform FindRecursive(Transform t, string name)
    {
        if (t.name == name)
        {
            return t;
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Transform r = FindRecursive(t.GetChild(i), name);
            if (r != null)
            {
                return r;
            }
        }
        return null;
    }

	void Start ()
    {
        foreach (TransitionGroup transitionGroup in transitionGroups)
        {
            foreach (BoneInfo boneInfo in transitionGroup.boneInfo)
            {
                if (boneInfo.sourceBone)
                {
                    Transform[] children = new Transform[boneInfo.sourceBone.childCount];
                    for (int i=0; i < boneInfo.sourceBone.childCount; i++)
                    {
                        children[i] = boneInfo.sourceBone.GetChild(i);
                    }
                    boneInfo.sourceChildren = children;

                    // A missing target bone is filled with the first transform under the target
                    // root whose name equals the source bone's name.
                    if (boneInfo.targetBone == null && targetSkeletonRootTransform != null)
                    {
                        Transform t = FindRecursive(targetSkeletonRootTransform, boneInfo.sourceBone.name);
                        boneInfo.targetBone = t;
                    }
                }
                // Runs after the name lookup so a bone resolved just above also gets its children
                // cached.
                if (boneInfo.targetBone)
                {
                    Transform[] children = new Transform[boneInfo.targetBone.childCount];
                    for (int i = 0; i < boneInfo.targetBone.childCount; i++)
                    {
                        children[i] = boneInfo.targetBone.GetChild(i);
                    }
                    boneInfo.targetChildren = children;
                }
            }

            transitionGroup.elapsed = 0f;
        }

        // get all the source skeleton bones
        if (sourceSkeletonRootTransform != null)
        {
            // GetComponentsInChildren includes the root itself, so the root can be kept if a group
            // references it.
            sourceSkeletonTransforms = sourceSkeletonRootTransform.gameObject.GetComponentsInChildren<Transform>();

            // remove any transforms that aren't referenced in the trasition group definitions
            var validTransforms = new System.Collections.Generic.List<Transform>();
            // Keeps only transforms named as some group's sourceBone; the breaks add each
            // transform once even if several groups reference it.
            foreach (Transform t in sourceSkeletonTransforms)
            {
                bool found = false;
                foreach (TransitionGroup transitionGroup in transitionGroups)
                {
                    foreach (BoneInfo boneInfo in transitionGroup.boneInfo)
                    {
                        if (boneInfo.sourceBone == t)
                        {
                            validTransforms.Add(t);
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }
            sourceSkeletonTransforms = validTransforms.ToArray();

            // Sized after filtering so snapshot indices line up with sourceSkeletonTransforms.
            sourceSkeletonBonePositions = new Vector3[sourceSkeletonTransforms.Length];
            sourceSkeletonBoneRotations = new Quaternion[sourceSkeletonTransforms.Length];
        }

        // get all the target skeleton bones
        if (targetSkeletonRootTransform != null)
        {
            targetSkeletonTransforms = targetSkeletonRootTransform.gameObject.GetComponentsInChildren<Transform>();


            // remove any transforms that aren't referenced in the trasition group definitions
            var validTransforms = new System.Collections.Generic.List<Transform>();
            foreach (Transform t in targetSkeletonTransforms)
            {
                bool found = false;
                foreach(TransitionGroup transitionGroup in transitionGroups)
                {
                    foreach (BoneInfo boneInfo in transitionGroup.boneInfo)
                    {
                        if (boneInfo.targetBone == t)
                        {
                            validTransforms.Add(t);
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }
            // Same filtering as the source side, matched against targetBone.
            targetSkeletonTransforms = validTransforms.ToArray();

            targetSkeletonBonePositions = new Vector3[targetSkeletonTransforms.Length];
            targetSkeletonBoneRotations = new Quaternion[targetSkeletonTransforms.Length];


        }


    }

    void Update()
    {

    }

    /// <summary>
    /// Runs after animation has posed the bones for this frame, so the snapshot below holds the
    /// animated pose.
    /// </summary>
    void LateUpdate()
    {
        // Undo any changes to the skeleton scale that the rig animations may have caused
        // so we always rescale to the identity scale.
        foreach (Transform t in sourceSkeletonTransforms)
        {
            // ApplyLocalScale multiplies the current scale, so resetting to one each frame keeps
            // the scale from compounding, e.g. 0.6 then 0.36 on the next frame.
            t.localScale = Vector3.one;
        }
        foreach (Transform t in targetSkeletonTransforms)
        {
            t.localScale = Vector3.one;
        }

        // preserve source bone positions and rotations at the end of the animation frame
        if (!sourceAnimation || sourceAnimation.isPlaying)
        {
            for (int i = 0; i < sourceSkeletonTransforms.Length; ++i)
            {
                sourceSkeletonBonePositions[i] = sourceSkeletonTransforms[i].position;
                sourceSkeletonBoneRotations[i] = sourceSkeletonTransforms[i].rotation;
            }
        }

        // preserve target bone positions and rotations at the end of the animation frame
        if (!targetAnimation || targetAnimation.isPlaying)
        {
            for (int i = 0; i < targetSkeletonTransforms.Length; ++i)
            {
                targetSkeletonBonePositions[i] = targetSkeletonTransforms[i].position;
                targetSkeletonBoneRotations[i] = targetSkeletonTransforms[i].rotation;
            }
        }

        if (initialDelay > 0f)
        {
            initialDelay -= Time.deltaTime;
        }

        // Scaled frame time added to every group's elapsed once the initial delay is over.
        float ddt = Time.deltaTime * overallTimeMultiplier;

        foreach (TransitionGroup transitionGroup in transitionGroups)
        {
            // normal scale
            float sourceScale = 1f;
            // Before a group starts, these remap to 1.0 for the source and 0.2 for the target, so
            // the target model sits at minimum size.
            float targetScale = 0f;

            if (initialDelay <= 0f)
            {
                transitionGroup.elapsed += ddt;

                if (transitionGroup.elapsed > transitionGroup.transitionStartTime)
                {


                    // Example: elapsed 2.5, transitionStartTime 2, multiplier 2 gives 1.0, the end
                    // point of the default curves.
                    float adjustedElapsed = transitionGroup.elapsed - transitionGroup.transitionStartTime;
                    adjustedElapsed *= boneTransitionTimeMultiplier;

                    // shake camera close to the end
                    if (adjustedElapsed >= 0.5f && !transitionGroup.shakeDone)
                    {
                        // Triggered on the first frame the adjusted time reaches 0.5.
                        transitionGroup.shakeDone = true;
                        if (CameraShake.Get() != null)
                        {
                            CameraShake.Get().TriggerShake(0.6f, Vector3.zero, false, -1f);
                        }

                    }

                    // explode some particles?
                    if (!transitionGroup.particlesDone)
                    {
                        // Happens on the first frame past transitionStartTime: one copy of the
                        // template per bone with emitParticles, placed at that target bone's
                        // origin.
                        transitionGroup.particlesDone = true;

                        if (particleSystemTemplate != null)
                        {
                            foreach(ModelTransition.BoneInfo boneInfo in transitionGroup.boneInfo)
                            {
                                if (!boneInfo.emitParticles)
                                    continue;

                                GameObject particleSystemGameObject = Instantiate(particleSystemTemplate.gameObject) as GameObject;
                                particleSystemGameObject.transform.parent = boneInfo.targetBone;
                                particleSystemGameObject.transform.localPosition = Vector3.zero;

                                // burst
                                ParticleSystem ps = particleSystemGameObject.GetComponentInChildren<ParticleSystem>();
                                if (ps)
                                {
                                    ps.Play();
                                }
                            }
                        }
                    }


                    sourceScale = transitionGroup.sourceCurve.Evaluate(adjustedElapsed);
                    targetScale = transitionGroup.targetCurve.Evaluate(adjustedElapsed);
                }
            }

            // Maps the curve value into 0.2..1: 0 becomes 0.2, 0.5 becomes 0.6 and 1 stays 1;
            // values above 1 are not limited.
            sourceScale = 0.2f + sourceScale*0.8f;
            targetScale = 0.2f + targetScale * 0.8f;

            // min scale
            if (sourceScale < 0.2f)
            {
                // Catches negative curve values, e.g. -0.5 maps to -0.2 and is raised to 0.2 here.
                sourceScale = 0.2f;
            }
            if (targetScale < 0.2f)
            {
                targetScale = 0.2f;
            }

            // scale all the bones
            foreach (BoneInfo boneInfo in transitionGroup.boneInfo)
            {
                // A bone pair missing either side is left unscaled for the whole group.
                if (boneInfo.sourceBone == null || boneInfo.targetBone == null)
                {
                    continue;
                }

                Vector3 sourceLocalScale = new Vector3(sourceScale, sourceScale, sourceScale);
                Vector3 targetLocalScale = new Vector3(targetScale, targetScale, targetScale);

                // locks individual axes
                if ((boneInfo.lockedAxesMask & LocalAxisMasks.AxisX) == LocalAxisMasks.AxisX)
                {
                    // The factor 1 on a locked axis, combined with the per-frame reset to one,
                    // keeps that axis at unit scale on both models.
                    sourceLocalScale.x = 1f;
                    targetLocalScale.x = 1f;
                }
                if ((boneInfo.lockedAxesMask & LocalAxisMasks.AxisY) == LocalAxisMasks.AxisY)
                {
                    sourceLocalScale.y = 1f;
                    targetLocalScale.y = 1f;
                }
                if ((boneInfo.lockedAxesMask & LocalAxisMasks.AxisZ) == LocalAxisMasks.AxisZ)
                {
                    sourceLocalScale.z = 1f;
                    targetLocalScale.z = 1f;
                }

                ApplyLocalScale(boneInfo.sourceBone.transform, sourceLocalScale, boneInfo.applyScalingToChildren, boneInfo.sourceChildren);
                ApplyLocalScale(boneInfo.targetBone.transform, targetLocalScale, boneInfo.applyScalingToChildren, boneInfo.targetChildren);
            }
        }

        // restore the bone positions and rotations at the end of the frame
        for (int i = 0; i < sourceSkeletonTransforms.Length; ++i)
        {
            // Scaling a parent moves its children in world space; writing back the captured world
            // pose keeps each referenced bone where the animation placed it.
            sourceSkeletonTransforms[i].position = sourceSkeletonBonePositions[i];
            sourceSkeletonTransforms[i].rotation = sourceSkeletonBoneRotations[i];
        }
        for (int i = 0; i < targetSkeletonTransforms.Length; ++i)
        {
            targetSkeletonTransforms[i].position = targetSkeletonBonePositions[i];
            targetSkeletonTransforms[i].rotation = targetSkeletonBoneRotations[i];
        }

    }

    /// <summary>
    /// Multiplies the current local scale component by component. When children are not to be
    /// scaled, they are detached, the bone is scaled, and the cached children are parented back;
    /// assigning Transform.parent keeps their world position, rotation and scale, so only the bone
    /// itself grows or shrinks.
    /// </summary>
    void ApplyLocalScale(Transform transform, Vector3 localScale, bool applyToChildren, Transform[] children = null)
    {
        // scale the transform local by detaching it's children, scaling the parent, and reattaching the children again.
        if (applyToChildren)
        {
            transform.localScale = new Vector3(
                transform.localScale.x * localScale.x,
                transform.localScale.y * localScale.y,
                transform.localScale.z * localScale.z);
        }
        else
        {
            if (children == null) 
            {
                Debug.Break();
            }

            transform.DetachChildren();
            transform.localScale = new Vector3(
                transform.localScale.x * localScale.x,
                transform.localScale.y * localScale.y,
                transform.localScale.z * localScale.z);
            foreach (Transform child in children)
            {
                child.parent = transform;
            }
        }
    }

}
