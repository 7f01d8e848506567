/*
 * Holds UI references for a belt display: completed total, required gems, item images and a
 * scribble image; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class SecondaryBelt : MonoBehaviour 
{

	public Text m_CompletedTotal;
	public Text m_RequiredGems;
	public Image[] Items;
	public Image m_Scribble;


}
