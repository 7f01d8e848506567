/*
 * Runs an AI fighter's melee reactions. UnderAttack picks the CombatState for the incoming attack
 * and rolls one of its responses; Update then counts down a random delay before blocking or
 * counter-attacking. When idle and not blocking, Update periodically rolls from the NoAttack state
 * to start unprompted attacks. combatBias shifts roll odds between attack and block responses.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MeleeCombat
{
	/// <summary>
	/// One weighted reaction: pcntOdds is its share of a 0 to 100 roll, minTime and maxTime bound
	/// the delay before acting, and the block fields give which block to hold and for how long.
	/// </summary>
	[System.Serializable]
	public class ResponseDetails
	{
		public bool show;
		public bool isBlock;
		public CombatAttack attack;
		public CombatBlocks block;
		public float pcntOdds;
		public float biasedOdds;
		public float minTime;
		public float maxTime;
		public float minBlockTime;
		public float maxBlockTime;

		public ResponseDetails()
		{
		}

		public void Copy( ResponseDetails other )
		{
			show = false;
			attack = other.attack;
			block = other.block;
			pcntOdds = other.pcntOdds;
			minTime = other.minTime;
			maxTime = other.maxTime;
			isBlock = other.isBlock;
			minBlockTime = other.minBlockTime;
			maxBlockTime = other.maxBlockTime;
		}
	}

	/// <summary>
	/// Reactions to one incoming attack type; a NoAttack entry drives idle behavior and acts as
	/// fallback, and a Stunned entry is used against a stunned attacker.
	/// </summary>
	[System.Serializable]
	public class CombatState
	{
		public CombatAttack attackType;
		public List<ResponseDetails> response;
		public float minDelayTime = 1f;
		public float maxDelayTime = 3f;

		public float attackModifier;
		public float defenseModifier;

		public CombatState()
		{
		}

		/// <summary>
		/// Builds fresh ResponseDetails for each entry, so later edits to the copy do not reach
		/// other.
		/// </summary>
		public void Copy( CombatState other )
		{
			attackType = other.attackType;
			response = new List<ResponseDetails>();
			minDelayTime = other.minDelayTime;
			maxDelayTime = other.maxDelayTime;
			foreach( ResponseDetails det in other.response )
			{
				ResponseDetails anotherDet = new ResponseDetails();
				response.Add( anotherDet );
				anotherDet.Copy( det );
			}
		}
	}

	public class MeleeCombatStateMachine : MonoBehaviour
	{
		private MeleeCombatBase me;
		private MeleeCombatBase attacker;
		private CharacterHealth m_health;

		private float wait;
		private float noAttackDelay;

		private ResponseDetails desiredResponse;
		private float blockTime;

		public float combatBias;
		public List<CombatState> attackStates;

		private CombatState stunState;

		private bool paused;

		// Use this for initialization
		private void Start () 
		{
			me = GetComponentInChildren<MeleeCombatBase>();
			m_health = GetComponentInChildren<CharacterHealth>();

			// Caches the first Stunned state; without one, stun checks are skipped while blocking.
			foreach( CombatState state in attackStates )
			{
				if( state.attackType == CombatAttack.Stunned )
				{
					stunState = state;
					break;
				}
			}

			Reset();
		}

		private void Reset()
		{
			attacker = null;
			wait = 0f;
			noAttackDelay = 0f;
			desiredResponse = null;
			blockTime = 0f;
		}

		public void SetInitialAttacker( MeleeCombatBase other )
		{
			attacker = other;
		}

		/// <summary>
		/// Finish-class attacks cancel any pending reaction, drop the block and push the idle timer
		/// to 100; other attacks get a reaction only when nothing is pending and not blocking, so
		/// hits during a pending reaction are ignored.
		/// </summary>
		public void UnderAttack( MeleeCombatBase other, CombatAttack attackID )
		{
			if( other.m_combatData.GetAttackClass( attackID ) == AttackClass.Finish )
			{
				desiredResponse = null;
				noAttackDelay = 100f;
				if( me.IsBlocking() ) 
				{
					me.EndBlock();
				}
			}
			else if( desiredResponse == null && !me.IsBlocking() )
			{
				attacker = other;

				CombatState myState = GetStateForAttack( attackID );
				if( myState != null )
				{
					ResponseDetails myResponse = GetResponseForState( myState );
					if( myResponse != null )
					{
						wait = Random.Range( myResponse.minTime, myResponse.maxTime );
						desiredResponse = myResponse;
					}
				}
			}
		}

		/// <summary>
		/// Priority: an exact attackType match returns at once; otherwise the last Generic entry
		/// matching the attack's class; otherwise the first NoAttack entry; otherwise null.
		/// </summary>
		private CombatState GetStateForAttack( CombatAttack attackID )
		{
			AttackClass attackClass = attacker.m_combatData.GetAttackClass( attackID );
			CombatState defaultState = null;
			if( attackStates != null && attackStates.Count > 0 )
			{
				foreach( CombatState attack in attackStates )
				{
					if( attack.attackType == CombatAttack.NoAttack && defaultState == null )
					{
						defaultState = attack;
					}
					else if( attack.attackType == attackID )
					{
						return attack;
					} 
					else if( 
						( attack.attackType == CombatAttack.GenericLight && attackClass == AttackClass.Light ) ||
						( attack.attackType == CombatAttack.GenericMedium && attackClass == AttackClass.Medium ) ||
						( attack.attackType == CombatAttack.GenericHeavy && attackClass == AttackClass.Heavy ) )
					{
						defaultState = attack;
					}
				}
			}

			return defaultState;
		}

		/// <summary>
		/// Rescales attack and block odds while keeping their combined total. Example: attacks 40,
		/// blocks 60, bias 0.5 give attackModifier 70/40 = 1.75 and defenseModifier 30/60 = 0.5, so
		/// weighted odds become 70 and 30; bias -0.5 gives 20 and 80. Nothing changes unless both
		/// totals are positive.
		/// </summary>
		private void SetCombatBias( CombatState state, float bias )
		{
			float totalDefenses = 0f;
			float totalAttacks = 0f;
			foreach( ResponseDetails response in state.response )
			{
				if( response.isBlock )
				{
					totalDefenses += response.pcntOdds;
				}
				else if( response.attack != CombatAttack.NoAttack )
				{
					totalAttacks += response.pcntOdds;
				}
			}

			state.attackModifier = 1f;
			state.defenseModifier = 1f;

			if( totalDefenses > 0f && 
			    totalAttacks > 0f )
			{
				if( bias < 0f )
				{
					state.attackModifier = ( totalAttacks + totalAttacks * bias ) / totalAttacks;
					state.defenseModifier = ( totalDefenses - totalAttacks * bias )/ totalDefenses;
				}
				else if( bias > 0f )
				{
					state.attackModifier = ( totalAttacks + totalDefenses * bias ) / totalAttacks;
					state.defenseModifier = ( totalDefenses - totalDefenses * bias )/ totalDefenses;
				}
			}
		}

		/// <summary>
		/// Adds weighted odds response by response until the running sum reaches a 0 to 100 roll.
		/// Example: block 30, attack 70, no bias; a roll of 45 passes 30 and is caught at 100,
		/// picking the attack. Returns null if the roll exceeds the weighted total.
		/// </summary>
		private ResponseDetails GetResponseForState( CombatState state )
		{
			ResponseDetails details = null;
			float rand = Random.Range( 0f, 100f );
			float odds = 0f;

			SetCombatBias( state, combatBias );

			if( state.response != null && state.response.Count > 0 )
			{
				foreach( ResponseDetails response in state.response )
				{	
					if( response.isBlock )
					{
						odds += ( response.pcntOdds * state.defenseModifier );
					}
					else if( response.attack != CombatAttack.NoAttack )
					{
						odds += ( response.pcntOdds * state.attackModifier );
					}
					else
					{
						odds += response.pcntOdds;
					}

					if( rand <= odds )
					{
						return response;
					}
				}
			}

			return details;
		}

		/// <summary>
		/// Pausing or unpausing both drop any active block and its pending response.
		/// </summary>
		public void Pause( bool pause )
		{
			paused = pause;

			if( me && me.IsBlocking() )
			{
				desiredResponse = null;
				me.EndBlock();
				blockTime = 0f;
			}
		}

		/// <summary>
		/// While blocking a stunned attacker, drops the block and switches to a freshly rolled stun
		/// response with a new delay.
		/// </summary>
		private bool CheckAttackerStunned()
		{
			if( attacker.IsStunned() )
			{
				me.EndBlock();
				blockTime = 0f;
				desiredResponse = GetResponseForState( stunState );
				wait = Random.Range( desiredResponse.minTime, desiredResponse.maxTime );
				return true;
			}

			return false;
		}

		// Update is called once per frame
		private void Update()
		{
			if( paused )
				return;
			
			// Nothing happens without an attacker, so an idle fighter needs SetInitialAttacker or
			// a hit first.
			if( me && me.IsInCombat() && attacker && !m_health.isDead )
			{
				if( wait > 0 )
				{
					// Someone attacked me.  I'm waiting to react.
					wait -= TimingManager.gameDeltaTime;
				}
				else if( desiredResponse != null )
				{
					if( desiredResponse.isBlock )
					{
						if( me.IsBlocking() )
						{
							if( stunState == null || !CheckAttackerStunned() )
							{
								if( blockTime > 0 )
								{
									// Already blocking.  Wait for them to end their attack (blockTime)
									blockTime -= TimingManager.gameDeltaTime;
								}
								else
								{
									me.EndBlock();
									desiredResponse = null;
								}
							}
						}
						else
						{
							// Start blocking
							blockTime = Random.Range( desiredResponse.minBlockTime, desiredResponse.maxBlockTime );
							me.StartBlock( desiredResponse.block );
						}
					}
					else
					{
						// Attack now!
						// This can be the 'default' state, don't attack!
						if( desiredResponse.attack != CombatAttack.NoAttack )
						{
							me.DoAttack( desiredResponse.attack, attacker );
						}

						// Cleared whether or not an attack was made, so a later frame can roll
						// again.
						desiredResponse = null;
					}
				}
				else if( !me.IsBlocking() )
				{
					if( noAttackDelay > 0 )
					{
						noAttackDelay -= TimingManager.gameDeltaTime;
					}
					else
					{
						// Fallback when no NoAttack state exists, holding off further rolls for
						// 100 of game time.
						noAttackDelay = 100f;
						foreach( CombatState state in attackStates )
						{
							if( state.attackType == CombatAttack.NoAttack )
							{
								noAttackDelay = Random.Range( state.minDelayTime, state.maxDelayTime );
								// A negative wait lets the rolled response act on the next frame
								// without delay.
								wait = -1;
								desiredResponse = GetResponseForState( state );
								break;
							}
						}
					}
				}
			}
		}
	}
}
