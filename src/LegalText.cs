/*
 * Pauses game timing while the legal panel is enabled and unpauses it in OnClose. The three open
 * methods pass the configured terms, privacy and cookie addresses to Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;

public class LegalText : MonoBehaviour {
	
	
	public string m_TermsURL= "http://www.app-site.example/terms-conditions/";
	public string m_PrivacyURL = "http://www.app-site.example/privacy-policy/";
	public string m_CookyURL = "http://www.app-site.example/cookies-policy/";

	/// <summary>
	/// OnEnable runs every time the panel is shown, so each showing pauses timing again.
	/// </summary>
	void OnEnable()
	{
		TimingManager.Pause();
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
		TimingManager.UnPause();
	}

	public void OpenTerms()
	{
		Application.OpenURL(m_TermsURL);
	}

	public void OpenPrivacy()
	{
		Application.OpenURL(m_PrivacyURL);
	}

	public void OpenCooky()
	{
		Application.OpenURL(m_CookyURL);
	}
}
