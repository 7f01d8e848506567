/*
 * When any collider enters this object's trigger, every assigned landing marker is activated; null
 * entries are skipped, and nothing here ever deactivates them.
 */
using UnityEngine;

public class EnableLandingMarkers : MonoBehaviour {

	public GameObject[] LandingMarkers;

	void OnTriggerEnter(Collider other){
		foreach(GameObject marker in LandingMarkers){
			if(marker!=null)
				marker.SetActive(true);
		}
	}
}
