/*
 * Base node of a progress dependency graph, where each item is Locked, Unlocked or Completed and
 * that state is persisted under a key built from its GameObject name. Subclasses override
 * RefreshProgress, GetInputs and GetLocalOrder to define their unlock rule, their incoming edges
 * and their ordering. Awake loads the saved state. Setting progressState through the property
 * triggers a game-wide dependency refresh and a save, while writing m_progressState directly does
 * neither.
 */
using UnityEngine;

public class ProgressItem : MonoBehaviour, ISaveData
{
	[System.NonSerialized]
	public ProgressItem[] m_inputs;

	[System.NonSerialized]
	public int m_topoOrder;				// For topological sorts
	[System.NonSerialized]
	public int m_localOrder;

	public enum ProgressState {	
		Locked,
		Unlocked,
		Completed,
	};
	 
	public string m_completionMessage;
	public string m_lockedReminderMessage;
	public string m_unlockedReminderMessage;

	[SaveDataField(true, SaveDataType.AnyScene)]
	protected ProgressState m_progressState;

	/// <summary>
	/// Makes LoadSaveData run once. SaveSaveData asserts this flag, so saving before Awake has
	/// loaded the item fails that assert.
	/// </summary>
	protected bool	m__saveDataIsLoaded;

	public virtual bool RefreshProgress()
	{
		return false;
	}

	public virtual ProgressItem[] GetInputs()
	{
		return new ProgressItem[0];
	}

	public virtual int GetLocalOrder()
	{
		return 0;
	}


	void Awake()
	{
		LoadSaveData(gameObject);
	}

	public ProgressState progressState
	{
		set
		{
			if (value != m_progressState)
			{
				switch(value)
				{
				case ProgressState.Locked:
					Starship.LogWarning("State " + name + " being locked. This won't re-lock progress dependancies");
					break;

				case ProgressState.Unlocked:
					if (m_progressState == ProgressState.Completed)
					{
						Starship.LogError("ProgressState " + name + " is being uncompleted!");
					}
					break;
				}

				m_progressState = value;

				// Any time we're triggering a progress change make sure we also re-evaluate everything that might need to change in response.
				GameData.Get().RefreshProgressDependancies();
				
				// Any time we're triggering a progress change, let's make sure we save
				SaveSaveData();
			}
		}

		get
		{
			// When unlock-everything is on, every item reads as Completed while its stored state
			// is left unchanged.
			return GameData.s_unlockEverything ? ProgressState.Completed : m_progressState;
		}
	}

	/////////////////////////////////////////// LOAD /////////////////////////////////////
	
	public virtual void LoadSaveData(GameObject go)
	{
		if(m__saveDataIsLoaded)
			return;
		m__saveDataIsLoaded = true;

		// Because the key comes from the GameObject name, two items with the same name share one
		// saved state.
		if (SaveData.HasKey("ProgressItem_m_progressState_" + go.name))
		{
			m_progressState = (ProgressState)System.Enum.Parse(typeof(ProgressState), SaveData.GetString("ProgressItem_m_progressState_" + go.name, string.Empty));
		}
	}

	public virtual void LoadExtraSaveData()
	{
		GameObject go = gameObject;
	}

	/////////////////////////////////////////// SAVE /////////////////////////////////////

	public virtual void SaveSaveData()
	{
		GameObject go = gameObject;

		Starship.Assert(m__saveDataIsLoaded, ("SaveSaveData called before load for " + name + " : " + GetType()));
		SaveData.SetString("ProgressItem_m_progressState_" + go.name, m_progressState.ToString());
	}
}
