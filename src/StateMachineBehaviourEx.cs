/*
 * Typed view of the inherited currentState; reading it casts to T.
 */
using ArabicSupport;


using UnityEngine;

public abstract class StateMachineBehaviourEx<T> : StateMachineBehaviourEx
{
    public T activeState
	{
		get
		{
			return (T)currentState;
		}
		set
		{
			currentState = value;
		}
	}

}
