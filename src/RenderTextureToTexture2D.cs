/*
 * Extension methods that fill a Texture2D with one colour and copy between render textures and
 * textures. The read-back path makes the source the active render texture, reads its pixels into
 * the target (resized if needed), applies them, and restores the previously active target.
 */
using UnityEngine;

public static class RenderTextureToTexture2D
{
    //Helper to clear a Texture2D
    public static void Clear(this Texture2D texture, Color32 clearColour)
    {
        int numPixels = texture.width * texture.height;

        // One entry per pixel of the top mip level, each set to clearColour.
        var pixels = new Color32[numPixels];

        for (int i = 0; i < numPixels; i++)
        {
            pixels[i] = clearColour;
        }

        texture.SetPixels32(pixels);

        // Passing true also regenerates the mip chain from the new top level.
        texture.Apply(true);
    }



    /// <summary>
    /// Creates a texture the size of the source and fills it through the overload below; the caller
    /// owns the returned texture.
    /// </summary>
    public static Texture2D ToTexture2D(this RenderTexture sourceTexture, TextureFormat textureFormat, bool generateMipmaps = false)
    {
        Texture2D desTexture = new Texture2D(sourceTexture.width, sourceTexture.height, textureFormat, generateMipmaps);
        desTexture.name = "From RenderTexture.ToTexture2D";

        sourceTexture.ToTexture2D(desTexture);

        return desTexture;
    }

    public static void ToTexture2D(this RenderTexture sourceTexture, Texture2D targetTexture)
    {
        if (targetTexture == null)
        {
            Starship.LogError("This form of ToTexture2D must be called with an existing Texture2D instance");
            return;
        }

        // Saving and restoring the active target leaves the caller's rendering state as it was.
        var cachedRt = RenderTexture.active;

        RenderTexture.active = sourceTexture;

        if (targetTexture.width != sourceTexture.width || targetTexture.height != sourceTexture.height)
        {
            targetTexture.Resize(sourceTexture.width, sourceTexture.height);
        }
        // ReadPixels reads from RenderTexture.active, which is why the source is made active
        // first.
        targetTexture.ReadPixels(new Rect(0, 0, sourceTexture.width, sourceTexture.height), 0, 0);
        targetTexture.Apply(true);

        RenderTexture.active = cachedRt;
    }

    public static void ToRenderTexture(this Texture sourceTexture, RenderTexture targetTexture)
    {
        Graphics.Blit(sourceTexture, targetTexture);
    }
}
