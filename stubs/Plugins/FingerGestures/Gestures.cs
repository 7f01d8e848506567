// Stand-in for the FingerGestures package: gestures and their recognizers (tap, drag, pinch, swipe),
// stepped each frame by the FingerGestures singleton with the fingers that are down.
using UnityEngine;

public enum GestureRecognitionState { Ready, Started, InProgress, Failed, Ended }

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public abstract class Gesture
{
	GestureRecognitionState state = GestureRecognitionState.Ready;
	GestureRecognitionState previousState = GestureRecognitionState.Ready;

	public GestureRecognitionState State
	{
		get { return state; }
		set
		{
			if (state == value) return;
			previousState = state;
			state = value;
			if (Recognizer != null) Recognizer.StateChanged(this);
		}
	}

	public GestureRecognitionState PreviousState => previousState;
	public IFingerList Fingers { get; internal set; } = new FingerGestures.FingerList();
	public Vector2 Position { get; internal set; }
	public Vector2 StartPosition { get; internal set; }
	public float StartTime { get; internal set; }
	public float ElapsedTime => Time.time - StartTime;
	public GameObject Selection { get; internal set; }
	public RaycastHit Hit { get; internal set; }
	public GestureRecognizer Recognizer { get; internal set; }

	internal void ClearState() { state = previousState = GestureRecognitionState.Ready; }
}

public abstract class GestureRecognizer : MonoBehaviour
{
	public int RequiredFingerCount = 1;
	// Pixels a finger may stray before a tap fails / a drag or pinch begins.
	public float MoveTolerance = 10f;

	protected abstract string EventMessageName { get; }

	protected virtual void OnStateChanged(Gesture sender) { }
	internal void StateChanged(Gesture sender) { OnStateChanged(sender); }
	internal abstract void UpdateGesture(IFingerList touches);

	protected virtual void OnEnable() { FingerGestures.Register(this, true); }
	protected virtual void OnDisable() { FingerGestures.Register(this, false); }
}

public abstract class GestureRecognizer<T> : GestureRecognizer where T : Gesture, new()
{
	T gesture;

	protected virtual void Reset(T gesture)
	{
		gesture.ClearState();
		gesture.Fingers = new FingerGestures.FingerList();
		gesture.Selection = null;
		gesture.Hit = new RaycastHit();
	}

	// Gives the gesture to the FingerGestures listeners and handlers, and as a message to this object.
	protected void RaiseEvent(T gesture)
	{
		FingerGestures.FireEvent(gesture);
		gameObject.SendMessage(EventMessageName, gesture, SendMessageOptions.DontRequireReceiver);
	}

	// The next state of the gesture for this frame's fingers.
	protected abstract GestureRecognitionState Recognize(T gesture, FingerGestures.FingerList touches);

	protected void Begin(T gesture, FingerGestures.FingerList touches)
	{
		gesture.Fingers = new FingerGestures.FingerList(touches);
		gesture.StartPosition = touches.Average(f => f.StartPosition);
		gesture.Position = touches.Average(f => f.Position);
		gesture.StartTime = Time.time;
		RaycastHit hit;
		gesture.Selection = FingerGestures.Pick(gesture.StartPosition, out hit);
		gesture.Hit = hit;
	}

	internal override void UpdateGesture(IFingerList touches)
	{
		if (gesture == null)
		{
			gesture = new T();
			gesture.Recognizer = this;
			Reset(gesture);
		}
		if (gesture.State == GestureRecognitionState.Ended || gesture.State == GestureRecognitionState.Failed)
		{
			// a finished gesture waits for every finger to lift before it can start again
			if (touches.Count > 0) return;
			Reset(gesture);
		}
		GestureRecognitionState next = Recognize(gesture, (FingerGestures.FingerList)touches);
		gesture.State = next;
		if (next == GestureRecognitionState.InProgress && gesture is ContinuousGesture)
			RaiseEvent(gesture);
	}
}

public class TapGesture : DiscreteGesture
{
	public int Taps { get; internal set; }
}

public class TapRecognizer : DiscreteGestureRecognizer<TapGesture>
{
	public int RequiredTaps = 1;
	public float MaxDuration = 0.5f;
	public float MaxDelayBetweenTaps = 0.4f;

	bool pressed;
	float lastTime;

	protected override string EventMessageName => "OnTap";

	protected override GestureRecognitionState Recognize(TapGesture gesture, FingerGestures.FingerList touches)
	{
		GestureRecognitionState state = gesture.State;
		if (state == GestureRecognitionState.Ready)
		{
			if (touches.Count != RequiredFingerCount) return state;
			Begin(gesture, touches);
			gesture.Taps = 0;
			pressed = true;
			lastTime = Time.time;
			return GestureRecognitionState.Started;
		}
		if (touches.Count > RequiredFingerCount) return GestureRecognitionState.Failed;
		if (pressed)
		{
			if (touches.Count == 0)
			{
				pressed = false;
				lastTime = Time.time;
				gesture.Taps++;
				return gesture.Taps >= RequiredTaps ? GestureRecognitionState.Ended : GestureRecognitionState.InProgress;
			}
			gesture.Position = touches.Average(f => f.Position);
			if ((gesture.Position - gesture.StartPosition).magnitude > MoveTolerance || Time.time - lastTime > MaxDuration)
				return GestureRecognitionState.Failed;
			return state;
		}
		if (Time.time - lastTime > MaxDelayBetweenTaps) return GestureRecognitionState.Failed;
		if (touches.Count == RequiredFingerCount)
		{
			if ((touches.Average(f => f.Position) - gesture.StartPosition).magnitude > MoveTolerance)
				return GestureRecognitionState.Failed;
			pressed = true;
			lastTime = Time.time;
		}
		return state;
	}
}

public class DragGesture : ContinuousGesture
{
	public Vector2 DeltaMove { get; internal set; }
	public Vector2 TotalMove { get; internal set; }
}

public class DragRecognizer : ContinuousGestureRecognizer<DragGesture>
{
	protected override string EventMessageName => "OnDrag";

	protected override GestureRecognitionState Recognize(DragGesture gesture, FingerGestures.FingerList touches)
	{
		if (gesture.State == GestureRecognitionState.Ready)
		{
			if (touches.Count != RequiredFingerCount) return gesture.State;
			Vector2 move = touches.Average(f => f.Position - f.StartPosition);
			if (move.magnitude <= MoveTolerance) return gesture.State;
			Begin(gesture, touches);
			gesture.DeltaMove = gesture.TotalMove = gesture.Position - gesture.StartPosition;
			return GestureRecognitionState.Started;
		}
		if (touches.Count != RequiredFingerCount)
		{
			gesture.DeltaMove = Vector2.zero;
			return GestureRecognitionState.Ended;
		}
		Vector2 pos = touches.Average(f => f.Position);
		gesture.DeltaMove = pos - gesture.Position;
		gesture.Position = pos;
		gesture.TotalMove = pos - gesture.StartPosition;
		return GestureRecognitionState.InProgress;
	}
}

public class PinchGesture : ContinuousGesture
{
	// gap change since the last event, and the current gap between the two fingers (pixels)
	public float Delta { get; internal set; }
	public float Gap { get; internal set; }
}

public class PinchRecognizer : ContinuousGestureRecognizer<PinchGesture>
{
	public PinchRecognizer() { RequiredFingerCount = 2; }

	protected override string EventMessageName => "OnPinch";

	protected override GestureRecognitionState Recognize(PinchGesture gesture, FingerGestures.FingerList touches)
	{
		if (gesture.State == GestureRecognitionState.Ready)
		{
			if (touches.Count != 2) return gesture.State;
			float startGap = (touches[0].StartPosition - touches[1].StartPosition).magnitude;
			float gap = (touches[0].Position - touches[1].Position).magnitude;
			Vector2 move0 = touches[0].Position - touches[0].StartPosition, move1 = touches[1].Position - touches[1].StartPosition;
			// the fingers must move apart or together, not side by side
			if (Mathf.Abs(gap - startGap) <= MoveTolerance || Vector2.Dot(move0, move1) > 0f) return gesture.State;
			Begin(gesture, touches);
			gesture.Gap = gap;
			gesture.Delta = gap - startGap;
			return GestureRecognitionState.Started;
		}
		if (touches.Count != 2)
		{
			gesture.Delta = 0f;
			return GestureRecognitionState.Ended;
		}
		float newGap = (touches[0].Position - touches[1].Position).magnitude;
		gesture.Delta = newGap - gesture.Gap;
		gesture.Gap = newGap;
		gesture.Position = touches.Average(f => f.Position);
		return GestureRecognitionState.InProgress;
	}
}

public class SwipeGesture : DiscreteGesture
{
	public FingerGestures.SwipeDirection Direction { get; internal set; }
	public Vector2 Move { get; internal set; }
}

public class SwipeRecognizer : DiscreteGestureRecognizer<SwipeGesture>
{
	public float MinDistance = 50f;
	public float MaxDuration = 0.75f;

	protected override string EventMessageName => "OnSwipe";

	protected override GestureRecognitionState Recognize(SwipeGesture gesture, FingerGestures.FingerList touches)
	{
		if (gesture.State == GestureRecognitionState.Ready)
		{
			if (touches.Count != RequiredFingerCount) return gesture.State;
			Begin(gesture, touches);
			return GestureRecognitionState.Started;
		}
		if (touches.Count > RequiredFingerCount || gesture.ElapsedTime > MaxDuration) return GestureRecognitionState.Failed;
		if (touches.Count > 0)
		{
			gesture.Position = touches.Average(f => f.Position);
			return gesture.State;
		}
		gesture.Move = gesture.Position - gesture.StartPosition;
		if (gesture.Move.magnitude < MinDistance) return GestureRecognitionState.Failed;
		if (Mathf.Abs(gesture.Move.x) >= Mathf.Abs(gesture.Move.y))
			gesture.Direction = gesture.Move.x > 0f ? FingerGestures.SwipeDirection.Right : FingerGestures.SwipeDirection.Left;
		else
			gesture.Direction = gesture.Move.y > 0f ? FingerGestures.SwipeDirection.Up : FingerGestures.SwipeDirection.Down;
		return GestureRecognitionState.Ended;
	}
}
