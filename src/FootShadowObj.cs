/*
 * Places a shadow quad on the ground under a reference point each frame and fades it by height and
 * by camera distance. Awake stores that point in the reference transform's local space, so
 * LateUpdate can follow the reference as it moves. It casts downward to find the ground, either by
 * physics or against the parent's height, then sets the quad's position, scale, material alpha and
 * whether every child renderer is shown. ForceDisable hides all renderers and halts these updates
 * until it is called with false.
 */
using UnityEngine;

public class FootShadowObj : MonoBehaviour
{
	public float shadowAlpha = 0.3f;
	public float shadowLiftHeight = 0.3f;
	public float m_shadowFadeStartHeight = -3f;

	public enum Mode
	{
		ParentIsRefrenceGround,
		RaycastForGround
	}

	public Mode m_mode = Mode.RaycastForGround;
	
	public Transform referenceTransform;
    public Transform scaleReferenceTransform;
	public float     m_shadowQuadYOffset;

    public float m_liftScale = 0.4f;

    public bool m_useIntervalFade = false;
    public float m_shadowFadeEndHeight;

    private bool m_forceDisable = false;

	private Vector3 referencePos;
	private Vector3 startScale;
	private Material shadowMaterial;
	
	private float expectedYOffset;
	private Renderer rootRenderer;
	private Renderer[] allRenderers;
	
	private bool doDebug = false;

    void Awake()
    {
		rootRenderer = GetComponent<Renderer>();
		allRenderers = GetComponentsInChildren<Renderer>(true);
		Vector3 pos = transform.position;
		pos.y = referenceTransform.position.y;
		// The shadow's position, dropped to the reference's height and kept in reference-local
		// space. referenceTransform must be assigned before Awake runs.
		referencePos = referenceTransform.worldToLocalMatrix.MultiplyPoint(pos);
		expectedYOffset = transform.position.y - referenceTransform.position.y;
		startScale = transform.localScale;
		
		shadowMaterial = GetComponent<MeshRenderer>().material;
	}
	
	/// <summary>
	/// In ParentIsRefrenceGround mode the ground is the horizontal plane at the parent's height.
	/// With pos.y 5, dir (0,-1,0) and parent y 0, lambda is 5 and the hit is at y 0, kept only if
	/// it is closer than dist. A plane behind the start gives a negative lambda and no hit.
	/// </summary>
	bool WrappedRaycast(Vector3 pos, Vector3 dir, float dist, out Vector3 hitPos)
	{
        hitPos = Vector3.zero;
        if (m_mode == Mode.RaycastForGround)
        {
            RaycastHit hit;
            if (Physics.Raycast(pos, dir, out hit, dist, LayerStateMasks.GetMask(LayerStateMasks.Mask.PathRayCast)))
            {
                hitPos = hit.point;
                return true;
            }
        }
        else
        {
            float surfaceY = transform.parent.position.y;

            if (Mathf.Abs(dir.y) < 0.00001)
            {
                // Ray is parallel to the plane.
                return false;
            }
            float lambda = (surfaceY-pos.y)/dir.y;

            if (lambda < 0)
            {
                return false;
            }
            hitPos = pos + dir * lambda;

            return (Vector3.Distance(pos,hitPos) < dist );
        }

        return false;
	}

    public void ForceDisable(bool disable)
    {
        foreach (Renderer r in allRenderers)
        {
            r.enabled = !disable;
        }
        m_forceDisable = disable;
    }

	// Update is called once per frame
	void LateUpdate () 
	{

        if (m_forceDisable)
        {
            return;
        }

        // Global coordinate of the deal reference point. These may have moved.
		Vector3 currentRealWorldPosition = referenceTransform.localToWorldMatrix.MultiplyPoint(referencePos);
		
		// Raycast downwards to find the ground.
		Vector3 groundHitPos;
		
		float shadowCalcAlpha = 0;
		
		// The ray starts 5 units above the reference point and reaches 2.5 lift heights below it,
		// for example 5.75 units for a lift of 0.3.
		if(WrappedRaycast(currentRealWorldPosition + Vector3.up * 5, Vector3.up * -1, 5 + shadowLiftHeight*2.5f, out groundHitPos))
		{
			// How high are we above the ground? (Ignoring any initial scale offset from reference)
			float yDistance = currentRealWorldPosition.y - groundHitPos.y;
			yDistance += expectedYOffset;
			
			// Full strength up to one lift height above the ground and zero at two. With lift 0.3,
			// heights of 0.3, 0.45 and 0.6 give 1, 0.5 and 0.
			float shadowMult = Mathf.Clamp01(Mathf.Lerp(1.0f, 0.0f, (yDistance-shadowLiftHeight)/shadowLiftHeight));

            // update the shadow multiplier to use the selected fade method
            if (m_useIntervalFade)
            {
                // Linear fade between the two fade heights instead. A start of -3 and an end of 3
                // give 0.5 at height 0, clamped to 0..1 outside that range.
                shadowMult = Mathf.Clamp01(1.0f - ((yDistance - m_shadowFadeStartHeight) / (m_shadowFadeEndHeight - m_shadowFadeStartHeight)));
            }

            if (doDebug)
            {
                Starship.Log("hitPos=" + groundHitPos.y + " spos=" + currentRealWorldPosition.y + " expect=" + expectedYOffset + " sh=" + yDistance + "mul=" + shadowMult);
            }
			
			// Dump the shadow above the ground with a standard offset where we originally raycast from
			currentRealWorldPosition.y = groundHitPos.y + m_shadowQuadYOffset;
			transform.position = currentRealWorldPosition;

            Vector3 referenceScale = Vector3.one;
            if (scaleReferenceTransform != null)
            {
                referenceScale = scaleReferenceTransform.localScale;
            }

			// The quad grows as the shadow fades: a multiplier of 0.5 with m_liftScale 0.4 scales
			// it by 1.2.
			transform.localScale = Vector3.Scale(startScale, referenceScale) * (1+(1-shadowMult)*m_liftScale);
			
            shadowCalcAlpha = shadowAlpha* shadowMult;
			
			
		}
		else if (doDebug)
		{
			Starship.Log("No collision");
		}
		
        // cut off distance from start of shadow fade distance
		if (shadowCalcAlpha > 0)
		{
			Vector3 camPos = Camera.main.transform.position - transform.position;
			float distanceFromCameraSqr = camPos.sqrMagnitude;
			
			// adjust the distances based on field of view
			float fovAtt = 60.0f / Camera.main.fieldOfView;
			// The fade distances widen as the field of view narrows; at 30 degrees they double.
			float shadowFadeDistanceEnd   = QualityDetection.shadowFadeDistanceEnd * fovAtt;
			float shadowFadeDistanceStart = QualityDetection.shadowFadeDistanceStart * fovAtt;
			
			// early out for squared distances
			if (distanceFromCameraSqr > (shadowFadeDistanceEnd * shadowFadeDistanceEnd))
			{
				shadowCalcAlpha = 0;
			}
			else if (distanceFromCameraSqr > (shadowFadeDistanceStart * shadowFadeDistanceStart))
			{
				// Linear fade across the band: with start 10 and end 20, a camera 15 away halves
				// the alpha. Squared distances are compared above so that the square root is taken
				// only inside the band.
				float fadeFromStart = Mathf.Sqrt(distanceFromCameraSqr) - shadowFadeDistanceStart;

                shadowCalcAlpha *= 1 - ((fadeFromStart) / (shadowFadeDistanceEnd - shadowFadeDistanceStart));
			}
		}

		shadowMaterial.color = new Color(0,0,0,shadowCalcAlpha);
		
		// Renderers are hidden whenever alpha is zero. This includes a missed ground cast, which
		// also leaves the quad's position and scale as they were.
		bool v = shadowCalcAlpha > 0;
		foreach (Renderer r in allRenderers)
		{
			r.enabled = v;
		}
	}
	
}
