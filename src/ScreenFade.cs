/*
 * Draws a white overlay over the screen, alpha-blended and on top of everything, for as long as
 * its alpha is above zero. OnPostRender starts a coroutine that draws once per frame at end of
 * frame and clears m_Fading when alpha reaches zero. The material comes from inline shader source
 * and is shared statically.
 */
using UnityEngine;
using System.Collections;

// This script is used to create some post-processing that enables screen fades.

public class ScreenFade : MonoBehaviour
{
	Color fadeTargetColour = new Color(1f, 1f, 1f);

	float fadeAlpha = 1f;

	bool m_Fading = false;
	
	static int ID_Colour;

	void Awake()
	{
		fadeTargetColour = Color.white;
      	fadeTargetColour.a = 1f;
	}

	static Material fadeMaterial = null;
  	static void CreateMaterial()
  	{
    	if (!fadeMaterial)
    	{
      		fadeMaterial = new Material("Shader \"Fade/SolidWhite\" {" +
			" Properties { _Colour (\"MainColor\", Color) = (1,1,1,1) }" +
			" SubShader {" +
			" Pass {" +
			" ZWrite off" +
            " ZTest Always" +
            " Cull Off"+
            " Fog { Mode Off }" +
            " Blend SrcAlpha OneMinusSrcAlpha" +
            " Colormask RGBA" +
            " Lighting Off " +
            " Color[_Colour] }}}");

      		fadeMaterial.hideFlags = HideFlags.HideAndDontSave;
      		fadeMaterial.shader.hideFlags = HideFlags.HideAndDontSave; 
      		ID_Colour = Shader.PropertyToID("_Colour");
    	}
  	}

	void Start()
	{
		fadeTargetColour = Color.white;
      	fadeTargetColour.a = 1f;
		m_Fading = false;
		CreateMaterial();
	}

	/// <summary>
	/// Only the alpha is applied; the colour argument is not used, so the overlay stays white.
	/// </summary>
	public void SetScreenFade(Color targetColour, float fadeAlpha)
	{
      	fadeTargetColour.a = fadeAlpha;
	}

	/// <summary>
	/// In LoadOrtho's 0-to-1 space this triangle overhangs and covers the whole viewport.
	/// </summary>
	void DrawPoly()
  	{
    	if (fadeMaterial)
    	{
      		fadeMaterial.SetColor(ID_Colour, fadeTargetColour);
      		fadeMaterial.SetPass(0);
      		GL.PushMatrix();
      		GL.LoadOrtho();
      		GL.Begin(GL.TRIANGLES);
      		GL.Vertex3(0, 0, 0);
      		GL.Vertex3(2, 0, 0);
      		GL.Vertex3(0, 2, 0);
      		GL.End();
      		GL.PopMatrix();
    	}
  	}

	IEnumerator drawfade()
  	{
    	while (fadeTargetColour.a > 0f)
    	{
      		yield return new WaitForEndOfFrame();
      		var previousActive = RenderTexture.active;
      		// Null makes the draw go to the screen; the previous target is put back afterwards.
      		RenderTexture.active = null;
      		DrawPoly();
      		RenderTexture.active = previousActive;
    	}
    	m_Fading = false;
  	}

	void OnPostRender()
	{
		// m_Fading stops a second coroutine from starting while one is still drawing.
		if (!m_Fading && fadeTargetColour.a > 0)
		{
      		m_Fading = true;
      		StartCoroutine(drawfade());
		}
	}
}
