/// <summary>
/// Five states of a camera fade: settled in or out, moving, or partial.
/// </summary>
public enum CameraFade
{
	FadedIn,
	FadedOut,
	FadingIn,
	FadingOut,
	PartiallyFaded,
}
