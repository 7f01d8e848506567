/*
 * Serializable route data edited in the inspector. Each BadGuyNode pairs a spline with a travel
 * direction and speed, and holds an ordered list of PathAction steps. Each step is timed, weighted
 * by a probability and optionally gated by a trigger.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class PathAction
{
	public enum Action
	{
		Wait,
		Unused1,
		Unused2,
		Fire, 
		FireAtRandomTarget, 
		Throw, 
		ThrowAtRandomTarget, 
		Move, 
		TakeCover, 
		PeepLeft, 
		PeepRight,
		Attack,
	};

	public BadGuyPathCollisionHandler m_trigger;
	public Action m_action;
	public float   m_timeMin;
	public float   m_timeMax;
	/// <summary>
	/// A percentage that BadGuyPath.NextAction compares against Random.Range(0, 100). The default
	/// of 100 always passes.
	/// </summary>
	public float   m_probability = 100.0f;
}

[Serializable]
public class BadGuyNode
{
    public List<PathAction> m_pathAction;
    /// <summary>
    /// Countdown shared by whichever action of this node is running. NextAction fills it from
    /// m_timeMin and m_timeMax.
    /// </summary>
    [HideInInspector]
    public float m_time;
    /// <summary>
    /// True makes BadGuyPath start the enemy with BadGuy.Direction.Forwards, false with Backwards.
    /// </summary>
    public bool m_direction;

    [Range(0, 5)]
    public float m_velocity = 1;
    public Spline m_spline;

    public List<Spline> m_attackSplines; //an attack spline that the badguy follows when attacking.
    /// <summary>
    /// Rebuilt by BadGuyPath.GetPossibleNodes from spline end points. ContinueAlongPath picks one
    /// of them at random.
    /// </summary>
    [HideInInspector]
    public List<BadGuyNode> m_exitNodes;

}
