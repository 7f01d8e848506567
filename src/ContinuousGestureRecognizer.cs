/// <summary>
/// Interface for all ContinuousGestureRecognizers
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class ContinuousGestureRecognizer<T> : GestureRecognizer<T> where T : ContinuousGesture, new()
{
    protected override void Reset( T gesture )
    {
        base.Reset( gesture );
    }

    protected override void OnStateChanged( Gesture sender )
    {
        base.OnStateChanged( sender );

        T gesture = (T)sender;

        // check this gesture's event state and fire events accordingly
        switch( gesture.State )
        {
            // Listeners hear a continuous gesture only at its start and at its end, never for
            // InProgress updates.
            case GestureRecognitionState.Started:
                RaiseEvent( gesture );
                break;

            case GestureRecognitionState.Ended:
                RaiseEvent( gesture );
                break;

            case GestureRecognitionState.Failed:
                // A gesture that fails straight from Ready never started, so it fires no event.
                if( gesture.PreviousState != GestureRecognitionState.Ready )
                    RaiseEvent( gesture );
                break;
        }
    }
}
