/*
 * Smashes a window at a tap or click point. It takes a screen point from the left mouse button
 * going down or up, or from any touch that has just begun. Then it raycasts from the main camera.
 * The hit is used only when its collider is a mesh collider and its SfAttributes mark it as
 * destructible breakable glass. Then the SmashableWindow under that collider is passed to
 * WindowSmashManager.
 */
using UnityEngine;

public class WindowSmashingTest : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{	
	}
	
	// Update is called once per frame
	void Update () 
	{
        Vector2 smashPoint = new Vector2( 0, 0 );
        bool    hit = false;

        // check mouse first

        if( Input.GetMouseButtonDown(0) )
        {
            hit = true;
            smashPoint = Input.mousePosition;
        }
        else if( Input.GetMouseButtonUp(0) )
        {
            hit = true;
            smashPoint = Input.mousePosition;
        }
        

        // then check touch

        foreach( Touch t in Input.touches )
        {
            if( t.phase == TouchPhase.Began )
            {
                smashPoint = t.position;
                hit = true;
                break;
            }
        }

        // do we have a touch point?

        if( hit )
        {
            Vector3 viewPort = Camera.main.ScreenToViewportPoint(smashPoint);

            // A viewport y above 1 lies above the top of the camera's view, and such points are
            // ignored.
            if(viewPort.y > 1)
            {
                return;
            }

            Ray             r = Camera.main.ScreenPointToRay(smashPoint);
            RaycastHit      rayHit = new RaycastHit();

            if( Physics.Raycast( r.origin, r.direction, out rayHit ))
            {
                // is this a mesh?
                if(!rayHit.collider.GetType().IsAssignableFrom(typeof(MeshCollider)))
                {
                    return;
                }

                SfAttributes attributes = rayHit.collider.gameObject.GetComponent<SfAttributes>();

                if( attributes && attributes.SF_ObjectType == SfAttributes.ObjectType.Destructible &&
                    attributes.SF_SurfacePhysicsType == SfAttributes.SurfacePhysicsType.BreakableGlass )
                {
                    // The search covers the collider's own object and its children, so the
                    // SmashableWindow may sit below the collider.
                    SmashableWindow sw = rayHit.collider.GetComponentInChildren<SmashableWindow>();

                    if( sw )
                    {
                        WindowSmashManager.Get().CreateWindowSmash( sw );
                    }
                }

            }
        }
	}
}
