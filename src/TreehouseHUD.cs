/*
 * Show redraws the hero's play points when a game and hero exist, then shows the mini HUD and the
 * orb HUD, passing the flash flag on.
 */
using UnityEngine;

public class TreehouseHUD : MonoBehaviour {


	public static void Show(bool bFlash=false)
	{
		if(Singleton<TheGame>.Instance && Singleton<TheGame>.Instance.hero)
		{
			Singleton<TheGame>.Instance.hero.DrawPlayPoints();
		}
		MiniHUD.Show();
		OrbHUD.Show(bFlash);


	}
}
