/*
 * Draws editor gizmo spheres at the light probes of a LightProbeGroup on the same GameObject. It
 * also keeps NumberOfProbes showing how many probes that group has.
 */
using UnityEngine;

public class ShowLightProbes : MonoBehaviour 
{
    LightProbeGroup lpg;

    public bool ShowProbes = false;
    public int  NumberOfProbes = 0;
    public float    SphereSize = 10.0f;

    /// <summary>
    /// Caches the group for OnDrawGizmos. If there is no group, NumberOfProbes keeps its previous
    /// value.
    /// </summary>
    void    CollectProbeInfo()
    {
        lpg = gameObject.GetComponent<LightProbeGroup>();

        if( lpg )
        {
            NumberOfProbes = lpg.probePositions.Length;
        }
    }

	// Use this for initialization
	void Start () 
    {
        CollectProbeInfo();
	}
	

    /// <summary>
    /// Refreshes the cache when the inspector changes, so gizmos work in edit mode without Start
    /// having run.
    /// </summary>
    void OnValidate()
    {
        CollectProbeInfo();
    }

    void OnDrawGizmos()
    {
        if( ShowProbes && lpg )
        {
            for( int i=0; i < lpg.probePositions.Length; i++ )
            {
                // Probe positions are local to this transform and are moved into world space
                // before drawing.
                Vector3     pos = transform.TransformPoint( lpg.probePositions[i] );

                Color       col = Color.red;
                col.a = 0.5f;

                Gizmos.color = col;
                Gizmos.DrawSphere( pos, SphereSize );
            }
        }
    }
}
