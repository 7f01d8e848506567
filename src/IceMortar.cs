/*
 * A mortar that detonates when its sprite is tapped, sending OnFreeze to everything on the target
 * layers within the detonation radius before the base detonation runs.
 */
using UnityEngine;

public class IceMortar : MortarBase {
	protected override void OnAwake()
	{
		base.OnAwake();	
	}

	public override void HandleTappedSprite()
	{
		Detonate();
	}

	public override void Detonate ()
	{
		if( !m_hasDetonated )
		{
         	Collider[] cols  = Physics.OverlapSphere(transform.position, m_detonationRadius, m_targetLayerMask );
			foreach( Collider col in cols )
			{
				col.gameObject.SendMessage("OnFreeze",this, SendMessageOptions.DontRequireReceiver );
				SfAttributes attrib = col.GetComponentInParent<SfAttributes>();
				// Bad guys also get OnFreeze on their SfAttributes object with RequireReceiver, so
				// a missing handler there is logged as an error.
				if(attrib != null && attrib.SF_GamePlayType == SfAttributes.GamePlayType.BadGuy  )
				{
					attrib.gameObject.SendMessage("OnFreeze",this, SendMessageOptions.RequireReceiver );
				}
			}
		}

		// Runs even when already detonated; only the freeze pass is skipped.
		base.Detonate();
	}

}
