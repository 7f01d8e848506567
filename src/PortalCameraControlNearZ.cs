/*
 * Renders a secondary portal camera so that only the scene beyond the portal is drawn, and
 * optionally limits it to the portal's area on screen. Each LateUpdate moves the near clip plane
 * out to the portal's depth, then sets the camera's viewport either to full screen or to a
 * rectangle fitted to the portal as seen by the source camera. SetScissorRect narrows the viewport
 * while changing the projection so the image inside that rectangle still matches the full-screen
 * view.
 */
using UnityEngine;

public class PortalCameraControlNearZ : MonoBehaviour
{
	public Transform m_portalQuadTransform;
	
	/// <summary>
	/// Near clip distance read in Start, used as the lower bound when the plane is moved each
	/// frame.
	/// </summary>
	float m_minNearClip;

	Camera m_camera;
	Camera m_Sourcecamera;
	private Rect scissorRect = new Rect(0, 0, 1, 1) ;
	private Vector2 portalscale = new Vector2(2,3);
    public bool EnableScissor = false;
    Vector3 portalPosLocal;

    private Rect DefaultRect = new Rect(0, 0, 1, 1);

	void Start()
	{	m_camera = GetComponent<Camera>();
		m_minNearClip = m_camera.nearClipPlane;
		SyncSecondaryCamera SCam = GetComponent<SyncSecondaryCamera>();
        // The source camera comes from the SyncSecondaryCamera on the same object, so Start needs
        // that component present.
        m_Sourcecamera = SCam.sourceCamera;
	}


	void LateUpdate()
	{
		portalPosLocal = transform.InverseTransformPoint(m_portalQuadTransform.position);
		
        // Manually set the nearZ clip here to be the portals plane
		m_camera.nearClipPlane = Mathf.Max(m_minNearClip, portalPosLocal.z);

		// Runs after the near plane is set, because SetScissorRect rebuilds the projection matrix
		// from the camera's current settings.
		Scissorit();

	}

    void Scissorit()
    {
        if(!EnableScissor) {  SetScissorRect(m_camera,DefaultRect);  } else
        {

			Vector3 screenlocation = m_Sourcecamera.WorldToViewportPoint(m_portalQuadTransform.position);

			// Both corners start at the portal centre; each is then offset by half the portal's up
			// and right axes, each scaled per component by half of localScale.
			Vector3 portalupleft = m_portalQuadTransform.position;


			Vector3 portaldownright = portalupleft;

			Vector3 portalwidth = m_portalQuadTransform.up;

			Vector3 portalheight = m_portalQuadTransform.localScale;

			Vector3 halfHeightWidth = portalheight * 0.5f;

			portalwidth.Scale(halfHeightWidth);

			Vector3 portaldimention = m_portalQuadTransform.right;

			portaldimention.Scale(halfHeightWidth);

			portalupleft = portalupleft - portalwidth - portaldimention;

			portaldownright = portaldownright + portalwidth + portaldimention;

			Vector3 sizeleftUpreen = m_Sourcecamera.WorldToViewportPoint(portalupleft);
			Vector3 sizeleftDownScreen = m_Sourcecamera.WorldToViewportPoint(portaldownright);

            portalheight.x = Mathf.Abs(sizeleftUpreen.x - sizeleftDownScreen.x);
            portalheight.y = Mathf.Abs(sizeleftUpreen.y - sizeleftDownScreen.y);


			// The rectangle is centred on the portal centre's viewport point and sized by the
			// projected corner spread.
			scissorRect.x      = screenlocation.x - (portalheight.x * 1 *.5f);
			scissorRect.y      = screenlocation.y - (portalheight.y * 1 *.5f);
			scissorRect.width  = portalheight.x * 1 ;
			scissorRect.height = portalheight.y * 1 ;

			SetScissorRect(m_camera,scissorRect);

		}

	}

	static public void SetScissorRect( Camera cam, Rect r ) 
	{
		// Clips the rectangle to the 0..1 viewport, e.g. x = -0.2 with width 0.5 becomes x = 0
		// with width 0.3.
		if(r.x < 0){ r.width  += r.x; r.x = 0; } 
		if(r.y < 0){ r.height += r.y; r.y = 0; } 
		r.width  = Mathf.Min( 1-r.x, r.width  ); 
		r.height = Mathf.Min( 1-r.y, r.height ); 	
		
		// Takes the default projection for the full viewport before narrowing cam.rect, so the new
		// matrix is built from the unnarrowed view.
		cam.rect = new Rect(0,0,1,1);
		cam.ResetProjectionMatrix();
		Matrix4x4 m = cam.projectionMatrix;
		cam.rect = r;
		
		Matrix4x4 m1 = Matrix4x4.TRS(new Vector3(r.x, r.y, 0), Quaternion.identity, new Vector3(r.width, r.height, 1));
		Matrix4x4 m2 = Matrix4x4.TRS(new Vector3(1/r.width-1, 1/r.height-1, 0), Quaternion.identity, new Vector3(1/r.width, 1/r.height, 1));
		Matrix4x4 m3 = Matrix4x4.TRS(new Vector3(-r.x*2/r.width, -r.y*2/r.height, 0), Quaternion.identity, Vector3.one);
		
		// Stretches the rectangle's part of the full projection to fill the smaller viewport; for
		// r = (0.25, 0.25, 0.5, 0.5), m3*m2 maps x to 2x, so full-screen NDC -0.5..0.5 becomes
		// -1..1.
		cam.projectionMatrix =  m3 *m2* m ;
	}

    
}
