/*
 * Runs the save slot menu. Showing it hides the mini HUD, pauses timing, and fills each of the six
 * slots with that slot's stored screenshot or a localised new game label. Picking a different slot
 * records the choice and saves. It then sets the new key prefix, tears down game data and globals,
 * and loads the treehouse through the interstitial loader scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SaveGameHUD : Singleton<SaveGameHUD> 
{
	private const int m_NumSlots = 6;
	/// <summary>
	/// Divisor applied to the screen size for thumbnails: on a 1920x1080 screen the texture starts
	/// at 480x270.
	/// </summary>
	private const int kShotRatio = 4;

	public GameObject m_Menu;
	private RawImage[] m_Images;
	private Texture2D[] m_Textures;
	private Text[] m_SlotNames;
	private Texture2D m_Thumbnail;
	// Use this for initialization
	void Awake () 
	{
		m_Images = gameObject.GetComponentsInChildren<RawImage>(true);
		m_SlotNames = gameObject.GetComponentsInChildren<Text>(true);
		// Widgets are matched to slots by their order among the children, so the child RawImages
		// and Texts must appear in slot order.
		Starship.Assert(m_Images.Length == m_NumSlots,"Raw image count doesn't match the number of save slots? " + m_Images.Length);

	}

	public void Show()
	{
		if(MiniHUD.Instance)
		{
			MiniHUD.Instance.Hide();
		}
		m_Menu.gameObject.SetActive(true);
		LoadScreenShots();
		TimingManager.Pause();

	}
	public static void ShowHUD()
	{
		if(Instance)
		{
			Instance.Show();
		}
	}
	public void Hide()
	{
		MiniHUD.Show();
		m_Menu.gameObject.SetActive(false);
		TimingManager.UnPause();
	}
	public static void Close()
	{
		if(Instance)
		{
			Instance.Hide();
		}
	}
	public void SwitchSaveSlot(int nSlot)
	{
		string saveSlot = string.Empty;
		// Slot 0 uses no prefix and other slots use a prefix such as SLOT3_, matching the keys
		// read in LoadScreenShots.
		if(nSlot > 0)
		{
			saveSlot = "SLOT" + nSlot.ToString() + "_";
		}
		// Choosing the slot already in use does nothing.
		if(saveSlot != SaveData.m_SaveSlot)
		{
			// The slot choice is written and saved while the old prefix is still the active one.
			SaveData.SetIntExplicitKey("SaveDataSlot",nSlot);
			SaveData.Save();
			SaveData.m_SaveSlot = saveSlot;
			SaveData.m_SwitchingSlots = true;
			GameData gameData = GameData.Get();
			gameData.DestroyGameData();

			GameGlobals gameGlobals = GameGlobals.Get();
			gameGlobals.m_customSuit = null;
			gameGlobals.m_hasPlayedGame = false;

			// reset cut mesh counters
			gameGlobals.ClearCutMeshes();

			GameGlobals.DestroyGlobals();		

			// Set through GameGlobals.Get after the old globals are destroyed, so the loader scene
			// goes on to the treehouse.
			GameGlobals.Get().m_nextScene = LevelLoad.KnownScenes.Treehouse;
			Singleton<LevelLoad>.Instance.SwitchScene(LevelLoad.KnownScenes.InterstitialLoader, false);
		}
	}

	void LoadScreenShots()
	{
		int ratio = kShotRatio;
		int width = Screen.width;
		int height = Screen.height;
		int thumbWidth = width / ratio;
		int thumbHeight = height / ratio;
		string imgKey = "SDCustDB2_Ornament_SuitBadgeTesttl";
		for(int i=0;i<m_NumSlots;i++)
		{		
			byte[] imgData;
			if(i>0)
			{
				imgData = SaveData.LoadByteArrayExplicitKey("SLOT"+i+"_"+imgKey);
			}
			else
			{
				imgData = SaveData.LoadByteArrayExplicitKey(imgKey);
			}

			if(imgData!=null)
			{
				// LoadImage replaces the texture's size and pixels with those of the stored image,
				// so the thumbnail size only sets the starting texture.
				Texture2D tex = new Texture2D( thumbWidth, thumbHeight, TextureFormat.ARGB32, false );
				RectTransform rt = (RectTransform)m_Images[i].gameObject.transform;
				tex.LoadImage( imgData );
				m_Images[i].texture = tex;
				// A stored image hides the slot's label; a missing image shows the new game label
				// instead.
				m_SlotNames[i].gameObject.SetActive(false);
			}
			else
			{
				m_SlotNames[i].gameObject.SetActive(true);
				m_SlotNames[i].text = I2.Loc.ScriptLocalization.Get("NewGame");
			}
		}

	}

	IEnumerator CaptureSuitShot()
	{
		// Waits for the end of the frame so the capture sees the fully rendered frame.
		yield return new WaitForEndOfFrame();
		m_Thumbnail = CraftingSectionController.CaptureThumbnail(kShotRatio);
		byte[] bytes = m_Thumbnail.EncodeToPNG();
		SaveData.SaveByteArray(bytes,"SaveScreenshot");

	}
	public void TakeSlotScreenshot()
	{
	}
}
