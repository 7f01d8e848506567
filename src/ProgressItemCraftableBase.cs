/*
 * Adds a persisted crafting-dirty flag on top of ProgressItem's state, loading and saving it under
 * its own name-based key and then delegating to the base class.
 */
using UnityEngine;


public class ProgressItemCraftableBase : ProgressItem {

	[SaveDataField(true, SaveDataType.AnyScene)]
	[HideInInspector]
	public bool m_craftingIsDirty = false;

	public override void LoadSaveData(GameObject go)
	{
		// Returns early on repeat calls; the flag itself is only set by the base call below.
		if(m__saveDataIsLoaded)
			return;

		if (SaveData.HasKey("ProgressItemCraftableBase_m_craftingIsDirty_" + go.name))
		{
			m_craftingIsDirty = SaveData.GetBool("ProgressItemCraftableBase_m_craftingIsDirty_" + go.name, false);
		}

		base.LoadSaveData(go);
	}
	
	public override void LoadExtraSaveData()
	{
		GameObject go = gameObject;
	}
	
	public override void SaveSaveData()
	{
		GameObject go = gameObject;

		Starship.Assert(m__saveDataIsLoaded, ("SaveSaveData called before load for " + name + " : " + GetType()));

		SaveData.SetBool("ProgressItemCraftableBase_m_craftingIsDirty_" + go.name, m_craftingIsDirty);
		base.SaveSaveData();
	}

}
