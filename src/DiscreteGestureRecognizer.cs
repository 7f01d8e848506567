/// <summary>
/// Base class for all DiscreteGestureRecognizers
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class DiscreteGestureRecognizer<T> : GestureRecognizer<T> where T : DiscreteGesture, new()
{
    protected override void OnStateChanged( Gesture sender )
    {
        base.OnStateChanged( sender );

        T gesture = (T)sender;
        // Discrete gestures fire only once they have ended.
        if( gesture.State == GestureRecognitionState.Ended )
            RaiseEvent( gesture );
    }
}
