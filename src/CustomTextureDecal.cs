/*
 * Applies a texture fetched from a SuitCustomizer by customDecalTextureName to every mesh and
 * skinned mesh material under this object or an external target. It also swaps shaders where
 * needed and sets texture offset, scale and rotation. Awake marks the component as awake and runs
 * the first refresh, and SetCustomisation or RefreshCustomTexture can repeat it later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CustomTextureDecal : MonoBehaviour
{
	public string customDecalTextureName;

	public Vector2 m_textureScale;

	public Vector2 m_textureOffset;

	public float m_textureRot;

	public bool m_hasWoken;

	public GameObject m_externalTarget;

	/// <summary>
	/// Filled on first use and only rebuilt while null, so renderers added afterwards are not
	/// picked up.
	/// </summary>
	private Material[] m_instanceMaterials;

	public void SetCustomisation()
	{
		RefreshMaterials();
		RefreshCustomTexture();
	}

	private void Awake()
	{
		m_hasWoken = true;
		InitDecal();
	}

	private void InitDecal()
	{
		RefreshCustomTexture();
	}

	private void CheckInstanceMaterials()
	{
		if (m_instanceMaterials != null)
		{
			return;
		}
		List<Material> list = new List<Material>();
		// The search starts at the external target when one is set, otherwise at this object, and
		// it includes inactive children.
		GameObject gameObject = ((!(m_externalTarget != null)) ? base.gameObject : m_externalTarget);
		SkinnedMeshRenderer[] skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
		{
			list.AddRange(skinnedMeshRenderer.materials);
		}
		MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
		foreach (MeshRenderer meshRenderer in meshRenderers)
		{
			list.AddRange(meshRenderer.materials);
		}
		// This is assigned before the nested refresh calls, so when they re-enter this method they
		// return at the null check instead of recursing again.
		m_instanceMaterials = list.ToArray();
		RefreshMaterials();
		RefreshCustomTexture();
	}

	private void RefreshMaterials()
	{
		CheckInstanceMaterials();
	}

	public void RefreshCustomTexture(SuitCustomizer overideSuitCustomizer = null)
	{
		// Refreshes requested before Awake are ignored.
		if (!m_hasWoken || !SuitCustomizer.enableCustomSuitTextures)
		{
			return;
		}
		if (overideSuitCustomizer == null)
		{
			if (!Singleton<SuitCustomizer>.Exists())
			{
				return;
			}
			overideSuitCustomizer = Singleton<SuitCustomizer>.Instance;
		}
		CheckInstanceMaterials();
		Texture2D customSuitTexture = overideSuitCustomizer.GetCustomSuitTexture(customDecalTextureName, false);
		if (customSuitTexture == null)
		{
			return;
		}
		Shader bumpedTransAlphaTest = overideSuitCustomizer.m_customDrawTextureBumpedDiffuseAlphaTest;
		Shader bumpedTrans = overideSuitCustomizer.m_customDrawTextureBumpedDiffuse;
		foreach (Material material in m_instanceMaterials)
		{
			// Materials already using either customizer shader keep it. The loading icon shader is
			// left alone, alpha-test materials get the alpha-test variant and all others get the
			// plain one.
			if (material.shader != bumpedTrans && material.shader != bumpedTransAlphaTest)
			{
				switch (material.shader.name)
				{
				case "Custom/LoadingIcon":
					break;
				case "Custom/Transparent/SLM_AlphaTestBumpedDiffuse":
					material.shader = bumpedTransAlphaTest;
					break;
				default:
					material.shader = bumpedTrans;
					break;
				}
			}
			// Converts degrees to radians. For example, m_textureRot = 90 gives the vector (0, 1,
			// -1, 0).
			float sin = Mathf.Sin(m_textureRot * ((float)Math.PI / 180f));
			float cos = Mathf.Cos(m_textureRot * ((float)Math.PI / 180f));
			// Materials with a _DirectColor slot take the texture there; the rest use _MainTex.
			if (material.HasProperty("_DirectColor"))
			{
				material.SetTexture("_DirectColor", customSuitTexture);
				material.SetTextureOffset("_DirectColor", m_textureOffset);
				material.SetTextureScale("_DirectColor", m_textureScale);
				material.SetVector("_DirectColor_ST_R", new Vector4(cos, sin, 0f - sin, cos));
			}
			else
			{
				material.SetTexture("_MainTex", customSuitTexture);
				material.SetTextureOffset("_MainTex", m_textureOffset);
				material.SetTextureScale("_MainTex", m_textureScale);
				material.SetVector("_MainTex_ST_R", new Vector4(cos, sin, 0f - sin, cos));
			}
		}
	}
}
