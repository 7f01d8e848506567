/*
 * Recolours weapon visuals from the player's suit colours when the object wakes, and again each
 * time Go is called. Three serialized arrays describe material tints, particle start colours and
 * trail colours. Each entry reads its hue provider's colour and converts it to HSL. It then
 * replaces lightness, and for coloured sources saturation, with its own tuned values, converts
 * back to RGB and applies the result. OnValidate clamps those tuned values to 0–1 when they are
 * edited.
 */
using UnityEngine;

public class PlayerWeaponCustomizationHack : MonoBehaviour
{
	[System.Serializable]
	public class TextureRecolourData
	{
		public Renderer m_renderer;
		public int m_materialIndex;
		public PlayerWeaponCustomizationHueProvider m_hueProvider;
		public string m_tintParam = "_TintColor";
		public float m_lightness = 0.65f;
		public float m_saturation = 1.0f;

		/// <summary>
		/// Clamps lightness and saturation to 0–1 so edited values remain valid HSL components.
		/// </summary>
		public void Validate()
		{
			m_lightness = Mathf.Clamp01(m_lightness);
			m_saturation = Mathf.Clamp01(m_saturation);
		}

		public void Go()
		{
			if (m_renderer == null)
			{
				Starship.LogWarning("PlayerWeaponCustomizationHack.TextureRecolourData : m_renderer is null (this is valid in some cases).");
				return;
			}

			// The index is checked against sharedMaterials before the renderer's materials are
			// touched.
			if (m_materialIndex < 0 || m_materialIndex >= m_renderer.sharedMaterials.Length)
			{
				Starship.Assert(false, "PlayerWeaponCustomizationHack.TextureRecolourData : m_materialIndex is out of bounds");
				return;
			}

			// newHSL will be all 1s if no provider is set, or the provider's colour is black or white.
			Vector3 newHSL = Vector3.one;

			if (m_hueProvider != null)
			{
				newHSL = RGBToHSL.ConvertRGBToHSL(m_hueProvider.colour);
			}

			// Only hue-bearing colours keep saturation. A near-grey source (saturation at most
			// 0.01) or a near-black or near-white one (lightness outside 0.01–0.99) becomes grey.
			// With defaults, pure red (0,1,0.5) becomes (0,1,0.65), while the no-provider
			// Vector3.one has lightness 1 and becomes a 0.65 grey.
			if (newHSL.y > 0.01f && newHSL.z > 0.01f && newHSL.z < 0.99f)
			{
				newHSL.y = m_saturation;
			}
			else
			{
				newHSL.y = 0.0f;
			}

			// Lightness always comes from this entry, not from the source colour, so every
			// recoloured part uses its tuned brightness.
			newHSL.z = m_lightness;

			Color newColour = RGBToHSL.ConvertHSLToRGB(newHSL);

			// This force instantiates a set of the materials, which is required for the customization to run in the game. 
			Material[] materialsArray = m_renderer.materials;

			// Because materials returns the renderer's own instances, the tint below changes only
			// this renderer, not the shared material asset.
			Material material = m_renderer.materials[m_materialIndex];

			if (!material.HasProperty(m_tintParam))
			{
				Starship.Assert(false, "PlayerWeaponCustomizationHack.TextureRecolourData : " + m_tintParam + " is not an existing shader property.");
				return;
			}

			// Alpha is kept from the current tint, so only hue, saturation and lightness change.
			newColour.a = material.GetColor(m_tintParam).a;

			material.SetColor(m_tintParam, newColour);
		}
	}

	[System.Serializable]
	public class ParticleSystemRecolourData
	{
		public ParticleSystem m_particleSystemInstance;
		public PlayerWeaponCustomizationHueProvider m_hueProvider;
		public float m_lightness = 0.65f;
		public float m_saturation = 1.0f;

		public void Validate()
		{
			m_lightness = Mathf.Clamp01(m_lightness);
			m_saturation = Mathf.Clamp01(m_saturation);
		}

		public void Go()
		{
			if (m_particleSystemInstance == null)
			{
				Starship.LogWarning("PlayerWeaponCustomizationHack.ParticleSystemRecolourData : m_particleSystemInstance is null (this is valid on some cases).");
				return;
			}

			// newHSL will be all 1s if no provider is set, or the provider's colour is black or white.
			Vector3 newHSL = Vector3.one;

			if (m_hueProvider != null)
			{
				newHSL = RGBToHSL.ConvertRGBToHSL(m_hueProvider.colour);
			}

			if (newHSL.y > 0.01f && newHSL.z > 0.01f && newHSL.z < 0.99f)
			{
				newHSL.y = m_saturation;
			}
			else
			{
				newHSL.y = 0.0f;
			}

			newHSL.z = m_lightness;

			Color newColour = RGBToHSL.ConvertHSLToRGB(newHSL);

			// The start colour takes the alpha produced by the conversion, unlike the tint and
			// trail recolourers, which keep the existing alpha.
			m_particleSystemInstance.startColor = newColour;
		}
	}

	[System.Serializable]
	public class UberTrailRecolourData
	{
		public UberTrailEffect m_uberTrail;
		public PlayerWeaponCustomizationHueProvider m_hueProvider;
		public float m_lightness = 0.65f;
		public float m_saturation = 1.0f;

		public void Validate()
		{
			m_lightness = Mathf.Clamp01(m_lightness);
			m_saturation = Mathf.Clamp01(m_saturation);
		}

		public void Go()
		{
			if (m_uberTrail == null)
			{
				Starship.LogWarning("PlayerWeaponCustomizationHack.UberTrailRecolourData : m_uberTrail is null (this is valid in some cases).");
				return;
			}

			// newHSL will be all 1s if no provider is set, or the provider's colour is black or white.
			Vector3 newHSL = Vector3.one;

			if (m_hueProvider != null)
			{
				newHSL = RGBToHSL.ConvertRGBToHSL(m_hueProvider.colour);
			}

			if (newHSL.y > 0.01f && newHSL.z > 0.01f && newHSL.z < 0.99f)
			{
				newHSL.y = m_saturation;
			}
			else
			{
				newHSL.y = 0.0f;
			}

			newHSL.z = m_lightness;

			Color newColour = RGBToHSL.ConvertHSLToRGB(newHSL);

			// The trail's existing alpha is carried over, as with the material tint.
			newColour.a = m_uberTrail.trailColour.a;

			m_uberTrail.SetTrailColour(newColour);
		}
	}

	[SerializeField] TextureRecolourData[] m_shaderTintData;
	[SerializeField] ParticleSystemRecolourData[] m_particleSystemRecolourData;
	[SerializeField] UberTrailRecolourData[] m_uberTrailRecolourData;

	/// <summary>
	/// Editor callback run when serialized values change; the null checks cover arrays not yet
	/// created.
	/// </summary>
	void OnValidate()
	{
		if (m_shaderTintData != null)
		{
			foreach (TextureRecolourData data in m_shaderTintData)
			{
				data.Validate();
			}
		}

		if (m_particleSystemRecolourData != null)
		{
			foreach (ParticleSystemRecolourData data in m_particleSystemRecolourData)
			{
				data.Validate();
			}
		}

		if (m_uberTrailRecolourData != null)
		{
			foreach (UberTrailRecolourData data in m_uberTrailRecolourData)
			{
				data.Validate();
			}
		}
	}

	void Awake()
	{
		Go();
	}

	/// <summary>
	/// Runs entries in array order: tints first, then particles, then trails. An entry with a
	/// missing target or a bad index returns early without stopping the rest.
	/// </summary>
	public void Go()
	{
		if (m_shaderTintData != null)
		{
			foreach(TextureRecolourData data in m_shaderTintData)
			{
				data.Go();
			}
		}
		if (m_particleSystemRecolourData != null)
		{
			foreach (ParticleSystemRecolourData data in m_particleSystemRecolourData)
			{
				data.Go();
			}
		}
		if (m_uberTrailRecolourData != null)
		{
			foreach (UberTrailRecolourData data in m_uberTrailRecolourData)
			{
				data.Go();
			}
		}
	}
}
