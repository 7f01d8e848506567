/// <summary>
/// Base class for all gestures that span a period of time
/// </summary>
public abstract class ContinuousGesture : Gesture
{
    /// <summary>
    /// Currently reached phase of the gesture
    /// </summary>
    public ContinuousGesturePhase Phase
    {
        // Failed and Ended both read as Ended, so Phase alone cannot tell a cancelled gesture from
        // a finished one.
        get
        {
            switch( State )
            {
                case GestureRecognitionState.Started:
                    return ContinuousGesturePhase.Started;

                case GestureRecognitionState.InProgress:
                    return ContinuousGesturePhase.Updated;

                case GestureRecognitionState.Failed:
                case GestureRecognitionState.Ended:
                    return ContinuousGesturePhase.Ended;

                default:
                    return ContinuousGesturePhase.None;
            }
        }
    }
}
