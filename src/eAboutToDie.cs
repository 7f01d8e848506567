/// <summary>
/// The Animator's AboutToDie int; 0 is alive.
/// </summary>
public enum eAboutToDie
{
	Alive = 0,
}
