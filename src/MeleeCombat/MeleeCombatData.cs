/*
 * Holds the melee attack table and maps a swipe's direction, side and force to an attack.
 * Per-attack side, class, damage and reaction come from indexing combatData with the attack id.
 * SetSwipeMask stores a bit mask and an expected value; GetCombatAttackFromSwipe and the Can
 * checks allow an action only when the masked bits equal that value, so callers change which input
 * is accepted by setting a new mask.
 */
using UnityEngine;


namespace MeleeCombat
{
	[System.Serializable]
	public class MeleeCombatData
	{
		/// <summary>
		/// Lookups use (int)attackId as the index, so each entry must sit at its attack's enum
		/// value; ids outside 0 to 14 throw IndexOutOfRangeException.
		/// </summary>
		public AttackAttributes[] combatData = new AttackAttributes[]
		{
			new AttackAttributes( CombatAttack.JabLeft, CombatReactions.JabLeftReact, AttackSide.Left, AttackClass.Light, 10f ),
			new AttackAttributes( CombatAttack.StraightRight, CombatReactions.StraightRightReact, AttackSide.Right, AttackClass.Light, 10f ),
			new AttackAttributes( CombatAttack.HookLeft, CombatReactions.HookLeftReact, AttackSide.Left, AttackClass.Medium, 15f ),
			new AttackAttributes( CombatAttack.HookRight, CombatReactions.HookRightReact, AttackSide.Right, AttackClass.Medium, 15f ),
			new AttackAttributes( CombatAttack.UpperCutLeft, CombatReactions.UppercutLeftReact, AttackSide.Left, AttackClass.Medium, 20f ),
			new AttackAttributes( CombatAttack.UpperCutRight, CombatReactions.UppercutRightReact, AttackSide.Right, AttackClass.Medium, 20f ),
			new AttackAttributes( CombatAttack.HaymakerLeft, CombatReactions.HaymakerLeftReact, AttackSide.Left, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.HaymakerRight, CombatReactions.HaymakerRightReact, AttackSide.Right, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.SpinBackFistLeft, CombatReactions.SpinBackFistLeftReact, AttackSide.Left, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.SpinBackFistRight, CombatReactions.SpinBackFistRightReact, AttackSide.Right, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.DragonPunchLeft, CombatReactions.DragonPunchLeftReact, AttackSide.Left, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.DragonPunchRight, CombatReactions.DragonPunchRightReact, AttackSide.Right, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.ClapSmash, CombatReactions.ClapSmashReact, AttackSide.Centre, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.OverheadSmash, CombatReactions.OverheadSmashReact, AttackSide.Centre, AttackClass.Heavy, 30f ),
			new AttackAttributes( CombatAttack.Finisher1, CombatReactions.FinisherReact1, AttackSide.Centre, AttackClass.Finish, 50f ),
		};

		// How much time is allowed between a parry and an attack / counter resolution.
		public float m_parryStunDuration = 0.8f;

		/// <summary>
		/// Both start at the enum's zero value, so until SetSwipeMask is called every swipe and
		/// every Can check passes, since anything ANDed with zero equals zero.
		/// </summary>
		private AttackSwipe attackMask;
		private AttackSwipe attackResult;

		public MeleeCombatData()
		{
		}

		/// <summary>
		/// The mask picks which bits matter and comparison says what they must be; with both set to
		/// Heavy, only swipes carrying the Heavy flag map to an attack.
		/// </summary>
		public void SetSwipeMask( AttackSwipe mask, AttackSwipe comparison )
		{
			attackMask = mask;
			attackResult = comparison;
		}

		public AttackAttributes GetCombatAttrib( CombatAttack attackId )
		{
			return combatData[(int)attackId];
		}

		public AttackSide GetSideFromAttack( CombatAttack attackId )
		{
			return combatData[(int)attackId].attackSide;
		}

		public AttackClass GetAttackClass( CombatAttack attackId )
		{
			return combatData[(int)attackId].attackClass;
		}

		public float GetAttackDamage( CombatAttack attackId )
		{
			return combatData[(int)attackId].damage;
		}

		public CombatReactions GetReaction( CombatAttack attackId )
		{
			return combatData[(int)attackId].reactionID;
		}

		public CombatAttack GetCombatAttackFromSwipe( SwipeDirection direction, SwipeSide side, SwipeForce force )
		{
			AttackSwipe attack;
			CombatAttack attackID = MapCombatAttackToSwipe( direction, side, force, out attack );
			// A rejected swipe returns NoAttack even though a valid attack was mapped.
			if( (attack & attackMask) == attackResult )
				return attackID;
			return CombatAttack.NoAttack;
		}

		/// <summary>
		/// Tests the stored mask itself, not a swipe: blocking is allowed when the mask's Block
		/// bits alone equal the expected value.
		/// </summary>
		public bool CanBlock()
		{
			return ( ( attackMask & AttackSwipe.Block ) == attackResult );
		}

		/// <summary>
		/// Same test using the Finish bit.
		/// </summary>
		public bool CanFinish()
		{
			return ( (attackMask & AttackSwipe.Finish) == attackResult );
		}

		/// <summary>
		/// Same test using the Tap bit.
		/// </summary>
		public bool CanTapAttack()
		{
			return ( (attackMask & AttackSwipe.Tap) == attackResult );
		}

		/// <summary>
		/// Fills swipe with force, side and direction flags while picking the attack: light force
		/// gives jab or straight, hook, or uppercut for Up, Side, Down; other forces add Heavy and
		/// give haymaker, spin back fist or dragon punch.
		/// </summary>
		private CombatAttack MapCombatAttackToSwipe( SwipeDirection direction, SwipeSide side, SwipeForce force, out AttackSwipe swipe )
		{
			swipe = AttackSwipe.None;
			if( force == SwipeForce.Light )
			{
				// Any side other than Left is treated as Right.
				if( side == SwipeSide.Left )
				{
					swipe |= AttackSwipe.Left;
					switch( direction )
					{
					case SwipeDirection.Up:
						swipe |= AttackSwipe.Up;
						return CombatAttack.JabLeft;
					case SwipeDirection.Side:
						swipe |= AttackSwipe.Side;
						return CombatAttack.HookLeft;
					case SwipeDirection.Down:
						swipe |= AttackSwipe.Down;
						return CombatAttack.UpperCutLeft;
					}
				}
				else
				{
					swipe |= AttackSwipe.Right;
					switch( direction )
					{
					case SwipeDirection.Up:
						swipe |= AttackSwipe.Up;
						return CombatAttack.StraightRight;
					case SwipeDirection.Side:
						swipe |= AttackSwipe.Side;
						return CombatAttack.HookRight;
					case SwipeDirection.Down:
						swipe |= AttackSwipe.Down;
						return CombatAttack.UpperCutRight;
					}
				}
			}
			else
			{
				// Every non-Light force lands here.
				swipe |= AttackSwipe.Heavy;
				if( side == SwipeSide.Left )
				{
					swipe |= AttackSwipe.Left;
					switch( direction )
					{
					case SwipeDirection.Up:
						swipe |= AttackSwipe.Up;
						return CombatAttack.HaymakerLeft;
					case SwipeDirection.Side:
						swipe |= AttackSwipe.Side;
						return CombatAttack.SpinBackFistLeft;
					case SwipeDirection.Down:
						swipe |= AttackSwipe.Down;
						return CombatAttack.DragonPunchLeft;
					}
				}
				else
				{
					swipe |= AttackSwipe.Right;
					switch( direction )
					{
					case SwipeDirection.Up:
						swipe |= AttackSwipe.Up;
						return CombatAttack.HaymakerRight;
					case SwipeDirection.Side:
						swipe |= AttackSwipe.Side;
						return CombatAttack.SpinBackFistRight;
					case SwipeDirection.Down:
						swipe |= AttackSwipe.Down;
						return CombatAttack.DragonPunchRight;
					}
				}
			}
			// Reached only for a direction outside Up, Side and Down, leaving swipe with just its
			// force and side flags.
			return CombatAttack.NoAttack;
		}
	}
}
