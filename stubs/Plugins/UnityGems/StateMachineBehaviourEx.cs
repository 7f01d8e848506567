// Stand-in for the UnityGems StateMachineBehaviourEx script (the game's variant with OnUpdate/OnLateUpdate):
// a state machine whose state methods are named <State>_<Message> and found by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

public abstract class StateMachineBehaviourEx : MonoBehaviour
{
	static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

	object state;
	readonly Stack<object> stateStack = new Stack<object>();

	public Rigidbody rigidbody => GetComponent<Rigidbody>();

	// Setting a different state runs <old>_ExitState, then <new>_EnterState.
	public object currentState
	{
		get { return state; }
		set
		{
			if (Equals(state, value)) return;
			CallState("ExitState");
			state = value;
			CallState("EnterState");
		}
	}

	// Enters a state on top of the current one, which goes to the background until Return.
	public void Call(object newState)
	{
		CallState("StateToBackground");
		stateStack.Push(state);
		state = newState;
		CallState("EnterState");
	}

	public void Return()
	{
		if (stateStack.Count == 0) return;
		CallState("ExitState");
		state = stateStack.Pop();
		CallState("StateToForeground");
	}

	// Runs <currentState>_<message>, the message being the calling method's name unless given.
	protected void SendStateMessage(object param, [CallerMemberName] string message = "")
	{
		CallState(message, param);
	}

	protected virtual void OnAwake() { }
	protected virtual void OnUpdate() { }
	protected virtual void OnLateUpdate() { }

	void Awake() { OnAwake(); }
	void Update() { CallState("Update"); OnUpdate(); }
	void LateUpdate() { CallState("LateUpdate"); OnLateUpdate(); }
	void FixedUpdate() { CallState("FixedUpdate"); }

	void CallState(string message, object param = null)
	{
		if (state == null) return;
		string name = state + "_" + message;
		MethodInfo m;
		lock (s_methods)
		{
			if (!s_methods.TryGetValue((GetType(), name), out m))
			{
				for (Type t = GetType(); t != null && m == null; t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				s_methods[(GetType(), name)] = m;
			}
		}
		if (m == null) return;
		try { m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { param }); }
		catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
	}
}
