/*
 * Drives a portal quad whose material shows what a separate camera renders into a screen-sized
 * render texture. Start caches shader property IDs, creates the texture and turns the camera off.
 * Each LateUpdate keeps the texture matched to the screen, moves the portal from arrow-key input
 * and pushes the fade and distortion values to the material. FadeIn and FadeOut run a coroutine
 * that moves the fade value toward its target, and FadeOut turns the camera off again once the
 * fade reaches zero.
 */
using UnityEngine;
using System.Collections;

public class TestMovePortal : MonoBehaviour 
{
    public Camera cameraToAlignTo;
    Material portalMat;

    public Vector4 distortionParams;
    public Vector4 distortionParams2;

    float portalfade = 0;
    RenderTexture portalWorldTexture;

    int ID_portalFade;
    int ID_distortionParams;
    int ID_distortionParams2;

	/// <summary>
	/// Axes captured once in Start, so key movement follows the portal's starting orientation even
	/// if it is rotated later.
	/// </summary>
	Vector3 portalForwards;
	Vector3 portalRight;

    public float scaleSpeed = 1f;
    public float scaleMag = 0.2f;

    float startScale = 1f;

    float totT = 0;
    
    public Vector3 animatingScale;

    public float flattenAmount = 0;

    /// <summary>
    /// Divides both screen dimensions for the render texture, e.g. 1920x1080 with a value of 2
    /// gives 960x540.
    /// </summary>
    public static int backBufferDownsize = 1;

    /// <summary>
    /// Fade rate per second, so a full fade from 0 to 1 takes about 0.25 seconds.
    /// </summary>
    float fadeTime = 4f;
    float portalfadetarget = 1;

    void Start () 
    {

		ID_portalFade = Shader.PropertyToID("portalFade");
		ID_distortionParams = Shader.PropertyToID ("distortionParams");
		ID_distortionParams2 = Shader.PropertyToID ("distortionParams2");

		 

        SyncSecondaryCamera syncCamera = cameraToAlignTo.gameObject.GetComponent<SyncSecondaryCamera>();

        if(syncCamera != null)
        {
        }

        RefreshRenderTexture();
        
        startScale = transform.localScale.x;
        portalForwards = transform.forward;
		portalRight = transform.right;


        if (cameraToAlignTo != null)
        {
            // The camera stays off until FadeIn turns it on.
            cameraToAlignTo.gameObject.SetActive(false);
        }
    }

    void RefreshRenderTexture()
    {
		int width =  Screen.width /backBufferDownsize;
		int height =  Screen.height /backBufferDownsize;

        if(portalWorldTexture)
        {
            // A screen resize makes the old texture the wrong size, so it is released and rebuilt
            // below.
            if (portalWorldTexture.width != width || portalWorldTexture.height != height)
            {
                portalWorldTexture.Release();
                portalWorldTexture = null;
            }
        }

        if (!portalWorldTexture)
        {

			portalWorldTexture = new RenderTexture(width, height, 32);
			portalWorldTexture.name = "GalnenixRenderTarget";
			// A new texture must be bound to both the camera and the portal material, or the
			// portal keeps showing the old one.
			cameraToAlignTo.targetTexture = portalWorldTexture;

			portalMat = GetComponent<MeshRenderer>().material;
			portalMat.SetTexture("_PortalImage", portalWorldTexture);

        }

        // Covers a texture object whose GPU contents have been lost; it is created again and
        // rebound.
        if (!portalWorldTexture.IsCreated())
        {

            portalWorldTexture.Create();
            cameraToAlignTo.targetTexture = portalWorldTexture;

            portalMat = GetComponent<MeshRenderer>().material;
            portalMat.SetTexture("_PortalImage", portalWorldTexture);

        }
    }
    
    void LateUpdate()
    {

        // Called every frame so a change in screen size is picked up without a restart.
        RefreshRenderTexture();

        totT += Time.deltaTime;

        if(totT > Mathf.PI*2)
        {
            totT -= Mathf.PI * 2;
        }

        float scaleMul = 1f+(Mathf.Sin(totT*scaleSpeed)*scaleMag);

        //make it scale down at distance

        float minDistanceToScale = -9.15f;
        float maxDistanceToScale = -7.9f;
        float distanceScaleT = Mathf.Clamp01((transform.position.x-minDistanceToScale)/(maxDistanceToScale-minDistanceToScale));

        scaleMul *= 3*distanceScaleT*distanceScaleT-2*distanceScaleT*distanceScaleT*distanceScaleT;

        // Right Shift switches Up/Down from world-up movement to movement along the portal's
        // starting forward axis.
        if (Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKey(KeyCode.UpArrow))
            {
                transform.position = transform.position + portalForwards * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.DownArrow))
            {
                transform.position = transform.position - portalForwards * Time.deltaTime;
            }
        }
        else
        {
            if (Input.GetKey(KeyCode.UpArrow))
            {
                transform.position = transform.position + Vector3.up * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.DownArrow))
            {
                transform.position = transform.position - Vector3.up * Time.deltaTime;
            }
        }

        if (Input.GetKey(KeyCode.RightArrow))
        {
            // Right arrow moves against the stored right axis and left arrow moves along it.
            transform.position = transform.position - portalRight * Time.deltaTime;
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            transform.position = transform.position + portalRight * Time.deltaTime;
        }

        // The w components build up elapsed time for the material's distortion.
        distortionParams.w += Time.deltaTime;
        distortionParams2.w += Time.deltaTime;

        portalMat.SetFloat(ID_portalFade, portalfade);
        portalMat.SetVector(ID_distortionParams,distortionParams);
        portalMat.SetVector(ID_distortionParams2,distortionParams2);
    }
    
    IEnumerator DoFade()
    {

        // Moving by steps can pass the target; the next pass snaps to it, and that ends the loop.
        while(portalfade != portalfadetarget)
        {
            if (portalfadetarget == 1)
            {
                if (portalfade < portalfadetarget)
                {
                    // Fading in
                    portalfade += Time.deltaTime * fadeTime;
                }
                else
                {
                    portalfade = portalfadetarget;
                }
            }
            else
            {
                if (portalfade > portalfadetarget)
                {
                    portalfade -= Time.deltaTime * fadeTime;
                }
                else
                {
                    portalfade = portalfadetarget;
                    // The camera is turned off only on the snap branch of a fade out.
                    cameraToAlignTo.gameObject.SetActive(false);
                }
            }

            yield return null;
        }
    }
    
    public void FadeIn()
    {
        cameraToAlignTo.gameObject.SetActive(true);
        // Stops any running fade by name, which works because fades are started by name, so only
        // one fade changes portalfade at a time.
        StopCoroutine("DoFade");
        portalfadetarget = 1.0f;
        StartCoroutine("DoFade");
       
    }
    
    public void FadeOut()
    {
        StopCoroutine("DoFade");
        portalfadetarget = 0f;
        StartCoroutine("DoFade");

    }
}
