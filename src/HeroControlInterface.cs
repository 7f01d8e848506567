/// <summary>
/// One method through which a hero controller receives a touch gesture.
/// </summary>
public interface HeroControlInterface
{
	void HandleGesture(Gesture gesture);
}
