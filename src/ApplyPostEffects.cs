/*
 * Runs a three-pass post effect on the camera image, in the editor as well as in play mode. The
 * first two passes filter the frame into two 512x512 temporary textures in turn. The third pass
 * combines the source with the second result, passed as _BlurTex, using the public float settings
 * copied into the material each frame. Start turns the component off where image effects or the
 * shader are unsupported, and asks the camera for a depth texture.
 */
using UnityEngine;


[ExecuteInEditMode]
public class ApplyPostEffects : MonoBehaviour {
	
	public Shader curShader; 

    [HideInInspector] 
    public RenderTexture blurHRenderTexture;
    [HideInInspector]
    public RenderTexture blurVRenderTexture;

    public float innerVignette = 0;

    public float outerVignette = 0f;

    public float blurCoefficient = 0;

    public float focusDistance = 0;

    public float near = 0;

	public float far;

	public float ppm = 0;

    private Material curMaterial;

	/// <summary>
	/// Created on first use and hidden from saving. OnDisable destroys it, and the next access
	/// builds a new one from curShader.
	/// </summary>
	Material material
	{
		get
		{
			if (curMaterial == null)
			{
				curMaterial = new Material(curShader);
				curMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
			
			return curMaterial;
		}
	}

    // copy dof properties from another instance
    public void CopyFrom(ApplyPostEffects instance)
    {
        curShader  = instance.curShader;
        innerVignette = instance.innerVignette;
        outerVignette = instance.outerVignette;
        blurCoefficient  = instance.blurCoefficient;
        focusDistance  = instance.focusDistance;
        near = instance.near;
        far = instance.far;
        ppm = instance.ppm;
    }

    public void Awake()
    {
    }

	// Use this for initialization
	void Start ()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            Starship.Log("not supported");
            return;
        }

        if (!curShader || !curShader.isSupported)
        {
            enabled = false;
            Starship.Log("not supported");
        }

        GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}

    private void Update()
    {
        // Clamped every frame so that values typed into the inspector stay within 0 to 1 before
        // OnRenderImage sends them.
        innerVignette = Mathf.Clamp01(innerVignette);
        outerVignette = Mathf.Clamp01(outerVignette);
    }

	void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {

	    if (curShader != null)
	    {
            material.SetFloat("_InnerVignetting", innerVignette);
            material.SetFloat("_OuterVignetting", outerVignette);
            material.SetFloat("_BlurCoefficient", blurCoefficient);
            material.SetFloat("_FocusDistance", focusDistance);
            material.SetFloat("_Near", near);
            material.SetFloat("_Far", far);
            material.SetFloat("_PPM", ppm);

	        blurHRenderTexture = RenderTexture.GetTemporary(512, 512, 24);
            Graphics.Blit(sourceTexture, blurHRenderTexture, material, 0);

            blurVRenderTexture = RenderTexture.GetTemporary(512, 512, 24);
            Graphics.Blit(blurHRenderTexture, blurVRenderTexture, material, 1);

            // Released only after the second pass has read it, so each temporary is handed back in
            // the same frame it was taken.
            RenderTexture.ReleaseTemporary(blurHRenderTexture);

	        material.SetTexture("_BlurTex", blurVRenderTexture);
	        Graphics.Blit(sourceTexture, destTexture, material, 2);

            // Released after the final pass, because pass 2 samples it through _BlurTex.
            RenderTexture.ReleaseTemporary(blurVRenderTexture);
	    }
	    else
	    {
	        Graphics.Blit (sourceTexture, destTexture, material);
	    }
	}

	void OnDisable ()
	{
		if(curMaterial)
		{
			DestroyImmediate (curMaterial);	
		}
        
	}
}
