/*
 * Exposes TimingManager.Pause as an instance method, so scene events can pause game timing.
 */
using UnityEngine;

public class CraftingMenuEvent : MonoBehaviour {

	public void Pause()
	{
		TimingManager.Pause();
	}
}
