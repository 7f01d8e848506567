/*
 * Holds a GauntletMenu reference set on the component and has no behaviour of its own.
 */
using UnityEngine;

public class GauntletPause : MonoBehaviour {

	public GauntletMenu Menu;
}
