/*
 * A grunt melee combat type whose overrides only pass through to the BadGuyMeleeCombat base.
 */
using UnityEngine;
using MeleeCombat;

namespace MeleeCombat
{
	public class GruntMeleeCombat: BadGuyMeleeCombat
	{
		public override void BeginCombat(BadGuy me)
		{
			base.BeginCombat(me);
		}
		
		public override void UpdateCombat()
		{
			base.UpdateCombat();
		}

		public override void EndCombat()
		{
			base.EndCombat();
		}

		public override void Reset()
		{
			base.Reset();	
		}
	}
}
