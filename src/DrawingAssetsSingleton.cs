using UnityEngine;

/*
 Stores several assets that are required by each pen/stamp.
 */
public class DrawingAssetsSingleton : Singleton< DrawingAssetsSingleton >
{
    /// <summary>
    /// Shader used for finished cardboard ornaments with chalk and draw layers.
    /// </summary>
    public Shader   						cardboardObjShader;
    public UnityEngine.Object				canvasCameraPrefab;
	public Texture2D						chalkTexture;
	public Material							brushMaterial;
}
