/*
 * Attaches a single analytics_events value to the GameObject it is on.
 */
using UnityEngine;

public class objectsAnalyticEventID : MonoBehaviour {
	public analytics_events mAnalyticEvent;
}
