// The Animator's AboutToDie int; 0 is alive.
public enum eAboutToDie
{
	Alive = 0,
}
