/*
 * Reveals its object when asked, either by activating it or by enabling every mesh renderer
 * beneath it, including inactive children.
 */
using UnityEngine;

public class CutawayMakeVisible : MonoBehaviour
{
	public enum Mode
	{
		SetActive,
		EnableRenderer
	}

	public  Mode m_mode;

	public void MakeVisible()
	{
		switch (m_mode)
		{
			case Mode.SetActive:
				gameObject.SetActive(true); 
				break;
			case Mode.EnableRenderer:
				foreach (MeshRenderer mr in gameObject.GetComponentsInChildren<MeshRenderer>(true))
				{
					mr.enabled = true;
				}
				break;
		}
	}
}
