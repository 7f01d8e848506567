/*
 * Enables the first child once, after the parent's scale magnitude has first dropped below 0.8 and
 * then risen above it. For example, a uniform parent scale of 0.4 (magnitude about 0.69) arms it,
 * and 0.5 (about 0.87) fires it.
 */
using UnityEngine;

public class EnemyMarbleEffects : MonoBehaviour {

	private GameObject effectsRoot;

	bool waiting = false;
	bool activated = false;

	// Use this for initialization
	void Start () 
	{
		effectsRoot = transform.GetChild(0).gameObject;
	}
	
	// Update is called once per frame
	void Update () 
	{
		float curSize = transform.parent.localScale.magnitude;

		if(waiting == false)
		{
			if(activated == false)
			{
				if(curSize < 0.8f)
				{
					// activate
					waiting = true;
				}
				return;
			}
		}

		if( !activated && waiting)
		{
			if(curSize > 0.8f)
			{
				// active it
				Starship.Log( "Enable marble effect " + effectsRoot.name + " on " + transform.parent.name );

				effectsRoot.SetActive(true);
				activated = true;
			}
		}
		
	}
}
