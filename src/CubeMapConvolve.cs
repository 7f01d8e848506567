/*
 * Blurs a cubemap by rendering the surrounding sky many times from slightly rotated views and
 * averaging the results. Setting restart allocates one accumulator per face, sized width times
 * height. Each frame then takes up to samplesPerFrame samples. Each sample rotates this transform
 * at random, passes the matrix to the skybox material as "skycubeRotation", renders into the
 * cubemap and adds all six faces. When sampleIdx reaches numSamples, the sums are scaled,
 * brightness-shaped and tinted, written back into the cubemap, and the GameObject is destroyed.
 */
using UnityEngine;

public class CubeMapConvolve : MonoBehaviour {

    public Cubemap cubeMap; 
    // temporary camera to snapshot the environment - just a camera thats spinning on the spot
    Camera myCamera;
    Skybox skybox;
    Material skyboxMat;
    Color[] plusX;
    Color[] minusX;
    Color[] plusY;
    Color[] minusY;
    Color[] plusZ;
    Color[] minusZ;
    int sampleIdx;
    public int numSamples = 250;
    public float blurAngle = 10;
    public float inputPower = 2.0f;
    public float finalPower = 0.5f;
    public float finalMul = 1.0f;
    public float finalScale = 1.0f;
    public int samplesPerFrame = 10;
    public bool restart;
    bool allDone;
	// Use this for initialization
	void Start () {
        restart = false;
        // Nothing is sampled until restart is set to true, from the inspector or from another
        // script.
        allDone = true;
        // The Camera and Skybox must be on this same GameObject, or these lookups come back empty.
        myCamera = GetComponent<Camera>();
        skybox = GetComponent<Skybox>();
        skyboxMat = skybox.material;
    }

    /// <summary>
    /// Adds each src pixel to dst after rescaling it so its luminance L (the mean of r, g and b,
    /// floored at 1e-7) becomes L^inputPower. For example, with inputPower 2 a pixel at L 0.5 is
    /// added at 0.25/0.5, which is half strength, so bright samples outweigh dim ones. The loop
    /// runs over dst.Length, so src must be at least as long.
    /// </summary>
    void AddColours(Color[] dst, Color[] src)
    {
        int num = dst.Length;
        for (int i = 0; i < num; ++i)
        {
            float luminance = Mathf.Max((src[i].r + src[i].g + src[i].b) / 3.0f, 0.0000001f);
            float pLum = Mathf.Pow(luminance, inputPower);            
            dst[i] += src[i] * (pLum / luminance);
        }        
    }

    /// <summary>
    /// Multiplies each pixel by mul, remaps its luminance L to L^pow, then multiplies by tint and
    /// scale. With pow 0.5, a pixel at L 0.25 ends at 0.5, a factor of 2.
    /// </summary>
    void MulColours(Color[] dst, float mul, float scale, float pow)
    {
        int num = dst.Length;
        for (int i = 0; i < num; ++i)
        {
            dst[i] *= mul;  
            float luminance = Mathf.Max((dst[i].r + dst[i].g + dst[i].b) / 3.0f, 0.0000001f);
            float pLum = Mathf.Pow(luminance, pow);
            dst[i] = tint * dst[i] * scale * (pLum / luminance);
        }
    }

    /// <summary>
    /// Multiplies every output pixel in MulColours, so its colour and alpha both reach the baked
    /// cubemap.
    /// </summary>
    public Color tint;
    // Update is called once per frame
    void Update ()
    {
        // Starts a fresh bake from zero, even if one is running. The new accumulators are
        // zero-filled and sized to the cubemap's current faces.
        if (restart)
        {
            restart = false;
            allDone = false;
            sampleIdx = 0;
            int w = cubeMap.width;
            int h = cubeMap.height;
            int num = w * h;
            plusX = new Color[num];
            plusY = new Color[num];
            plusZ = new Color[num];
            minusX = new Color[num];
            minusY = new Color[num];
            minusZ = new Color[num];
        }
		if (!allDone)
        {
            // sampleIdx advances on every iteration. With 250 samples at 10 per frame, sampling
            // covers 25 frames and the bake runs at the first iteration of the 26th; later
            // iterations in that frame match neither branch.
            for (int j = 0; j < samplesPerFrame; ++j)
            {
                if(sampleIdx < numSamples)
                {
                    if (j == 0)
                    {
                        Starship.Log("Sample " + sampleIdx);
                    }
                    // rotation - reset to identity, then pick a random rotation within the blur angle
                    transform.rotation = Quaternion.identity;
                    // Moves blurAngle/360 of the way from identity toward a uniformly random
                    // rotation; with blurAngle 10 that is 1/36 of the way.
                    Quaternion q = Quaternion.Slerp(Quaternion.identity, Random.rotationUniform, blurAngle / 360.0f);
                    transform.rotation = q;
                    // RenderToCubemap renders world-aligned faces, so the rotation reaches the
                    // image through this material matrix rather than through the camera.
                    skyboxMat.SetMatrix("skycubeRotation", transform.localToWorldMatrix);
                    // render into cubemap
                    myCamera.RenderToCubemap(cubeMap);
                    // add the colours
                    AddColours(plusX, cubeMap.GetPixels(CubemapFace.PositiveX));
                    AddColours(plusY, cubeMap.GetPixels(CubemapFace.PositiveY));
                    AddColours(plusZ, cubeMap.GetPixels(CubemapFace.PositiveZ));
                    AddColours(minusX, cubeMap.GetPixels(CubemapFace.NegativeX));
                    AddColours(minusY, cubeMap.GetPixels(CubemapFace.NegativeY));
                    AddColours(minusZ, cubeMap.GetPixels(CubemapFace.NegativeZ));
                }
                else if (sampleIdx == numSamples)
                {
                    Starship.Log("Baking cubemap");
                    // scale by sample count
                    float mul = finalMul / (float)numSamples;
                    MulColours(plusX, mul, finalScale, finalPower);
                    MulColours(plusY, mul, finalScale, finalPower);
                    MulColours(plusZ, mul, finalScale, finalPower);
                    MulColours(minusX, mul, finalScale, finalPower);
                    MulColours(minusY, mul, finalScale, finalPower);
                    MulColours(minusZ, mul, finalScale, finalPower);
                    // set values in actual cubemap
                    cubeMap.SetPixels(plusX, CubemapFace.PositiveX);
                    cubeMap.SetPixels(plusY, CubemapFace.PositiveY);
                    cubeMap.SetPixels(plusZ, CubemapFace.PositiveZ);
                    cubeMap.SetPixels(minusX, CubemapFace.NegativeX);
                    cubeMap.SetPixels(minusY, CubemapFace.NegativeY);
                    cubeMap.SetPixels(minusZ, CubemapFace.NegativeZ);
                    // Uploads the pixels set above to the GPU copy of the cubemap.
                    cubeMap.Apply();
                    // auto cleanup
                    Destroy(gameObject);
                    allDone = true;
                    // free memory
                    plusX = null;
                    plusY = null;
                    plusZ = null;
                    minusX = null;
                    minusY = null;
                    minusZ = null;
                }

                sampleIdx += 1;
            }
        }
	}
}
