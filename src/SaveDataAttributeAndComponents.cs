using UnityEngine;

/// <summary>
/// Marks a property or field as saved data; by default it is always loaded and valid in any scene.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
public class SaveDataField : System.Attribute
{
	public SaveDataType eSaveDataType;
	public bool bAlwaysLoad = true;

	public SaveDataField(bool AlwaysLoad = true, SaveDataType SaveType = SaveDataType.AnyScene)
	{
		bAlwaysLoad = AlwaysLoad;
		eSaveDataType = SaveType;
	}
}

public class SaveDataInit : MonoBehaviour
{
	/// <summary>
	/// Loading runs in Awake so saved values exist before any Start reads them.
	/// </summary>
	void Awake()
	{
		if(string.IsNullOrEmpty(I2.Loc.LocalizationManager.CurrentLanguage))
		{
			Starship.Log("No language set?");
		}
		SaveData.Load();
	}

	/// <summary>
	/// Volumes default to full (1.0) when no preference has been saved yet.
	/// </summary>
	void Start()
	{
		if(Singleton<MusicManager>.Instance)
		{
			Singleton<MusicManager>.Instance.musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1.0f);
		}
		if(Singleton<SoundEffectManager>.Instance)
		{
			Singleton<SoundEffectManager>.Instance.sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 1.0f);
		}
	}
}

public class SaveDataLevelReset : MonoBehaviour
{
	/// <summary>
	/// Clears transient save data each time a level containing this component starts.
	/// </summary>
	void Start()
	{
		SaveData.UnloadTransient();
	}
}
