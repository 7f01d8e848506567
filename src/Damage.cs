/*
 * Stores impact and proximity damage amounts and can mark one BadGuy for a forced death; Reset
 * clears that mark.
 */
using UnityEngine;

public class Damage : MonoBehaviour {

	// Impact damage value and proximity damage values.
	public float m_impactDamage = 6f;
	public float m_proximityDamage = 3f;
	
	private bool m_forceDeath = false;
	private BadGuy m_badGuyToKill = null;
	
	public BadGuy badGuyToKill { get { return m_badGuyToKill; } }
	public bool willForceDeath { get{ return m_forceDeath; } }
	
	public void Reset()
	{
		m_badGuyToKill = null;
		m_forceDeath = false;
	}
	
	public void SetBadGuyToDie( BadGuy badguy )
	{
		m_badGuyToKill = badguy;
		m_forceDeath = true;
		// Also flags the BadGuy's own health, which lives outside this component's state.
		badguy.GetHealth().willDie = true;
	}
}
