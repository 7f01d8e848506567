/*
 * Declares PartMapping, a serializable record nested in an otherwise empty MonoBehaviour, pairing
 * a mesh name with part-colour, custom-texture, texture placement, saturation and lightness
 * settings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeroSuitCustomizerMappings : MonoBehaviour {

	[System.Serializable]
	public class PartMapping {
		public string m_meshName;
		public bool usePartColours;
		public string PartName;
		public bool useCustomSuitTexture;
		public string customSuitTextureName;
		public Vector2 m_textureScale;
		public Vector2 m_textureOffset;
		public float m_textureRot;
		public float m_saturation;
		public float m_lightness;
	}
}
