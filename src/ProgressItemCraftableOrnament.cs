/*
 * Craftable ornament that unlocks once its linked playpoints counter reaches a threshold, and that
 * persists whether its prompt has been shown. GetSurfaceMaterial builds a UI material for the
 * ornament, preferring a saved thumbnail image and falling back to a copy of the live
 * drawing-board material. Save keys chain through ProgressItemCraftableBase and ProgressItem, with
 * each layer handling its own field.
 */
using UnityEngine;


public class ProgressItemCraftableOrnament : ProgressItemCraftableBase
{
	public ProgressItemPlaypoints	m_playpoints;
	public int						m_playPointsRequired;

	[SaveDataField(true, SaveDataType.AnyScene)]
	public bool		m_promptShown = false;

	public override bool RefreshProgress()
	{
		// Only moves Locked to Unlocked, and writes the field directly so no save or dependency
		// refresh happens here. For example, 40 playpoints against a requirement of 30 unlocks the
		// item and returns true.
		if (m_progressState == ProgressState.Locked && m_playpoints.m_numPlaypoints >= m_playPointsRequired)
		{
			m_progressState = ProgressState.Unlocked;
			return true;
		}

		return false;
	}


	// Returns material instance that should be destroyed
	public Material GetSurfaceMaterial()
	{
		CraftableOrnamentWorldAttachment craftableOrnament = Singleton<CraftableOrnaments>.Instance.GetCraftableOrnament(name);
		Starship.Assert(craftableOrnament != null, "Couldn't find self in CraftableOrnaments");
		byte[] saved = SaveData.LoadByteArray(name + "_selectthumb");
		if (saved != null)
		{
			// The 128x128 size is only initial, because LoadImage resizes the texture to the
			// encoded image's dimensions.
			Texture2D texIn = new Texture2D(128, 128, TextureFormat.RGB24, false);

			texIn.LoadImage(saved);
			texIn.Apply();
			texIn.name = "DeleteMeWhenFinished";

			return new Material(Shader.Find("Custom/BakedDrawingBoardUIShader")) { mainTexture = texIn };
		}
		else
		{
			// Find texture from attachment
			foreach (MeshRenderer renderer in craftableOrnament.m_realtimeRenderers)
			{
				DrawingBoard db = renderer.gameObject.GetComponent<DrawingBoard>();
				if (db != null)
				{
					// The material is copied so that the shader swap leaves the drawing board's
					// own material untouched; the caller owns the copy and should destroy it.
					Material dbMat = Object.Instantiate((db.GetDrawingSurfaceMaterial())) as Material;
					dbMat.shader = Shader.Find("Custom/DrawingBoardUIShader");
					return dbMat;
				}
			}
		}

		return null;
	}

	public override int GetLocalOrder()
	{
		return m_playPointsRequired;
	}

	public override ProgressItem[] GetInputs()
	{
		return new ProgressItem[] { m_playpoints };
	}

	/////////////////////////////////////////// LOAD /////////////////////////////////////
	
	public override void LoadSaveData(GameObject go)
	{
		if(m__saveDataIsLoaded)
			return;

		if (SaveData.HasKey("ProgressItemCraftableOrnament_m_promptShown_" + go.name))
		{
			m_promptShown = SaveData.GetBool("ProgressItemCraftableOrnament_m_promptShown_" + go.name, false);
		}

		base.LoadSaveData(go);
	}
	
	public override void LoadExtraSaveData()
	{
		GameObject go = gameObject;
	}
	
	/////////////////////////////////////////// SAVE /////////////////////////////////////
	
	public override void SaveSaveData()
	{
		GameObject go = gameObject;

		Starship.Assert(m__saveDataIsLoaded, ("SaveSaveData called before load for " + name + " : " + GetType()));

		SaveData.SetBool("ProgressItemCraftableOrnament_m_promptShown_" + go.name, m_promptShown);
		base.SaveSaveData();
	}
}
