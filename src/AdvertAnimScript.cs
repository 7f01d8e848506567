using UnityEngine;

public class AdvertAnimScript : MonoBehaviour {

	public Transform m_welvalioHeadTransform;
	

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Animation event receiver. Only "welvalio_lands" does anything; any other event string is ignored.
	/// </summary>
	public void OnAnimationEvent (string ev) {
		switch (ev) {

		case "welvalio_lands":
			if (m_welvalioHeadTransform != null) {
				// Checks colliders within 10 units of the head. Inactive scenery is skipped, and
				// each shatter is centred on the head position.
				Collider[] overlappedShards = Physics.OverlapSphere(m_welvalioHeadTransform.position, 10f);  
				for (int i = 0; i < overlappedShards.Length; i ++) {
					FracturableScenery fs = overlappedShards[i].gameObject.GetComponent <FracturableScenery>();
					if (fs && fs.gameObject.activeSelf) {
						fs.ReplaceStaticMeshWithFractured(m_welvalioHeadTransform.position, true, false);
					}
				}
			}
			break;


			
		default:
			break;
		}
	}
}
