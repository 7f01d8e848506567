/*
 * Starts or restarts a help cutout sequence. StartHelp only activates the sequence object, while
 * Restart also rewinds it through CutoutSequence.Restart; both do nothing if m_Sequencer is unset.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CraftHelp : MonoBehaviour
{
	public CutoutSequence m_Sequencer = null;
    public GameObject m_PrevButton;
    public GameObject m_NextButton;
    public GameObject m_TickButton;
    
	public void StartHelp()
	{
		if(m_Sequencer)
		{
			m_Sequencer.gameObject.SetActive(true);
		}
	}
	
	public void Restart()
	{
		if(m_Sequencer)
		{
			m_Sequencer.gameObject.SetActive(true);
			
	        CutoutSequence cs = m_Sequencer.gameObject.GetComponent<CutoutSequence>();
	        if(cs)
	        {
				cs.Restart();
	       	}
		}
	}
}
