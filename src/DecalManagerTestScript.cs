using UnityEngine;

public class DecalManagerTestScript : MonoBehaviour {

	private Vector3 m_lastHit;

	public bool m_gooInsteadOfDamage;

	/// <summary>
	/// Handle of the continuous damage decal in progress; -1 means none is active.
	/// </summary>
	int m_continuousDecalHandle = -1;

	void Start()
	{
		
	}

	// Update is called once per frame
	void Update ()
	{
		Vector2 mousePos = new Vector2(0,0);
		bool  isTouchingNow = false;
		bool  isHeld = false;
		bool  startTouch = false;

		// Mouse and touch both feed the same flags; the last touch processed overrides the mouse
		// position for this frame.
		if (Input.GetMouseButton(0)) {
			startTouch = Input.GetMouseButtonDown(0); // We're continuous for the until we release
			isTouchingNow = true;
			isHeld = true;
			mousePos = Input.mousePosition;
		} else {
			// A release frame still counts as touching so the code below can end a continuous
			// decal, but isHeld stays false.
			if (Input.GetMouseButtonUp(0)) {
				mousePos = Input.mousePosition;
				isTouchingNow = true;
			}
		}

		// Now do this for touches

		// Check for all our touches this frame
		foreach (Touch t in Input.touches) {
			mousePos = t.position;
			if ( t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved) {
				isTouchingNow = true;
				isHeld = true;
			} else {
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					// Need to end, just call it touching because that will be empty
					isTouchingNow = true;
				}
			}
		} 

		if (isTouchingNow) {
			// Make sure we're not behind the WorldView, currently the only camera with a viewport rect which is smaller than the whole screen
			Vector3 viewPos = Camera.main.ScreenToViewportPoint(mousePos);
			// Points above the main camera's viewport belong to another camera's area and are
			// ignored.
			if (viewPos.y > 1.0f) // This is the viewport part of the WorldView camera
				return;
			
			Ray mouseRay = Camera.main.ScreenPointToRay(mousePos); // Make the ray from the mouse up
			RaycastHit rayCastHit = new RaycastHit();

			int layerMask = -1;

			float m_damageRotationJitter = 1.5f;

			// While held, the first frame starts a decal and later frames only extend a continuous
			// one if a handle exists.
			if (isHeld) 
			{
				if(Physics.Raycast(mouseRay, out rayCastHit, 100000f, layerMask))
				{
					float rotation = Random.Range(0f,360f);
					MeshTriangleNeighbours meshTriangleNeighbours = rayCastHit.collider.gameObject.GetComponent<MeshTriangleNeighbours>();

					if (startTouch)
					{
						// The goo loop reuses rayCastHit, so the main hit point is saved first.
						m_lastHit = rayCastHit.point;

						// create new decal in position for each souble hit
						if( m_gooInsteadOfDamage )
						{
							DecalManager.Get().AddSingleDecal(DecalManager.DecalTypeId.kDecalTypeGooSplat, new DecalManager.CollisionInfo(rayCastHit), rotation, Random.Range(1.0f,1.5f), layerMask);

							const int kParticleCount = 4;

							// Do a fan of ray-casts around the main hit point to get the additional points
							for( int i = 0; i < kParticleCount; ++i )
							{
								Vector3 randomized = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)).normalized;

								// Each fan ray starts 1.5 units back along the view ray and is
								// bent by up to half a random unit vector, so the extra splats
								// land near the main hit.
								Ray spawnRay = new Ray( m_lastHit - mouseRay.direction * m_damageRotationJitter, (mouseRay.direction + randomized*0.5f).normalized);

								// Range is the 1.5 back-off plus 1.5, so surfaces up to about 1.5
								// beyond the hit can receive a splat.
								if(Physics.Raycast(spawnRay, out rayCastHit, m_damageRotationJitter + 1.5f, layerMask))
								{
									rotation = Random.Range(0f, 360f);

									DecalManager.Get().AddSingleDecal(DecalManager.DecalTypeId.kDecalTypeGooSplat, new DecalManager.CollisionInfo(rayCastHit), rotation, Random.Range(0.75f,1.1f), layerMask);
								}
							}
						}
						else
						{
							// This is a one per touch decal so setting it up is enough
							m_continuousDecalHandle =	DecalManager.Get().StartContinuousDecal(DecalManager.DecalTypeId.kDecalTypeDamageContinuous, new DecalManager.CollisionInfo(rayCastHit), m_damageRotationJitter, m_damageRotationJitter*0.5f, layerMask);
						}
					}
					else if (m_continuousDecalHandle >= 0)
					{
						// Not a new start, so a continue
						DecalManager.Get().UpdateContinuousDecal(m_continuousDecalHandle, new DecalManager.CollisionInfo(rayCastHit));
					}
				}
			}
			else
			{
				// Released this frame, but if we were touching continuously we need to finish
				if (m_continuousDecalHandle >= 0) {
					// The end call needs a hit point; if the release ray hits nothing the handle
					// is still cleared.
					if(Physics.Raycast(mouseRay, out rayCastHit, 100000f, layerMask))
					{
						DecalManager.Get().EndContinuousDecal(m_continuousDecalHandle, new DecalManager.CollisionInfo(rayCastHit));
					}
					
					m_continuousDecalHandle = -1;
				}
			}
			
		}

	}
}
