/*
 * Builds a soft white shadow texture from an object's silhouette. Start only records the centre of
 * mass of the first Rigidbody found among its children. EnableDropShadow moves the object's mesh
 * renderers onto the DropShadowObjects layer, renders them with shadowCamera into a 64x64
 * temporary texture and then restores their layers. It copies the image into a Texture2D and
 * passes it to ChromaKeyAndBlur, which turns coverage into a blurred alpha mask.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectDropShadow : MonoBehaviour 
{

	public Vector3 principalAxis;
	public float shadowWorldY;
	public GameObject shadowQuadPrefab;
	
	public Camera shadowCamera;
	GameObject m_shadowQuad;
	
	Vector3 m_localCentreOfMass;
	void Start () 
    {
		CreateShadow();
	}

    void LateUpdate()
    {
    }
	
    void CreateShadow()
    {
        m_localCentreOfMass = Vector3.zero;

        Rigidbody rb = gameObject.GetComponentInChildren<Rigidbody>(true);

        if (rb != null) 
		{
			m_localCentreOfMass = rb.centerOfMass;
		}
	}

	void EnableDropShadow()
	{
        RenderTexture rt = RenderTexture.GetTemporary(64,64);
        shadowCamera.targetTexture = rt;

		// We temporarily set the layer to a uniquely-existing one called
		// 'DropShadowObjects' and set the camera to see only that one.

		Dictionary<GameObject, int> layerCache = new Dictionary<GameObject, int>();

		int shadowLayer = LayerMask.NameToLayer ("DropShadowObjects");
		
		MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer r in renderers)
        {
			layerCache.Add(r.gameObject, r.gameObject.layer);
			r.gameObject.layer = shadowLayer;
        }

        shadowCamera.Render();

		// Revert all the objects back to their original layers.
		foreach (KeyValuePair<GameObject,int> kvp in layerCache)
		{
			kvp.Key.layer = kvp.Value;
		}

        // The render texture is read back before it is released.
        Texture2D computedTexture = RenderTextureToTexture2D.ToTexture2D(rt, TextureFormat.ARGB32, false);
        computedTexture.name = "ObjectDropShadow";
        RenderTexture.ReleaseTemporary(rt);
        ChromaKeyAndBlur(computedTexture);
	}
	
    void ChromaKeyAndBlur(Texture2D tex)
    {
        // Rows and columns share one index stride of texSize, so the texture must be square.
        Starship.Assert(tex.width == tex.height, "Blur only works on square texture");
        System.Int32 a, b, c;
        System.Int32 texSize = tex.width;
        Color32[] buff = tex.GetPixels32();
        int buffer_length = buff.Length;
        float[] a0 = new float[buffer_length];
        float[] b0 = new float[buffer_length];

        for (a = 0; a < buffer_length; a++)
        {
            Color32 px = buff[a];
            // Pure magenta, 255/0/255, marks empty background and gives coverage 0. Any other
            // colour, even 254/0/255, counts as covered.
            a0[a] = (px.r == 255 && px.g == 0 && px.b == 255) ? 0.0f : 1.0f;
        }
        // Binomial weights that sum to 1024, the divisor used in both passes.
        float[] weights = { 1.0f, 10.0f, 45.0f, 120.0f, 210.0f, 252.0f, 210.0f, 120.0f, 45.0f, 10.0f, 1.0f };
        Starship.Assert(weights.Length % 2 == 1, "Only odd kernel sizes are supported");
        var kernelRadius = (weights.Length - 1) / 2;
        {
            for (c = 0; c < texSize; ++c)
            {
                for (b = 0; b < texSize; ++b)
                {
                    int minx = Mathf.Max(0, b - kernelRadius);
                    int maxx = Mathf.Min(texSize, b + kernelRadius);
                    float val = 0.0f;
                    // Offset into the weights when the window is clipped at the left edge: b 2
                    // with radius 5 gives minx 0 and starts at weights[3]. Clipped taps are not
                    // renormalised, so coverage drops near the border.
                    int weightIndex = minx - (b - kernelRadius);
                    for (a = minx; a < maxx; ++a)
                    {
                        val += a0[c * texSize + a] * weights[weightIndex++];
                    }
                    val /= (float)1024.0f;
                    b0[c * texSize + b] = val;
                }
            }
            // The vertical pass reads the horizontal result from b0 and writes the final coverage
            // back into a0.
            for (b = 0; b < texSize; ++b)
            {
                for (c = 0; c < texSize; ++c)
                {
                    int miny = Mathf.Max(0, c - kernelRadius);
                    int maxy = Mathf.Min(texSize, c + kernelRadius);
                    float val = 0.0f;
                    int weightIndex = miny - (c - kernelRadius);
                    for (a = miny; a < maxy; ++a)
                    {
                        val += b0[a * texSize + b] * weights[weightIndex++];
                    }
                    val /= (float)1024.0f;
                    a0[c * texSize + b] = val;
                }
            }
        }
        Color32 pixel = new Color32(255, 255, 255, 255);
        for (a = 0; a < buffer_length; a++)
        {
            // Every pixel becomes white, with alpha taken from coverage; 0.5 gives 127 because the
            // byte cast truncates.
            pixel.a = (byte)(a0[a] * 255);
            buff[a] = pixel;
        }
        tex.SetPixels32(buff);
        tex.Apply();
    }
}
