/*
 * Shrinks the camera image down a 64-to-1 pixel pyramid, runs the 1x1 result through a smoothing
 * pass into a persistent 1x1 texture, then shades the full frame using that texture and the public
 * settings. Every entry point checks QualityDetection.postSupported, and several disable the
 * component when it is false. Awake snapshots the inspector values and Start creates the
 * persistent texture and the material. OnRenderImage assumes both already exist.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MyTonemap : MonoBehaviour
{
    /// <summary>
    /// Inspector values captured once in Awake and exposed read-only by the properties below, so
    /// later runtime edits to the public fields don't change them.
    /// </summary>
    private UnityEngine.Color m_originalTintColor;
    private float m_originalLumMul;
    private float m_originalVignetteMul;
    private float m_originalColorPower;
    private float m_originalSaturation;
    private float m_originalMinMul;
    private float m_originalMaxMul;

    public Color originalTintColor { get { return m_originalTintColor; } }
    public float originalLumMul { get { return m_originalLumMul; } }
    public float originalVignetteMul { get { return m_originalVignetteMul; } }
    public float originalColorPower { get { return m_originalColorPower; } }
    public float originalSaturation { get { return m_originalSaturation; } }
    public float originalMinMul { get { return m_originalMinMul; } }
    public float originalMaxMul { get { return m_originalMaxMul; } }

	/// <summary>
	/// Sent to the shader as FadeAlpha on every OnRenderImage; Awake starts it at 1.
	/// </summary>
	float fadeAlpha = 0.0f;

	/// <summary>
	/// Only stores the values; they reach the material on the next OnRenderImage.
	/// </summary>
	public void SetScreenFade(Color targetColour, float fadeAlpha)
	{
		this.fadeTargetColour = targetColour;		
		this.fadeAlpha = fadeAlpha;
	}

    // These are in the same order that the passes appear in the shader, as they are referenced by index
    private enum tonemappass
    {
        fragAdaptive,
        fragSmoothAdapt,
        fragGammaToLinear,
        fragLinearToGamma,
        fragDownsample,
        fragBlur,
        fragDownsample_mult,
		fragAdaptiveNoFade,
		fragAdaptiveNoGrayNoFade,
		fragAdaptiveNoGrayNoFadeNoVignette,
		fragGrayFadeVignette,
    }

	protected bool supportHDRTextures = true;
	protected bool supportDX11 = false;
	protected bool isSupported = true;

    /// <summary>
    /// Reuses m2Create when it already uses s and s is supported, otherwise builds a new unsaved
    /// material. A missing shader disables the component, and an unsupported one goes through
    /// NotSupported, so both return null.
    /// </summary>
    Material CheckShaderAndCreateMaterial (Shader s, Material m2Create)
    {
        if (!s)
        {
			Starship.Log("Missing shader in " + ToString ());
            enabled = false;
            return null;
        }

        if (s.isSupported && m2Create && m2Create.shader == s)
            return m2Create;

        if (!s.isSupported)
        {
            NotSupported ();
			Starship.Log("The shader " + s.ToString () + " on effect "+ToString ()+" is not supported on this platform!");
            return null;
        }
        else
        {
            m2Create = new Material (s);
            m2Create.hideFlags = HideFlags.DontSave;
            if (m2Create)
                return m2Create;
            else return null;
        }
    }

    /// <summary>
    /// Same reuse-or-create rule as CheckShaderAndCreateMaterial, but a missing or unsupported
    /// shader only returns null and leaves the component enabled.
    /// </summary>
    Material CreateMaterial (Shader s, Material m2Create)
    {
        if (!s)
        {
			Starship.Log ("Missing shader in " + ToString ());
            return null;
        }

        if (m2Create && (m2Create.shader == s) && (s.isSupported))
            return m2Create;

        if (!s.isSupported)
        {
            return null;
        }
        else
        {
            m2Create = new Material (s);
            m2Create.hideFlags = HideFlags.DontSave;
            if (m2Create)
                return m2Create;
            else return null;
        }
    }

    /// <summary>
    /// Runs before the fields can be changed at runtime, so the original values are the serialized
    /// ones; the fade starts as white at full alpha.
    /// </summary>
    void Awake ()
    {
        m_originalTintColor = tintColor;
        m_originalLumMul = lumMul;
        m_originalVignetteMul = vignetteMul;
        m_originalColorPower = colorPower;
        m_originalSaturation = Saturation;
        m_originalMinMul = minMul;
        m_originalMaxMul = maxMul;
		fadeTargetColour = Color.white;
		fadeAlpha = 1f;

		if (QualityDetection.postSupported == false)
		{
			gameObject.GetComponent<MyTonemap> ().enabled = false;
		}

    }

	void OnEnable()
	{
		// CheckResources returns this flag, so it follows the global setting each time the
		// component is enabled.
		isSupported = QualityDetection.postSupported;
	}

    /// <summary>
    /// With this set, OnRenderImage still allocates the pyramid, sets every material parameter and
    /// releases the temporaries, but issues no downsample, adapt or final blits.
    /// </summary>
    public bool m_disableAllBlits = false;
	public bool m_disableOnRenderImage = false;
	public bool m_plainBlit = false;

    /// <summary>
    /// Delegates to the overload with no depth requirement.
    /// </summary>
    private bool CheckSupport ()
    {
		if (QualityDetection.postSupported == false)
			return false;
		
        return CheckSupport (false);
    }

    Material tonemapMaterial;

    public Vector4 blurOffsets;
    public Vector4 blurParams;

    public Texture vignetteTexture;
    public float vignetteMul;
    /// <summary>
    /// Creates or reuses tonemapMaterial, then reports isSupported, which NotSupported may have
    /// cleared during that call.
    /// </summary>
    private bool CheckResources ()
    {
		if (QualityDetection.postSupported == false)
			return false;
		
        tonemapMaterial = CheckShaderAndCreateMaterial (tonemapper, tonemapMaterial);
        return isSupported;
    }

    /// <summary>
    /// Chooses the three-blit multitap path in OnRenderImage instead of halving one level at a
    /// time.
    /// </summary>
    public bool FasterDownsample = false;

    /// <summary>
    /// A 1x1 texture created once in Start and kept across frames; it is the smoothing pass's
    /// output and is read by the final pass as _SmallTex.
    /// </summary>
    RenderTexture finalRt;

    public Shader tonemapper;

    void Start ()
    {
		if (QualityDetection.postSupported == false)
		{
			enabled = false;
			return; // exit right away if not supported
		}

		// Start returns early when post effects are off, so finalRt exists only when this line
		// runs.
		finalRt = new RenderTexture (1, 1, 0, RenderTextureFormat.ARGB32);
		finalRt.name = "TonemapPersistantLuminosityTexture";
		finalRt.hideFlags = HideFlags.DontSave;

		CheckResources ();
    }

    /// <summary>
    /// Refreshes the HDR and compute-shader flags, then fails through NotSupported if image effects
    /// or render textures are missing. With needDepth it also requires the Depth format and turns
    /// on the camera's depth texture.
    /// </summary>
    bool CheckSupport (bool needDepth)
    {
		if (QualityDetection.postSupported == false)
			return false;
		
        isSupported = true;
        supportHDRTextures = UnityEngine.SystemInfo.SupportsRenderTextureFormat (UnityEngine.RenderTextureFormat.ARGBHalf);
		// Shader level 50 or higher together with compute shader support.
		supportDX11 = UnityEngine.SystemInfo.graphicsShaderLevel >= 50 && UnityEngine.SystemInfo.supportsComputeShaders;
        if (!UnityEngine.SystemInfo.supportsImageEffects || !UnityEngine.SystemInfo.supportsRenderTextures)
        {
            NotSupported ();
            return false;
        }

        if (needDepth && !UnityEngine.SystemInfo.SupportsRenderTextureFormat (UnityEngine.RenderTextureFormat.Depth))
        {
            NotSupported ();
            return false;
        }

        if (needDepth)
            GetComponent<Camera> ().depthTextureMode |= DepthTextureMode.Depth;

        return true;
    }

    /// <summary>
    /// Adds an ARGBHalf requirement when needHdr is true, on top of the single-argument checks.
    /// </summary>
    bool CheckSupport (bool needDepth, bool needHdr)
    {
		if (QualityDetection.postSupported == false)
			return false;
		
        if (!CheckSupport (needDepth))
            return false;

        if (needHdr && !supportHDRTextures)
        {
            NotSupported ();
            return false;
        }

        return true;
    }

    bool Dx11Support ()
    {
        return supportDX11;
    }

    void ReportAutoDisable ()
    {
		Starship.LogWarning("The image effect " + ToString () + " has been disabled as it's not supported on the current platform.");
    }

    // deprecated but needed for old effect compatibility
    bool CheckShader (Shader s)
    {
		Starship.Log("The shader " + s.ToString () + " on effect "+ToString ()+" is not part of the Unity 3.2+ effects suite anymore. For best performance and quality, please ensure you are using the latest Standard Assets Image Effects (Pro only) package.");

        // Always returns false, disabling the component only when the shader is unsupported.
        if (!s.isSupported)
            NotSupported (); 
        return false;
    }
    /// <summary>
    /// Turns the component off and makes CheckResources report false from then on.
    /// </summary>
    void NotSupported ()
    {
        enabled = false;
        isSupported = false;
    }

    /// <summary>
    /// These go to the shader as _HdrParams = (lumMul, colorPower, 1/colorPower, lumMul); with the
    /// default colorPower 2 that is (1, 2, 0.5, 1), so colorPower must not be 0.
    /// </summary>
    public float lumMul = 1.0f;
    public float colorPower = 2.0f;
    public  float Saturation = 1.0f;

    public Color tintColor = new Color (1.0f,1.0f,1.0f,1.0f);
	

	Color fadeTargetColour = Color.black;

    /// <summary>
    /// Sent as _MinMul, _MaxMul and _AdaptionSpeed just before the smoothing pass into finalRt.
    /// </summary>
    public float minMul = 1.0f;
    public  float maxMul = 5.0f;
    public  float adaptionSpeed = 10.0f;

    public int downsampleDebug = -1;
    public int blurIterations = 1;
    public int blurInputPyramidLevel = -1;

    /// <summary>
    /// When false, nothing is written to destination this frame.
    /// </summary>
    public bool m_doFinalBlit = true;
    void OnRenderImage (RenderTexture source, RenderTexture destination)
    {
		if (QualityDetection.postSupported == false)
		{
			enabled = false;
			Graphics.Blit(source, destination, tonemapMaterial, (int)tonemappass.fragGrayFadeVignette);
			return;
		}
		
		if(m_disableOnRenderImage == true)
			return;

		if (m_plainBlit)
		{
			Graphics.Blit (source, destination, tonemapMaterial, (int)tonemappass.fragAdaptive);
			return;
		}
        
        // The pyramid depth follows from this size: log2(64) gives 6 levels of 32, 16, 8, 4, 2 and
        // 1 pixels, because n doubles from 2 on each pass of the loop.
        int rtLen = 64;

        var format = RenderTextureFormat.ARGB32;

        RenderTexture rtDown4 = RenderTexture.GetTemporary (rtLen, rtLen, 0, format);

        var numh = (int)(UnityEngine.Mathf.Log (rtDown4.width * 1.0f, 2));
        int n = 2;
        RenderTexture[] rtDownArray = new RenderTexture[numh];
        for (int i = 0; i < numh; i++)
        {
            rtDownArray[i] = RenderTexture.GetTemporary (rtDown4.width / (n), rtDown4.width / (n), 0, format);
            n *= 2;
        }
        // Defaults to the 1x1 level; both branches below set it again.
        RenderTexture rt = rtDownArray[numh - 1];

        // Plain copy to 64x64, gamma-to-linear into 32x32, then one halving per level, with the
        // last step to 1x1 using the linear-to-gamma pass instead.
        if (!FasterDownsample)
        {
            if (!m_disableAllBlits)
            {
                Graphics.Blit (source, rtDown4);
                Graphics.Blit (rtDown4, rtDownArray[0], tonemapMaterial, (int)tonemappass.fragGammaToLinear);
            }

            for (int i = 1; i < numh; i++)
            {
                if (!m_disableAllBlits)
                {
                    if (i == numh - 1)
                        Graphics.Blit (rtDownArray[i - 1], rtDownArray[i], tonemapMaterial, (int)tonemappass.fragLinearToGamma);
                    else
                        Graphics.Blit (rtDownArray[i - 1], rtDownArray[i], tonemapMaterial, (int)tonemappass.fragDownsample);
                }
                // Set even when blits are disabled, so rt still ends up as the 1x1 level.
                rt = rtDownArray[i];
            }
        }
        else
        {
            // downscale using a higher order multitap filter. while fast it's not easy to implement because dx
            // can only transfer in units of half pixels (i.e. a pixel in a 256x256 target invokes 128,128; on the source)
            // so we must improvise probable problems away by using more taps than strictly necessary and using the pixelsize adjust knob to cater for it
            // this is the simple effect blit with a 25step gaussian filter for archiving a soft blur that we don't really care about. blitting is
            // still tons faster than using blur which depends o the number of taps and input buffer size.
            if (!m_disableAllBlits)
            {
                // Each Pixelsize set after a blit applies to the next fragDownsample_mult blit.
                // The fixed indices 1, 3 and 5 give 64 to 16 to 4 to 1 and rely on rtLen producing
                // at least six levels.
                Graphics.Blit (source, rtDown4, tonemapMaterial, (int)tonemappass.fragGammaToLinear);
                tonemapMaterial.SetFloat ("Pixelsize", 0.0234375f);

                Graphics.Blit (rtDown4, rtDownArray[1], tonemapMaterial, (int)tonemappass.fragDownsample_mult);
                tonemapMaterial.SetFloat ("Pixelsize", 0.09375f);

                Graphics.Blit (rtDownArray[1], rtDownArray[3], tonemapMaterial, (int)tonemappass.fragDownsample_mult);
                Graphics.Blit (rtDownArray[3], rtDownArray[5], tonemapMaterial, (int)tonemappass.fragLinearToGamma);
            }
            rt = rtDownArray[5];
        }

    
  
		// apply adaption
        tonemapMaterial.SetFloat ("_AdaptionSpeed", adaptionSpeed);
        tonemapMaterial.SetFloat ("_MinMul", minMul);
        tonemapMaterial.SetFloat ("_MaxMul", maxMul);

        // finalRt is the only texture here that outlives the frame.
        finalRt.MarkRestoreExpected (); // don't clear on reuse

        if (!m_disableAllBlits)
            Graphics.Blit (rt, finalRt, tonemapMaterial, (int)tonemappass.fragSmoothAdapt);

        tonemapMaterial.SetVector ("_HdrParams", new Vector4(lumMul, colorPower, 1.0f/colorPower, lumMul));

        tonemapMaterial.SetTexture ("_SmallTex", finalRt);

        tonemapMaterial.SetFloat ("Saturation", Saturation);
        tonemapMaterial.SetTexture ("vignetteTexture", vignetteTexture);
        tonemapMaterial.SetFloat ("vignetteMul", vignetteMul);
		tonemapMaterial.SetColor ("FadeColor", fadeTargetColour); 
		tonemapMaterial.SetFloat ("FadeAlpha", fadeAlpha); 

		// Camera shake offset and scaled velocity to simulate motion blur
		float effect = 0.25f;
		Vector2 offset = Vector2.zero;
		Vector2 velocity = Vector2.zero;
		if (CameraShake.Get () != null)
		{
			offset = CameraShake.Get ().offsetPos;
			velocity = CameraShake.Get ().offsetVel;
		}
		tonemapMaterial.SetVector ("imageOffsetBlur", new Vector4 (offset.x, offset.y, velocity.x * effect, velocity.y * effect));

        if(m_doFinalBlit)
        {		
			// Desaturation takes priority: Saturation below 1 uses fragAdaptiveNoFade, otherwise
			// vignetteMul decides. For example Saturation 1 with vignetteMul 0 selects the pass
			// without gray and without vignette.
			if (Saturation < 1f)
				Graphics.Blit (source, destination, tonemapMaterial, (int)tonemappass.fragAdaptiveNoFade); 
			else
			{
				if (vignetteMul > 0f)
					Graphics.Blit (source, destination, tonemapMaterial, (int)tonemappass.fragAdaptiveNoGrayNoFade);  
				else
					Graphics.Blit (source, destination, tonemapMaterial, (int)tonemappass.fragAdaptiveNoGrayNoFadeNoVignette);  
			}
        }

        // Every temporary is returned each frame and requested again on the next one; finalRt is
        // not among them.
        for (int i = 0; i < numh; i++)
        {
            RenderTexture.ReleaseTemporary (rtDownArray[i]);
        }
        RenderTexture.ReleaseTemporary (rtDown4);
    }

}
