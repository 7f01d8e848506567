/*
 * Pulls nearby loose objects toward this object's horizontal position, with a reach and a strength
 * that both grow over time. Start gathers candidates once, within m_finalAttractionDistance. A
 * candidate is an object with an attached Rigidbody, or one whose SfAttributes (on the collider's
 * object or its parent) marks it DynamicEnvironment. Each Update widens the reach and moves
 * candidates that come within it into a rigidbody list, adding a Rigidbody where none exists. It
 * then applies impulses to every body in that list. A body stays in that list once captured, even
 * if it later leaves the range.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlackHoleScenePhysics : MonoBehaviour
{
	public float m_radius = 2.5f;
	
    public float m_initialAttractionDistance = 5f;
    public float m_finalAttractionDistance = 15f;
	
    public float m_initialAttractionForce = 2f;
    public float m_finalAttractionForce = 10f;
	
    public float m_interpolationDuration = 5f;
	
    private List<GameObject> m_attractableObjects;
    private List<Rigidbody> m_rigidBodiesInRange;
    private float m_elapsed;
	
	// Use this for initialization
	void Start ()
	{
        m_elapsed = 0f;
		
        m_attractableObjects = new List<GameObject>();
        // The search uses the final, largest distance without m_radius, because the reach only
        // grows. Colliders that share one rigidbody are deduplicated by that rigidbody's
        // GameObject.
        Collider[] hitColliders = Physics.OverlapSphere( gameObject.transform.position, m_finalAttractionDistance );
        foreach (Collider hit in hitColliders) 
		{
            if( hit.attachedRigidbody!=null )
			{
                if( !m_attractableObjects.Contains( hit.attachedRigidbody.gameObject ) )
                {
                    m_attractableObjects.Add( hit.attachedRigidbody.gameObject );
                }
            }
            else
            {
                GameObject hitGo = hit.gameObject;
                SfAttributes sfAttr = hitGo.GetComponent<SfAttributes>();
                if(!sfAttr && hit.gameObject.transform.parent)
                {
                    // try parent
                    hitGo = hit.gameObject.transform.parent.gameObject;
                    sfAttr = hitGo.GetComponent<SfAttributes>();
                }

                if (sfAttr && sfAttr.SF_ObjectType == SfAttributes.ObjectType.DynamicEnvironment && !m_attractableObjects.Contains( hitGo ))
                {
                    m_attractableObjects.Add(hitGo);
                }
            }
        }
		
        m_rigidBodiesInRange = new List<Rigidbody>( m_attractableObjects.Count );
	}
	
	// Update is called once per frame
	void Update ()
	{
        // lerp is taken before m_elapsed advances, so the first frame uses the initial values, and
        // it clamps at 1 after m_interpolationDuration seconds. Example: elapsed 2.5 of 5 gives
        // lerp 0.5, reach 5 + 10 * 0.5 = 10, maxRange 12.5 with radius 2.5, and force 2 + 8 * 0.5
        // = 6.
        float lerp = m_elapsed / m_interpolationDuration;
        if( lerp>1f )
		{
            lerp = 1f;
        }
        m_elapsed += Time.deltaTime;
		
        float attractionDistance = m_initialAttractionDistance + (m_finalAttractionDistance-m_initialAttractionDistance) * lerp;
		
        float maxRange = m_radius + attractionDistance;
        float sqrMaxRange = maxRange*maxRange;
        List<GameObject> forDeletion = new List<GameObject>();
        // Entries are removed only after the loop, because removing from a List during foreach
        // throws. Destroyed objects compare equal to null in Unity and are dropped here.
        foreach (GameObject attractable in m_attractableObjects) 
        {
            if( attractable==null )
            {
                forDeletion.Add( attractable );
                continue;
            }

            Vector3 toAttractable = attractable.transform.position - gameObject.transform.position;
            float sqrDist = toAttractable.sqrMagnitude;
            if (sqrDist < sqrMaxRange)
			{	
				// A static object is neither captured nor removed, so this warning repeats every
				// frame while it is in range.
				if( attractable.isStatic )
				{
					Starship.LogWarning( "Dynamic Object is static! Needs to be made non-static BEFORE the game is run : " + attractable.name );
					continue;
				}

                Rigidbody attractableRB = attractable.GetComponent<Rigidbody>();

                if( !attractableRB ) 
				{
                    attractableRB = attractable.AddComponent<Rigidbody>();
                }

                m_rigidBodiesInRange.Add( attractableRB );
                forDeletion.Add( attractable );
            }
        }
		
        foreach (GameObject d in forDeletion) 
		{
            m_attractableObjects.Remove( d ) ;
        }
		
        float v = m_initialAttractionForce + (m_finalAttractionForce - m_initialAttractionForce) * lerp;
		
        foreach (Rigidbody rb in m_rigidBodiesInRange) 
        {
            if( rb==null )
			{
				continue;
			}

            // The pull is horizontal only, with y zeroed, and is measured from the edge of
            // m_radius. Bodies inside the radius get no force at all.
            Vector3 toAttractable = transform.position - rb.transform.position;
            toAttractable.y = 0;
            float dist = toAttractable.magnitude-m_radius;
            if( dist<0 )
            {
                dist = 0;
            }
            else
            {
                // adjustedLerp is 1 at the radius edge, 0 at the current reach limit and negative
                // beyond it. A captured body outside the reach has its horizontal velocity scaled
                // by 0.75 and is pushed down instead of pulled in.
                float adjustedLerp = 1 - dist / attractionDistance;
                if (adjustedLerp < 0)
                {
                    Vector3 vel = rb.velocity;

                    vel.x *= 0.75f;
                    vel.z *= 0.75f;

                    rb.velocity = vel;
                    rb.AddForce(-Vector3.up * rb.mass * 2f, ForceMode.Impulse);
                }
                else
                {
                    // Inside the reach the factor is remapped to 0.7..1, so even the farthest body
                    // gets 70% of v. Example: dist 5 of reach 10 gives 0.5, remapped to 0.85, so
                    // the impulse is 0.85 * 6 * mass.
                    adjustedLerp = 0.7f + adjustedLerp * 0.3f;
                    Vector3 toAttractableNorm = toAttractable.normalized;
                    rb.AddForce(toAttractableNorm * rb.mass * adjustedLerp * v, ForceMode.Impulse);
                }
            }

        }
    }
}
