/*
 * Drives one enemy at a time through a network of spline nodes. OnStart hides every queued enemy,
 * links nodes whose spline ends meet, and starts the first living enemy on the first node once a
 * start delay has run out. Each update calls UpdateAction, which ticks the current action until it
 * reports completion. NextAction then steps to the next action by index, trigger and probability,
 * and calls its Begin method. The Attack action runs a state machine that walks the enemy along
 * the attack spline nearest the hero, pushes a camera and opens a single-enemy fight box.
 * OnBackgroundUpdate also ticks this state machine.
 */
using UnityEngine;
using System.Collections.Generic;

public class BadGuyPath: MonoBehaviour
{
	public float		m_pathActiveDelay = 0f;
	public float		m_badGuyStartDelayMin = 0.5f;
	public float		m_badGuyStartDelayMax = 2.0f;
	/// <summary>
	/// Remaining start delay, counted down in StartBadGuyOnPath. It is loaded from
	/// m_pathActiveDelay on start and re-rolled between the min and max values while the current
	/// enemy is dead.
	/// </summary>
	private float		m_activeDelayTemp = 0f;

	[EnumMask(typeof(BadGuy.BadGuyClass))]
	[SerializeField]
	public BadGuy.BadGuyClass	m_excludeBadGuys = BadGuy.BadGuyClass.Undefined;
	/// <summary>
	/// Queue of enemies, used in list order. Dead or null entries are skipped, never removed.
	/// </summary>
	public List<BadGuy>			m_badGuys;
	protected BadGuy			m_currentBadGuy;

	public List<BadGuyNode>		m_nodes;
	public List<Transform>		m_randomTargets;

	protected BadGuyNode		m_currentNode;
	private PathAction			m_initialAction;
	protected PathAction.Action	m_currentAction;
	/// <summary>
	/// A value of -1 selects m_initialAction. Values 0 to Count-1 select entries of
	/// m_currentNode.m_pathAction.
	/// </summary>
	protected int				m_pathActionIndex;
	
	private Vector3				m_previousPosition;
	/// <summary>
	/// Set by ReachedEndOfSpline. Read by the Move action and by the attack Moving state.
	/// </summary>
	private bool				m_endOfSpline = false;
	/// <summary>
	/// Starts true. StartBadGuyOnPath clears it, and NextAction clears it only when a Begin method
	/// succeeds.
	/// </summary>
	private bool				m_actionComplete = true;

	public AttackCam			m_attackCamera;
	private Quaternion			m_throwDirectionQ;
	/// <summary>
	/// Grace timer shared by the fire and throw actions.
	/// </summary>
	private float				m_holdTime = 0;

	/// <summary>
	/// Attack stages, normally run in the order Waiting, BeginAttack, Moving, Posturing,
	/// EnterFightBox, InFightBox, ReturnToPosition, WaitAfterReturn, FightComplete.
	/// </summary>
	enum AttackStatus
	{
		Waiting,
		BeginAttack,
		Moving,
		Posturing,
		EnterFightBox,
		InFightBox,
		FightComplete,
		ReturnToPosition,
		WaitAfterReturn,
	}
	
	private AttackStatus	m_attackStatus = AttackStatus.Waiting;
	private Vector3			m_fightboxPosition;
	/// <summary>
	/// Pause after the hero returns. It is set to 0, so that stage lasts a single tick.
	/// </summary>
	private float			m_waitTime = 0f;
	private Spline			m_attackPath;

	void Awake()
	{
		OnAwake();
	}
	
	public virtual void OnAwake()
	{
		// Built-in 0.1 s Wait with 100% probability and no trigger, used at index -1. Because it
		// always passes, the search loop in NextAction always ends.
		m_initialAction = new PathAction();
		m_initialAction.m_timeMax = 0.1f;
		m_initialAction.m_timeMin = 0.1f;
		m_initialAction.m_action = PathAction.Action.Wait;
		m_initialAction.m_probability = 100f;
	}
	
	/// <summary>
	/// Returns null when there is no node or the index is past the end of the list, and the
	/// built-in action for index -1.
	/// </summary>
	protected PathAction GetCurrentPathAction()
	{
		if (m_currentNode != null)
		{
			if (m_pathActionIndex >= 0)
			{
				if (m_pathActionIndex < m_currentNode.m_pathAction.Count)
				{
					return m_currentNode.m_pathAction[m_pathActionIndex];
				}
			}
			else
			{
				return m_initialAction;
			}
		}		
		
		return null;
	}

	public void AddBadGuyToQueue(BadGuy badGuy)
	{
		m_badGuys.Add(badGuy);
	}

	public void StartBadGuyOnPath()
	{
		// The delay counts down first. Only when it has run out does the else-if run. That
		// condition reads as (nodes exist and no current enemy) or (current enemy dead), because
		// && binds tighter than ||.
		if (m_activeDelayTemp > 0f)
		{
			m_activeDelayTemp -= TimingManager.gameDeltaTime;
		}
		else if (m_nodes.Count > 0 && m_currentBadGuy == null || (m_currentBadGuy && m_currentBadGuy.GetHealth().isDead))
		{
			m_endOfSpline = false;
			m_currentBadGuy = null;
			m_currentNode = m_nodes[0];
			// Index -1 makes the first NextAction step land on action 0.
			m_pathActionIndex = -1;
			foreach (BadGuy badGuy in m_badGuys)
			{
				if (badGuy == null) continue;
				if (badGuy.GetHealth().isDead == false)
				{
					m_currentBadGuy = badGuy;
					break;
				}
			}
			
			// The new enemy starts in a Move action. It completes once ReachedEndOfSpline is
			// called, and then NextAction begins the node's actions.
			if (m_currentBadGuy != null)
			{
				m_currentBadGuy.gameObject.SetActive(true);
				m_currentBadGuy.BeginFollowPath(this, m_currentNode.m_velocity, (m_currentNode.m_direction) ? BadGuy.Direction.Forwards : BadGuy.Direction.Backwards, true);
				m_actionComplete = false;
				m_currentAction = PathAction.Action.Move;
			}
		}
	}
	
	/// <summary>
	/// True while an enemy is assigned or any queued enemy is still alive.
	/// </summary>
	public bool IsPathInUse()
	{
		if (m_currentBadGuy != null)
		{
			return true;
		}
		else
		{
			foreach (BadGuy badGuy in m_badGuys)
			{
				if (badGuy != null)
				{
					if (!badGuy.GetHealth().isDead)
					{
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	public void ReachedEndOfSpline()
	{
		m_endOfSpline = true;
	}
		
	/// <summary>
	/// Moves to a random exit node and restarts the spline. With no exits, nothing changes, so
	/// m_endOfSpline keeps its value.
	/// </summary>
	public void ContinueAlongPath()
	{
		int numExitNodes = m_currentNode.m_exitNodes.Count;
		if (numExitNodes > 0)
		{		
			int npi = UnityEngine.Random.Range(0,numExitNodes);
			m_endOfSpline = false;
			m_currentNode = m_currentNode.m_exitNodes[npi];
			m_currentBadGuy.BeginFollowPath(this, m_currentNode.m_velocity, (m_currentNode.m_direction) ? BadGuy.Direction.Forwards : BadGuy.Direction.Backwards, false);
		}
	}
	
	/// <summary>
	/// Links current to every other node whose start lies within 1 unit of current's end. The
	/// comparison uses squared distance, so dist &lt; 1 means under 1 unit.
	/// </summary>
	private void GetPossibleNodes(BadGuyNode current)
	{
		current.m_exitNodes.Clear();
		
		if (m_nodes.Count > 1)
		{
			if (current.m_spline != null)
			{
				// Current's end point is read at t=0 when m_direction is true and at t=1
				// otherwise. Candidates use the opposite mapping for their start.
				float timeOnSpline = (current.m_direction) ? 0f : 1f;
				Vector3 p0 = current.m_spline.GetPositionOnSpline(timeOnSpline);

				foreach(BadGuyNode exit in m_nodes)
				{
					if (exit == current) continue;
					if (exit.m_spline == null) continue;

					timeOnSpline = (exit.m_direction) ? 1f : 0f;
					Vector3 p1 = exit.m_spline.GetPositionOnSpline(timeOnSpline);
					float dist = Vector3.SqrMagnitude(p0 - p1);
					
					if (dist < 1f)
					{
						current.m_exitNodes.Add(exit);
						
						//snaps the nodes of spline to each other
						foreach(SplineNode splineNode in exit.m_spline.splineNodesArray)
						{
							float pointDist = Vector3.SqrMagnitude(splineNode.Position - p1);
							// Squared distance 0.5 means about 0.71 units. The first spline node
							// of the exit that close to p1 is moved onto p0, so the two splines
							// share the point exactly.
							if (pointDist < 0.5f)
							{
								splineNode.Position = p0;
								break;
							}
						}
					}
				}
			}
		}
	}
	
	public Spline GetCurrentSpline()
	{
		if (m_currentNode != null)
		{
			return m_currentNode.m_spline;
		}
		return null;
	}
	
	/// <summary>
	/// Re-entrant reset: clears the node and enemy, reloads the start delay, hides all queued
	/// enemies and rebuilds exit links before trying to start. If the delay is positive, this first
	/// StartBadGuyOnPath call only counts it down.
	/// </summary>
	public virtual void OnStart()
	{	
		m_currentNode = null;
		m_currentBadGuy = null;
		m_activeDelayTemp = m_pathActiveDelay;

		if (m_nodes.Count > 0)
		{
			foreach (BadGuy badGuy in m_badGuys)
			{
				if (badGuy == null) continue;
				
				badGuy.gameObject.SetActive(false);
			}
			
			foreach (BadGuyNode node in m_nodes)
			{
				GetPossibleNodes(node);
			}
			
			StartBadGuyOnPath();
		}
	}
	
	public virtual void OnUpdate()
	{
		if (m_currentBadGuy)
		{
			if (m_currentBadGuy.GetHealth().isDead)
			{
				// Re-rolled on every update while the current enemy reports dead.
				m_activeDelayTemp = UnityEngine.Random.Range(m_badGuyStartDelayMin, m_badGuyStartDelayMax);
			}
		}

		// No replacement enemy starts during an Attack, so the attack state machine can finish
		// first.
		if (m_currentAction != PathAction.Action.Attack)
		{
			if (m_currentBadGuy == null  || (m_currentBadGuy.GetHealth().isDead && m_badGuys.Count > 0))
			{
				StartBadGuyOnPath();
			}
		}
		
		if (m_currentBadGuy != null)
		{
			UpdateAction();
		}
	}
	
	/// <summary>
	/// Ticks only the Attack action.
	/// </summary>
	public virtual void OnBackgroundUpdate()
	{
		if (m_currentBadGuy && m_currentAction == PathAction.Action.Attack)
		{
			UpdateAction();
		}
	}
	
	public virtual bool BeginActionWait(PathAction action)
	{
		return true;
	}
	
	/// <summary>
	/// Wait and TakeCover just count m_time down. For example, m_time 1.5 ends after 1.5 s of game
	/// time.
	/// </summary>
	public virtual bool ActionWait()
	{
		m_currentNode.m_time -= TimingManager.gameDeltaTime;
		bool complete = (m_currentNode.m_time <= 0f);
		return complete;
	}
	
	/// <summary>
	/// With no weapon, a Fire action becomes a Throw. m_currentAction is overwritten so that
	/// UpdateAction ticks ActionThrow.
	/// </summary>
	bool BeginActionFireOrThrow(PathAction action)
	{
		if (m_currentBadGuy.GetWeapon())
		{
			m_currentAction = PathAction.Action.Fire;
			return BeginActionFire(action);
		}
		else
		{
			m_currentAction = PathAction.Action.Throw;
			return BeginActionThrow(action);
		}
	}
	
	public virtual bool BeginActionFire(PathAction action)
	{
		m_currentBadGuy.FireAtHero();
		m_holdTime = 4f;
		return true;
	}
	
	/// <summary>
	/// Shooting holds the timer at 2 s. The action ends 2 s after shooting stops, or 4 s after the
	/// start if shooting never begins.
	/// </summary>
	public virtual bool ActionFire()
	{
		if (m_currentBadGuy.IsShooting())
		{
			m_holdTime = 2f;
		}
		else
		{
			m_holdTime-= TimingManager.gameDeltaTime;
			
			if (m_holdTime < 0f)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public virtual bool BeginActionFireAtTarget(PathAction action)
	{
		m_currentBadGuy.FireAtHero();
		m_currentNode.m_time = 3.25f;
		return true;
	}
	
	public virtual bool ActionFireAtTarget()
	{
		if (m_currentBadGuy.IsShooting() == false)
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Starts the next spline right away. ActionMove then waits for its end.
	/// </summary>
	public virtual bool BeginActionMove(PathAction action)
	{		
		ContinueAlongPath();
		return true;
	}
	
	public virtual bool ActionMove()
	{
		return m_endOfSpline;
	}
	
	public virtual bool BeginActionTakeCover(PathAction action)
	{
		return true;
	}
	
	public virtual bool ActionTakeCover()
	{
		m_currentNode.m_time -= TimingManager.gameDeltaTime;
		bool complete = (m_currentNode.m_time <= 0f);
		return complete;
	}
	
	public virtual bool BeginActionPeep(PathAction action)
	{
		// BeginPeek gets 1 for PeepLeft and 2 for PeepRight.
		int direction = (action.m_action == PathAction.Action.PeepLeft) ? 1 : 2;
		m_currentBadGuy.BeginPeek(direction);
		return true;
	}
	
	public virtual bool ActionPeep()
	{
		m_currentNode.m_time -= TimingManager.gameDeltaTime;
		if (m_currentNode.m_time <= 0f)
		{
			m_currentBadGuy.EndPeek();
			return true;
		}

		return false;
	}
	
	public virtual bool BeginActionThrow(PathAction action)
	{
		m_currentBadGuy.ThrowMissile();
		m_holdTime = 4f;
		return true;
	}
	
	public virtual bool ActionThrow()
	{
		return WaitThrown();
	}
	
	public virtual bool BeginActionThrowAtTarget(PathAction action)
	{
		// The integer Random.Range excludes its maximum, so r lies in 0 to Count-1.
		int r = UnityEngine.Random.Range(0,m_randomTargets.Count);
		Transform target = m_randomTargets[r];
		
		Vector3 dir = target.position - m_currentBadGuy.transform.position;
		// Zeroing y keeps the turn to yaw only.
		dir.y = 0f;
		m_throwDirectionQ = Quaternion.LookRotation(dir);
		m_currentBadGuy.ThrowMissileAtTarget(target);
		m_holdTime = 4f;
		return true;
	}
	
	public virtual bool ActionThrowAtTarget()
	{
		// Each tick turns by a fraction of the remaining angle equal to the frame time. For
		// example, 0.02 s of delta closes 2% of the gap.
		m_currentBadGuy.transform.rotation = Quaternion.Slerp(m_currentBadGuy.transform.rotation,m_throwDirectionQ,TimingManager.gameDeltaTime);
		return WaitThrown();
	}
	
	/// <summary>
	/// Same rule as ActionFire: a 2 s hold after throwing stops, with the 4 s set at Begin as the
	/// limit if no throw starts.
	/// </summary>
	bool WaitThrown()
	{
		if (m_currentBadGuy.IsThrowing())
		{
			m_holdTime = 2f;
		}
		else
		{
			m_holdTime-= TimingManager.gameDeltaTime;
			
			if (m_holdTime < 0f)
			{
				return true;
			}
		}
		
		return false;		
	}
	
	/// <summary>
	/// Casts down from 5 units above the point for 10 units, so it finds ground between 5 above and
	/// 5 below. On a miss it returns the point unchanged.
	/// </summary>
	public Vector3 StickToFloor(Vector3 position)
	{
		RaycastHit hitInfo;
		Vector3 startPoint = position + Vector3.up * 5f;
		if (Physics.Raycast(startPoint,(-Vector3.up),out hitInfo,10f,LayerStateMasks.GetMask(LayerStateMasks.Mask.PathRayCast)))
		{
			position = hitInfo.point;
		}
		
		return position;
	}
	
	/// <summary>
	/// Returning false leaves m_actionComplete true, so the next UpdateAction moves on to another
	/// action.
	/// </summary>
	public virtual bool BeginActionAttack(PathAction action)
	{
		HeroControlScript hero = TheGame.Instance.hero;
	
		if (hero.CanBeginMeleeCombat() == false)
		{
			return false;
		}
		
		if (hero.InPathAttack())
		{
			return false;
		}

		if (!m_currentBadGuy.SetAttackTarget())
		{
			return false;
		}

		//start the armed path attack..
		m_attackStatus = AttackStatus.Waiting;
		return true;
	}
	
	public virtual bool ActionAttack()
	{
		bool complete = false;
		HeroControlScript hero = TheGame.Instance.hero;
		PathAction pathAction = GetCurrentPathAction();
		switch(m_attackStatus)
		{
			// Waits for a click on the enemy. Once m_time drops below 0, the target is cleared
			// every tick, and the action gives up after one more second, below -1.
			case AttackStatus.Waiting:
				if (m_currentBadGuy.attackClicked)
				{
					m_attackStatus = AttackStatus.BeginAttack;
				}
				else
				{
					m_currentNode.m_time -= TimingManager.gameDeltaTime;
					
					if (m_currentNode.m_time < 0f)
					{
						m_currentBadGuy.ClearAttackTarget();
						if (m_currentNode.m_time < -1f)
						{
							complete = true;
						}
					}
				}
				break;
				
			// If the enemy is alive, this picks the attack spline and fight box position, pushes
			// the camera and moves the section to the background. It then starts the enemy on the
			// spline, records the hero's position for the return, and drops cover, catch and
			// shield before sending the hero to the fight box.
			case AttackStatus.BeginAttack:
				if (!m_currentBadGuy.GetHealth().isDead)
				{
					ChooseAttackPath();
					
					if (m_attackCamera)
					{
						m_attackCamera.SetTarget(m_currentBadGuy.transform);
						m_attackCamera.AttachTo(TheGame.Instance.hero.gameObject.transform);
						CameraManager.Instance.PushCamera(m_attackCamera);
						TheGame.Instance.level.MoveCurrentSectionToBackground();
					}
					
					m_currentBadGuy.BeginFollowSpline(m_attackPath,1f,WrapMode.Once,BadGuy.Direction.Forwards);
					m_previousPosition= TheGame.Instance.hero.transform.position;
					hero.ExitCover();
					hero.GetHeroProjectileCombatController().ClearCatch();
					if (hero.shield)
					{
						hero.shield.EndShield();
					}
					hero.BeginPathAttack(m_fightboxPosition);
					m_attackStatus = AttackStatus.Moving;
				}
				else
				{
					if (m_attackCamera)
					{
						CameraManager.Instance.PopCamera();
					}
					
					hero.EndPathAttack();
					complete = true;
				}
				break;
				
			// Keeps the hero facing the enemy. Posturing begins only when the enemy has reached
			// the spline end and the hero has stopped moving.
			case AttackStatus.Moving:
				Vector3 attackDir = m_currentBadGuy.transform.position - TheGame.Instance.hero.transform.position;
				hero.SetPrefersToFaceDirection(true,attackDir,0.1f);
				
				if (m_endOfSpline)
				{
					if (!hero.IsMovingToPosition())
					{
						m_attackStatus = AttackStatus.Posturing;
						m_currentNode.m_time = 1f;
					}
				}
				
				// A death on the approach skips the fight and sends the hero back.
				if (m_currentBadGuy.GetHealth().isDead)
				{
					m_attackStatus = AttackStatus.ReturnToPosition;
					TheGame.Instance.hero.MoveToPosition(m_previousPosition);
					if (m_attackCamera)
					{
						CameraManager.Instance.PopCamera();
					}
				}
				break;
				
			case AttackStatus.Posturing:
				m_currentNode.m_time -= TimingManager.gameDeltaTime;
				if (m_currentNode.m_time <= 0f)
				{
					m_attackStatus = AttackStatus.EnterFightBox;
				}
				break;
				
			// Opens the section's fight box with just this enemy.
			case AttackStatus.EnterFightBox:
				SectionBase section = TheGame.Instance.level.currentSection;
				List<BadGuyInterface> activeBadGuys = new List<BadGuyInterface>(1);
				activeBadGuys.Add(m_currentBadGuy);
				section.ActivateFightBox(activeBadGuys);
				m_attackStatus = AttackStatus.InFightBox;
				break;
				
			case AttackStatus.InFightBox:
				// The fight is over once the current section is no longer a SectionFightBox.
				if (TheGame.Instance.level.currentSection as SectionFightBox == null)
				{
					m_attackStatus = AttackStatus.ReturnToPosition;
					MeleeCombat.MeleeCombatBase badGuyMeleeCombat = m_currentBadGuy.gameObject.GetComponent<MeleeCombat.MeleeCombatBase>();
					if (badGuyMeleeCombat)
					{					
						if (!badGuyMeleeCombat.isDead)
						{						
							// A surviving enemy retreats by running the attack spline backwards.
							m_currentBadGuy.BeginFollowSpline(m_attackPath,1f,WrapMode.Once,BadGuy.Direction.Backwards);
						}
						else
						{
							m_currentBadGuy.GetHealth().KillMeQuick();
						}
					}
					
					MeleeCombat.MeleeCombatBase heroMeleeCombat = hero.GetHeroMeleeCombatController();
					if (heroMeleeCombat && heroMeleeCombat.isDead)
					{
						CharacterHealth health = hero.GetHealth();
						// A lost fight costs 6 health, only when health is above 6, so this
						// penalty never brings the hero to 0.
						if (health.health > 6f)
						{
							hero.GetHealth().DoDamage(6);
						}
					}
					
					hero.MoveToPosition(m_previousPosition);
					if (m_attackCamera)
					{
						CameraManager.Instance.PopCamera();
					}
				}
				break;
				
			case AttackStatus.ReturnToPosition:
				if (!TheGame.Instance.hero.IsMovingToPosition())
				{
					m_attackStatus = AttackStatus.WaitAfterReturn;
					m_waitTime = 0f;
				}
				break;
				
			case AttackStatus.WaitAfterReturn:
				m_waitTime -= TimingManager.gameDeltaTime;
				if (m_waitTime < 0f)
				{
					m_attackStatus = AttackStatus.FightComplete;
				}
				break;
				
			// Ends the hero's path attack and deactivates the trigger's navigation node, if one is
			// set.
			case AttackStatus.FightComplete:
				hero.EndPathAttack();
				if (pathAction.m_trigger)
				{
					if (pathAction.m_trigger.m_associatedNavigationNode != null)
					{
						pathAction.m_trigger.m_associatedNavigationNode.m_active = false;
					}
				}
				complete = true;
				break;
		}
		
		return complete;
	}
	
	/// <summary>
	/// Picks the attack spline whose end (t=1) is closest to the hero. The fight box is placed one
	/// melee separation past that end, along its forward direction, then snapped to the floor. For
	/// example, an end at (0,0,0) facing +z with separation 1.6 gives (0,0,1.6) before the raycast.
	/// </summary>
	public void ChooseAttackPath()
	{
		int numAttackPaths = m_currentNode.m_attackSplines.Count;
		if (numAttackPaths > 0)
		{			
			m_attackPath = null;
			float distSq = float.MaxValue;
			Vector3 heroPos = TheGame.Instance.hero.transform.position;
			foreach(Spline spline in m_currentNode.m_attackSplines)
			{
				Vector3 endPoint = spline.GetPositionOnSpline(1f);
				float currentDist = (heroPos - endPoint).sqrMagnitude;
				if (currentDist < distSq)
				{
					distSq = currentDist;
					m_attackPath = spline;
				}
			}
			
			if (m_attackPath!= null)
			{
				m_endOfSpline = false;
				float separation = m_currentBadGuy.GetMeleeCombat().separation;
				m_fightboxPosition = m_attackPath.GetPositionOnSpline(1f);
				Vector3 offset = m_attackPath.GetOrientationOnSpline(1f) * Vector3.forward;
				offset *= separation;
				m_fightboxPosition = StickToFloor(m_fightboxPosition + offset);
			}
		}
	}
	
	public void UpdateAction()
	{
		if (m_currentNode != null && m_currentNode.m_pathAction.Count > 0)
		{
			if (m_currentBadGuy != null)
			{
				// While the enemy is frozen or about to die, nothing advances and all action
				// timers pause.
				if (m_currentBadGuy.IsFrozen() || m_currentBadGuy.aboutToDie)
				{
					return;
				}
			}
			
			if (m_actionComplete == false)
			{			
				switch(m_currentAction)
				{
					case PathAction.Action.Wait:
						m_actionComplete = ActionWait();
						break;
					
					case PathAction.Action.Fire:
						m_actionComplete = ActionFire();
						break;
					
					case PathAction.Action.FireAtRandomTarget:
						m_actionComplete = ActionFireAtTarget();
						break;
					
					case PathAction.Action.Throw:
						m_actionComplete = ActionThrow();
						break;
					
					case PathAction.Action.ThrowAtRandomTarget:
						m_actionComplete = ActionThrowAtTarget();
						break;
					
					case PathAction.Action.Move:
						m_actionComplete = ActionMove();
						break;				

					case PathAction.Action.TakeCover:
						m_actionComplete = ActionTakeCover();
						break;
						
					case PathAction.Action.PeepLeft:
					case PathAction.Action.PeepRight:
						m_actionComplete = ActionPeep();
						break;

					case PathAction.Action.Attack:
						m_actionComplete = ActionAttack();
						break;
				}
			}
			
			// Completion is checked every tick, so a Begin method that returned false leads to
			// another NextAction call.
			if (m_actionComplete)
			{
				NextAction();
			}
		}
	}
	
	public void NextAction()
	{
		if (m_currentNode.m_pathAction.Count > 0)
		{		
			//iterates on path array		
			PathAction action = GetCurrentPathAction();
			bool probabilityCheck = false;
			// Steps forward with wraparound to -1. An action is skipped when its trigger is not
			// active or its probability roll fails. For example, with 3 actions at index 2, the
			// next step gives 3, which wraps to -1, the built-in wait.
			while(probabilityCheck == false)
			{
				m_pathActionIndex++;
				if (m_pathActionIndex >= m_currentNode.m_pathAction.Count)
				{
					m_pathActionIndex = -1;
				}
				action = GetCurrentPathAction();
				if (action.m_trigger)
				{
					if (action.m_trigger.IsTriggered() == false)
					{
						action = null;
					}
				}
				
				if (action != null)
				{
					float prob = action.m_probability;
					if (Random.Range(0f,100f) <= prob)
					{
						probabilityCheck = true;
					}
				}
			}
			
			m_currentAction = action.m_action;
			// The time is rolled before Begin runs, so Begin methods can overwrite it.
			m_currentNode.m_time = UnityEngine.Random.Range(action.m_timeMin,action.m_timeMax);
			bool actionReady = false;
			switch(m_currentAction)
			{
				case PathAction.Action.Wait:
					actionReady = BeginActionWait(action);
					break;
				
				case PathAction.Action.Fire:
					actionReady = BeginActionFireOrThrow(action);
					break;
				
				case PathAction.Action.FireAtRandomTarget:
					actionReady = BeginActionFireAtTarget(action);
					break;
				
				case PathAction.Action.Throw:
					actionReady = BeginActionThrow(action);
					break;
				
				case PathAction.Action.ThrowAtRandomTarget:
					actionReady = BeginActionThrowAtTarget(action);
					break;
				
				case PathAction.Action.Move:
					actionReady = BeginActionMove(action);
					break;				

				case PathAction.Action.TakeCover:
					actionReady = BeginActionTakeCover(action);
					break;
					
				case PathAction.Action.PeepLeft:
				case PathAction.Action.PeepRight:
					actionReady = BeginActionPeep(action);
					break;

				case PathAction.Action.Attack:
					actionReady = BeginActionAttack(action);
					break;
			}
			
			if (actionReady)
			{
				m_actionComplete = false;
			}
		}
	}
}
