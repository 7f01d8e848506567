/*
 * Holds UI references for current and previous completed items, item images, totals, required gems
 * and a scribble image; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class SecondaryItems : MonoBehaviour
{

	public Image m_CompletedItem;
	public Image[] m_Items;
	public Text m_PreviousTotal;
	public Text m_RequiredGems;
	public Image m_Scribble;
	public Image m_PreviousCompletedItem;

}
