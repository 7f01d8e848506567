/*
 * Turns entries of an inspector-assigned GameObject array on or off by index, ignoring any index
 * at or past the array's end.
 */
using UnityEngine;

public class ReticuleTrigger : MonoBehaviour {

	public GameObject[] m_Objects;

	public void SwitchOn(int nItem)
	{
		if(m_Objects.Length > nItem)
		{
			m_Objects[nItem].SetActive(true);
		}
	}

	public void SwitchOff(int nItem)
	{
		if(m_Objects.Length > nItem)
		{
			m_Objects[nItem].SetActive(false);
		}
	}


}
