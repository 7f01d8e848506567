/*
 * Tracks whether an object named objectToTrack is inside this trigger box by counting enter and
 * exit events by name. isInRegion also returns true while this object is inactive, and for its
 * first four calls after Start, because each call lowers activeCount from 5 toward 0.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Region : MonoBehaviour
{
	private int heroInRegion = 0;
	public string objectToTrack = "Hero";
	
	private int activeCount = 5;
	
	public void Start()
	{
		activeCount = 5;
		heroInRegion = 0;
	}
	
	public bool isInRegion()
	{
		if(gameObject.activeSelf == false)
			return true;
			
		if(activeCount > 0)
		activeCount--;
		
		return heroInRegion>0 || activeCount>0;
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.transform.name == objectToTrack)
		{
			heroInRegion++;
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if(other.transform.name == objectToTrack)
		{
			heroInRegion--;
		}
	}
}
