using UnityEngine;

/// <summary>
/// Flying enemy with no behaviour beyond AerialBadGuy.
/// </summary>
public class GubbleControl : AerialBadGuy {
	
	// Called when I wake up
	protected override void OnAwake ()
	{
	    base.OnAwake();
	}
	
	protected override void Reset()
	{
		base.Reset();
	}
}
