/*
 * Recolours a piece's renderers and can give them a custom suit texture. SetCustomisation stores
 * three target colours and pushes them into per-renderer material copies, which
 * CheckInstanceMaterials gathers once, on first use, from child skinned and plain mesh renderers,
 * inactive ones included. Colours pass through MapColour before reaching the shader.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColourablePiece : MonoBehaviour
{
	public string PartName;

	public bool usePartColours = true;
	public float m_lightnessMul = 1.0f;
	public float m_saturationMul = 1.0f;

	public bool useCustomSuitTexture = false;
	public string customSuitTextureName;
	public Vector2 m_textureScale;
	public Vector2 m_textureOffset;
	public float m_textureRot = 0;

	private Color targetCol1;
	private Color targetCol2;
	private Color targetCol3;

	Material [] m_instanceMaterials = null;

	/// <summary>
	/// Blends from grey towards the input by m_saturationMul, then scales by m_lightnessMul,
	/// keeping the input alpha; e.g. (0.6, 0.3, 0) with saturation 0.5 gives (0.45, 0.3, 0.15), and
	/// lightness 2 makes it (0.9, 0.6, 0.3). Color.Lerp clamps its factor, so saturation above 1
	/// adds nothing.
	/// </summary>
	private Color MapColour(Color input)
	{
		float grey = (input.r + input.g + input.b)/3f;
		Color col0 = new Color(grey,grey,grey,1f);
		Color desat = Color.Lerp(col0,input,m_saturationMul);
		Color result = desat * m_lightnessMul;
		result.a = input.a;
		return result;
	}

	public void SetCustomisation(Color colour1, Color colour2, Color colour3, bool isPresent)
	{
		targetCol1 = colour1;
		targetCol2 = colour2;
		targetCol3 = colour3;

		// The presence flag rides in the first colour's alpha, which MapColour keeps, so DstColor1
		// alpha is 1 when present and 0 when not.
		targetCol1.a = isPresent? 1f : 0f;

		RefreshMaterials();
		RefreshCustomTexture();
	}

	void Awake()
	{
	}

	void CheckInstanceMaterials()
	{
		if (m_instanceMaterials != null) return;

		List<Material> materialList = new List<Material>();

		// SkinnedMeshRenderers that use the crazy shader have something odd: the two-three post-skinning meshes share a material and
		// it seems broke if I changes the instance materials at runtime (altering the shared mat)
		var skin = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach (var ren in skin)
		{
			materialList.AddRange(ren.materials);
		}

		// MeshRenderers can happily have their materials instanced at runtime
		var mesh = GetComponentsInChildren<MeshRenderer>(true);
		foreach (var ren in mesh)
		{
			materialList.AddRange(ren.materials);
		}

		
		// Assigned before the refresh calls below so their own CheckInstanceMaterials calls return
		// early instead of recursing; the first use therefore also applies the current colours and
		// texture.
		m_instanceMaterials = materialList.ToArray();
		RefreshMaterials();
		RefreshCustomTexture();		
	}

	string MyPath()
	{
		return FullPath(this.transform);
	}
	/// <summary>
	/// Builds a slash-separated path from the root down, e.g. a Hand under Arm under Root gives
	/// "Root/Arm/Hand".
	/// </summary>
	public static string FullPath(Transform trn)
	{
		string path = trn.name;
		trn = trn.parent;
		while (trn != null)
		{
			path = trn.name + "/" + path;
			trn = trn.parent;
		}
		return path;
	}


	void RefreshMaterials()
	{
		CheckInstanceMaterials();

		if (!usePartColours)
		{
			return;
		}

		if (m_instanceMaterials == null)
		{
			Starship.LogWarning("Someone is refreshing ColourablePiece materials before Awake!");
			return;
		}

		foreach (var mat in m_instanceMaterials)
		{
			mat.SetColor("DstColor1", MapColour(targetCol1));
			mat.SetColor("DstColor2", MapColour(targetCol2));
			mat.SetColor("DstColor3", MapColour(targetCol3));

			mat.SetFloat("ColorTolerance", 6);
			mat.SetFloat("ColorBias", 3);
		}
	}

	public void RefreshCustomTexture(SuitCustomizer overideSuitCustomizer = null)
	{
		if(!SuitCustomizer.enableCustomSuitTextures || !useCustomSuitTexture)
			return;
		
		if(overideSuitCustomizer == null)
		{
			if(!Singleton<SuitCustomizer>.Exists())
			{
				Starship.LogError("Can't refresh custom texture " + customSuitTextureName + "because no SuitCustomizer");
				return;
			}
			overideSuitCustomizer = Singleton<SuitCustomizer>.Instance;
		}
		
		CheckInstanceMaterials();					

		Texture2D customTexture = overideSuitCustomizer.GetCustomSuitTexture(customSuitTextureName, false);

		if(customTexture == null)
			return;

		var customShader = overideSuitCustomizer.m_customDrawTextureIBLShader;
		
		foreach(var material in m_instanceMaterials)
		{
			if(material.shader != customShader)
				material.shader = customShader;
				
			material.SetTexture("_DirectColor", customTexture);
			material.SetTextureOffset("_DirectColor",m_textureOffset);
			material.SetTextureScale("_DirectColor",m_textureScale);

			// Packs a 2x2 rotation matrix as (cos, sin, -sin, cos); for 90 degrees that is about
			// (0, 1, -1, 0).
			float sinAngle = Mathf.Sin(m_textureRot*Mathf.Deg2Rad);
			float cosAngle = Mathf.Cos(m_textureRot*Mathf.Deg2Rad);
			material.SetVector("_DirectColor_ST_R",new Vector4(cosAngle, sinAngle, -sinAngle, cosAngle));		
		}						
	}
}
