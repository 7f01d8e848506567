/// <summary>
/// A DiscreteGesture is a Gesture that occurs on a single frame
/// (ie. no specific ongoing period, happens instantly)
/// (ie. same as Tap, Swipe, Spin, etc...)
/// </summary>
public class DiscreteGesture : Gesture
{
}
