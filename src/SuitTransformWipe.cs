/*
 * Drives a wipe between two sets of renderers by writing a clip plane into their materials every
 * frame. Start gathers per-material references from the before skinned renderers, the before
 * hierarchy's mesh renderers and the after skinned renderers, and keeps the skinned ones for
 * bounds. Update moves wipeAlpha toward 1 or -1 depending on suitOn and places a plane along
 * wipeWorldAxis across the combined bounds. The before and after materials get opposite-facing
 * planes, and the SuitTransformFX components get the sweep height. An active portal transform
 * replaces the wipe plane and can drive Time.timeScale.
 */
using System.Collections.Generic;
using System.Linq;

using ArabicSupport;


using UnityEngine;

public class SuitTransformWipe : MonoBehaviour
{
    const float wipeOvershoot = 1.0f;
    public float wipeSpeed = 1.0f;
	public Transform portalClipTransform;
	public Transform clippingObjectTransform;
    public GameObject beforeRoot;
    public GameObject afterRoot;
	public GameObject beforeHierarchyRoot;
	public AnimationCurve timeSlowdownCurve;
	public Vector3 wipeWorldAxis;

	public bool suitOn;
	private bool bulletTimeEnabled;
	private bool portalClipAndWarpEnabled;

    /// <summary>
    /// Wipe position in -1..1; it starts at -1, the fully off end.
    /// </summary>
    private float wipeAlpha = -1.0f;
    private float targetAlpha = -1.0f;

	public float planeOverlap;

	private InstanceMaterialReference[] beforeMaterials;
    private InstanceMaterialReference[] afterMaterials;
    private SkinnedMeshRenderer[] allRenderers;
    private SuitTransformFX[] transformEffects;

	public float GetWipeAlpha() {
		return wipeAlpha;
	}

	public void SetEnablePortalBulletTime(bool enabled) {
		bulletTimeEnabled = enabled;
	}

	public void SetEnablePortalClipAndWarp(bool enabled) {
		portalClipAndWarpEnabled = enabled;
	}

    void Start() {
		transformEffects = GetComponents <SuitTransformFX>();

        List<InstanceMaterialReference> beforeMaterialList = new List<InstanceMaterialReference>();
        // Only skinned renderers go here; the hierarchy's mesh renderers are clipped but do not
        // count toward the bounds.
        List<SkinnedMeshRenderer> bizarrelyUnlogicalRendererList = new List<SkinnedMeshRenderer>();
        if (beforeRoot) {
            SkinnedMeshRenderer[] beforeRendererArray = beforeRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            {
                foreach (SkinnedMeshRenderer rend in beforeRendererArray) {
                    bizarrelyUnlogicalRendererList.Add(rend);
                    foreach (Material mat in rend.sharedMaterials) {
                        beforeMaterialList.Add(new InstanceMaterialReference(rend,mat));
                    }
                }
            }
        }



        if (beforeHierarchyRoot) {
            MeshRenderer[] beforeRendererArray = beforeHierarchyRoot.GetComponentsInChildren<MeshRenderer>(true);
            {
                foreach (MeshRenderer rend in beforeRendererArray) {
                    foreach (Material mat in rend.sharedMaterials) {
                        beforeMaterialList.Add(new InstanceMaterialReference(rend, mat));
                    }
                }
            }
        }

        beforeMaterials = beforeMaterialList.ToArray();
        // The list is reused for the after materials; ToArray has already copied the before
        // entries.
        beforeMaterialList.Clear();

        if (afterRoot) {
            SkinnedMeshRenderer[] afterRenderers = afterRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (SkinnedMeshRenderer rend in afterRenderers) {
                bizarrelyUnlogicalRendererList.Add(rend);
                foreach (Material mat in rend.sharedMaterials) {
                    beforeMaterialList.Add(new InstanceMaterialReference(rend, mat));
                }
            }
        }

        afterMaterials = beforeMaterialList.ToArray();

        allRenderers = bizarrelyUnlogicalRendererList.ToArray();
    }

    void Update() {
        targetAlpha = suitOn ? 1.0f : -1.0f;

        if (wipeAlpha < targetAlpha) {
            // Moves at wipeSpeed per second and stops exactly at the target: at speed 1, a full
            // wipe from -1 to 1 takes two seconds.
            wipeAlpha = Mathf.Min(targetAlpha,wipeAlpha + Time.deltaTime * wipeSpeed);
        }         else  {
            wipeAlpha = Mathf.Max(targetAlpha,wipeAlpha - Time.deltaTime * wipeSpeed);
        }

        if (allRenderers != null && allRenderers.Length > 0) {
            // Seeded from the first renderer so Min and Max start from real bounds.
            Vector3 rendMin = allRenderers[0].bounds.min;
            Vector3 rendMax = allRenderers[0].bounds.max;
            foreach (SkinnedMeshRenderer rend in allRenderers) {
                rendMin = Vector3.Min(rendMin,rend.bounds.min);
                rendMax = Vector3.Max(rendMax,rend.bounds.max);
            }

            // The bounds diagonal plus the overlap on both sides, so the plane can travel fully
            // past the bounds.
            float axisWidth = (rendMax-rendMin).magnitude + planeOverlap*2.0f;

            Vector3 rendCentre = (rendMin + rendMax) * 0.5f;
            // As wipeAlpha goes from -1 to 1, the offset runs from -1.5 to 0.5 widths; the axis is
            // not normalized here, so its length scales the travel.
            Vector3 wipeCentre = rendCentre + wipeWorldAxis * (wipeAlpha-0.5f)*axisWidth;// wipeAlpha was 0..1 with 0.5 around the center | now -1..1 with 0.5 center

            foreach(SuitTransformFX fx in transformEffects) {
                fx.SetCurrentSweepWorldY(wipeCentre.y);
            }

            // The two planes sit planeOverlap either side of the wipe centre along the normalized
            // axis.
            Vector3 v4Start = wipeCentre - (wipeWorldAxis.normalized * planeOverlap);
            Vector3 v4End = wipeCentre + (wipeWorldAxis.normalized * planeOverlap);

            Vector4 clipPlaneBefore = wipeWorldAxis;
            // The plane is stored as (normal, w) with w = -dot(normal, point), so dot(plane,
            // (p,1)) is zero for points on it.
            clipPlaneBefore.w = -Vector3.Dot(wipeWorldAxis,v4Start) ;

            Vector4 clipPlaneAfter = wipeWorldAxis;
            clipPlaneAfter.w = -Vector3.Dot(wipeWorldAxis,v4End) ;
            // Negated so the after plane faces the opposite way from the before plane.
            clipPlaneAfter *= -1.0f;

			if (portalClipTransform != null) {
				// A portal with positive X scale takes over: its forward plane goes to the after
				// materials and the flipped plane to the before ones.
				if (portalClipTransform.localScale.x > 0.0f) {
					clipPlaneAfter = portalClipTransform.forward.normalized;
					clipPlaneAfter.w = -Vector3.Dot(portalClipTransform.forward,portalClipTransform.position);
					clipPlaneBefore = clipPlaneAfter * -1.0f;


					if (clippingObjectTransform != null) {
						Vector4 clipPointInWorld = clippingObjectTransform.position;
						clipPointInWorld.w = 1.0f;
						// Signed distance of the clipping object from the portal plane, since
						// forward has unit length.
						float clipDist = Vector4.Dot(clipPointInWorld,clipPlaneAfter);
						if (bulletTimeEnabled == true) {
							// Time.timeScale follows the curve of that distance only while bullet
							// time is enabled.
							Time.timeScale = timeSlowdownCurve.Evaluate(Mathf.Abs(clipDist));
						}
					}

				}
			}

			// Both sets get the same warp value: 1 when portal clip and warp is enabled, otherwise
			// 0.
			float warpValue = portalClipAndWarpEnabled ? 1.0f : 0.0f;
            foreach(InstanceMaterialReference mat in beforeMaterials) {
                mat.instanceMaterial.SetFloat("_PortalWarpMul",warpValue);
                mat.instanceMaterial.SetVector("_ClipPlane", clipPlaneBefore);
            }

            foreach(InstanceMaterialReference mat in afterMaterials) {
                mat.instanceMaterial.SetFloat("_PortalWarpMul",warpValue);
                mat.instanceMaterial.SetVector("_ClipPlane", clipPlaneAfter);
            }
        }
      
    }
   
}
