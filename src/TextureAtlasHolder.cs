/*
 * Holds a reference to an atlas texture assigned in the inspector.
 */
using UnityEngine;

public class TextureAtlasHolder : MonoBehaviour
{
	public Texture2D	atlasTexture;
}
