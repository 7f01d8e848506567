using UnityEngine;
using ProjectileCombat;

/// <summary>
/// Grunt enemy; adds no behaviour of its own to BadGuy.
/// </summary>
public class GruntControl : BadGuy {

	// Use this for initialization
	protected override void OnAwake () {
	    base.OnAwake();
	}
	
	// Update is called once per frame
	protected override void OnUpdate () {
	    base.OnUpdate();
	}

	protected override void Reset()
	{
		base.Reset();
		
	}
}
