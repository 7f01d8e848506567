using UnityEngine;

//Script on the Hero, Controls a precalculated knockback to treehouse FX Only.
public class HeroKnockBackToTreehouse : MonoBehaviour
{
	public bool doKnockBack =false;

	// Use this for initialization
	void Start ()
	{ 
	
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// A one-shot flag: setting it fires the trigger once, and the flag is then cleared.
		if(doKnockBack == false)
		{
			return;
		}		       
		doKnockBack=false;               
		var anim = GetComponent<Animator>();
		anim.SetTrigger("BeginKnockDown");
		// Slowing the Animator to 0.2 affects every later animation on it, not just the
		// knock-down.
		anim.speed = 0.2f;
	}
}
