/*
 * Persists a playpoints counter that other items compare against their thresholds. Its own
 * RefreshProgress never changes state or reports a change.
 */
using UnityEngine;


public class ProgressItemPlaypoints : ProgressItem 
{
	[SaveDataField(true, SaveDataType.AnyScene)]
	public int			m_numPlaypoints;

	public override bool RefreshProgress()
	{
		return false;
	}

	/////////////////////////////////////////// LOAD /////////////////////////////////////
	
	public override void LoadSaveData(GameObject go)
	{
		if(m__saveDataIsLoaded)
			return;

		// If no saved key exists, the serialized inspector value is kept as the starting count.
		if (SaveData.HasKey("ProgressItemPlaypoints_m_numPlaypoints_" + go.name))
		{
			m_numPlaypoints = SaveData.GetInt("ProgressItemPlaypoints_m_numPlaypoints_" + go.name, 0);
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

		// The counter is written before the base call, so one SaveSaveData call stores both the
		// counter and the state.
		SaveData.SetInt("ProgressItemPlaypoints_m_numPlaypoints_" + go.name, m_numPlaypoints);
		base.SaveSaveData();
	}
}
