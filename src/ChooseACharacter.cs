/*
 * Turns on the listed menu objects and hides this message. ShowingMessage only plays the paper
 * appear sound.
 */
using UnityEngine;

public class ChooseACharacter : MonoBehaviour
{
	public GameObject[] m_EnableList;

	public void EnableMenu()
	{
		foreach(var e in m_EnableList)
			e.SetActive(true);

		this.gameObject.SetActive(false);
	}

	public void ShowingMessage()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip("paper_menu_appear");
	}
}
