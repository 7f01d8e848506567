/*
 * Tints a crafting tool's child materials with a darkened chalk colour and pulses a shader flash
 * colour while it is selected. Start passes stickable objects to the spawn manager's precursor
 * shader and otherwise runs SetupMaterials, which caches the child renderers' materials in
 * m_objMats for Update and EndSelectFlash to recolour.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingObj : MonoBehaviour
{
	private const float toolColourMul = 0.65f;
	public float brushWidth = 0.025f;
	public bool stickable = false;
	public Color32 chalkColour;
	public bool doesCut = false;
	public bool requiresAttachment = false;
	
	[System.NonSerialized]
	public int m_drawingBoardSaveID = 0;

	private Color matCol;
	private MeshRenderer mr;
	[System.NonSerialized]
	public bool m_isCurrentlyStuckOn = false;

	[System.NonSerialized]
	public StickOnPieceAnchor[] m_pieceAnchors;
	private Material[] m_objMats;
	private bool m_materialsSetup = false;
	private bool isFlashing = false;
	private float flashTimer = 0f;

	private static Color deselectHighlightColour = new Color(0.5f, 0.5f, 0.5f, 1f);

	private void Start()
	{
		if(stickable)
		{
			CraftMaterialSpawnManager.SetPrecursorShader(this.gameObject);
		}
		else
		{
			SetupMaterials();
		}
	}
	
	public void SetupMaterials()
	{
		if(m_materialsSetup)
		{
			return;
		}
		List<Material> mats = new List<Material>();
		foreach (MeshRenderer mr in this.GetComponentsInChildren<MeshRenderer>(true))
		{
			mats.AddRange(mr.materials);
		}
		m_objMats = mats.ToArray();
		matCol = chalkColour;
		// Colour multiplication also scales alpha, so chalk (200,100,0,255) becomes about
		// (0.51,0.25,0,0.65).
		matCol *= toolColourMul;
		// Cutting tools, or chalk whose alpha byte is 121 to 134, get a flat grey instead.
		if(doesCut || ((chalkColour.a > 120) && (chalkColour.a < 135)))
		{
			matCol = new Color(toolColourMul, toolColourMul, toolColourMul, 1f);
		}
		
		foreach(Material mat in mats)
		{
			mat.shader = Shader.Find("Custom/SLM_CraftingToolObj");
			mat.color = matCol;
            mat.SetColor("_FlashColor", deselectHighlightColour);
		}
	}

	void Update()
	{
		if (isFlashing)
		{
			// Pulse between a darkened and the full chalk colour.
			float t = Mathf.Sin(flashTimer) * 0.5f + 0.5f;
			// Remaps the 0..1 wave to 0.5..1, so the flash never drops below half the chalk
			// colour.
			t = t * 0.5f + 0.5f;
			foreach (Material mat in m_objMats)
			{
				mat.SetColor("_FlashColor", Color.Lerp(Color.black, chalkColour, t));
			}

			// At 6 radians per second one pulse lasts about 1.05 seconds.
			flashTimer += Time.deltaTime * 6f;
		}
	}

	public void BeginSelectFlash()
	{
		flashTimer = 0f;
		isFlashing = true;
	}

	public void EndSelectFlash()
	{
		isFlashing = false;

		foreach (Material mat in m_objMats)
		{
			mat.SetColor("_FlashColor", deselectHighlightColour);
		}
	}
}
