/*
 * Pauses play and offers to restart, undo or resume a crafting section, showing a thumbnail for
 * each choice. Show picks the two- or three-option layout depending on whether the section has an
 * undo thumbnail, then asks for a capture of the current state. The screen only appears once
 * OnThumbnailReady receives that capture. Restart and undo open a confirmation box before
 * AcceptOption restores the section. Resume and cancel go straight to Hide, which unpauses,
 * restores the HUD and releases the thumbnails.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CraftingUndoScreen : MonoBehaviour {
	public GameObject m_threeOptionGroup;
	public GameObject m_twoOptionGroup;
	public GameObject m_craftingHUD;
    public RawImage m_confirmImage;
    public GameObject m_confirmBox;

	/// <summary>
	/// Set by Show and cleared by Hide, so SelectOption and AcceptOption depend on a Show having
	/// run first.
	/// </summary>
	private CraftingSectionController m_crafting;
	/// <summary>
	/// The resume image that the next captured thumbnail goes into; null means no capture is
	/// waiting.
	/// </summary>
	private RawImage m_newCaptureTarget;
    private Texture2D m_restartTexture;
    private Texture2D m_undoTexture;
    private Texture2D m_resumeTexture;
	
	public enum Option { Restart, Undo, Resume }
    private Option m_currentlySelectedOption = Option.Restart;
	
	public void Show(CraftingSectionController crafting)
	{
        m_confirmBox.SetActive(false);
		
		m_crafting = crafting;

		// Any exception thrown while finding child images or fetching thumbnails is logged and
		// swallowed, leaving the screen hidden.
		try {
			// A null undo thumbnail is taken to mean no undo is available, which selects the
			// two-option layout.
			Texture2D undo = crafting.GetUndoThumbnail();
			
			if(undo == null) {
				// There is no undo
				
				m_threeOptionGroup.SetActive(false);
				m_twoOptionGroup.SetActive(true);
				
				m_restartTexture = crafting.GetRestartThumbnail();
				m_undoTexture = null;
				m_twoOptionGroup.transform.Find("OptionRestart/Image").gameObject.GetComponent<RawImage>().texture = m_restartTexture;
				
				m_newCaptureTarget = m_twoOptionGroup.transform.Find("OptionResume/Image").gameObject.GetComponent<RawImage>();
				crafting.RequestThumbnailCapture(OnThumbnailReady);
			} else {
				// There is an undo
				
				m_twoOptionGroup.SetActive(false);
				m_threeOptionGroup.SetActive(true);
				
				m_restartTexture = crafting.GetRestartThumbnail();
				m_undoTexture = crafting.GetUndoThumbnail();
				m_threeOptionGroup.transform.Find("OptionRestart/Image").gameObject.GetComponent<RawImage>().texture = m_restartTexture;
				m_threeOptionGroup.transform.Find("OptionUndo/Image").gameObject.GetComponent<RawImage>().texture = m_undoTexture;
	
				m_newCaptureTarget = m_threeOptionGroup.transform.Find("OptionResume/Image").gameObject.GetComponent<RawImage>();
				crafting.RequestThumbnailCapture(OnThumbnailReady);
			}
		} catch {
			Starship.LogError("Exception caught showing crafting undo screen");
		}
		
	
	}
	
	private void OnThumbnailReady(Texture2D tex)
	{
		m_resumeTexture = tex;
		// Only a capture requested by Show makes the screen appear. The field is nulled
		// afterwards, so a later callback only stores the texture.
		if(m_newCaptureTarget != null)
		{
			m_newCaptureTarget.texture = tex;
			TimingManager.Pause();
			gameObject.SetActive(true);
			m_craftingHUD.SetActive(false);
		}
		m_newCaptureTarget = null;
	}
	
	public void SelectResume()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip(@"craft_select");
        
		SelectOption(Option.Resume);
	}
	
	public void SelectRestart()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip(@"craft_select");

		SelectOption(Option.Restart);
	}
	
	public void SelectUndo()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip(@"paper_menu_appear");

		SelectOption(Option.Undo);
	}
	
	private void SelectOption(Option option)
	{
        Starship.Assert(m_crafting != null, "Can't SelectionOption unless someone called 'Show' to set m_crafting");

        m_currentlySelectedOption = option;
        
        if (option == Option.Resume)
        {
            // straight out
            Hide();
        }
        else
        {
            // display confirmation
            m_confirmImage.texture = (option == Option.Undo) ? m_undoTexture : m_restartTexture;
            m_confirmBox.SetActive(true);
        }
	}
	
	public void AcceptOption()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip(@"craft_menu_tick");
        
		// Resume never opens the confirmation box, so the other branch here serves Undo.
		if (m_currentlySelectedOption == Option.Restart)
        {
			m_crafting.RestoreToInitialState();
		}
        else
        {
			m_crafting.RestoreToLastSave();
		}
		
		Hide();
	}
	
	public void CancelOption()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip(@"craft_menu_cross");
        
		Hide();
	}
	
	public void Hide()
	{
		// With m_crafting cleared, any further selection needs another Show.
		m_crafting = null;
		gameObject.SetActive(false);
		TimingManager.UnPause();
		m_craftingHUD.SetActive(true);

		ClearAllTextures();
	}
	
	private void ClearAllTextures() {
		// Nulls out the textures being used on RawImages
		
		foreach(RawImage image in GetComponentsInChildren<RawImage>(true)) {
			image.texture = null;
		}
		
		// Destroys any textures created in this object
		
		if (m_restartTexture != null) {
			GameObject.DestroyImmediate(m_restartTexture);
			m_restartTexture = null;
		}
		
		if (m_resumeTexture != null) {
			GameObject.DestroyImmediate(m_resumeTexture);
			m_resumeTexture = null;
		}
		
	}
}
