/*
 * Draws a two-part bar, a filled slider plus the remaining background, that starts hidden and is
 * shown or hidden by callers; SetBar also turns the bar to face the camera and scales it with
 * distance.
 */
using UnityEngine;

public class HealthChargeBar : MonoBehaviour {

	public GameObject m_slider;
	public GameObject m_background;
	private Vector3 m_scale;

	void Awake() {
		m_scale = transform.localScale;
		gameObject.SetActive( false );
	}

	public void Show() {
		gameObject.SetActive( true );
	}

	public void Hide() {
		gameObject.SetActive( false );
	}

	public void SetBar( float amount ) {
		if( m_slider && m_background ) {
			const float lockedFullLength = 0.5f;

			// With lockedFullLength at 0.5, an amount of 0.75 gives the slider x scale 0.75 at x
			// 0.125 and the background x scale 0.25 at x -0.375, so the two pieces split the bar.
			float remainder = (1.0f - amount) * lockedFullLength;
			m_slider.transform.localScale = new Vector3( amount, 1f, 1f );
			m_slider.transform.localPosition = new Vector3( remainder, 0f, 0f );

			amount = 1.0f - amount;
			remainder = (1.0f - amount) * lockedFullLength;
			m_background.transform.localScale = new Vector3( amount, 1f, 1f );
			m_background.transform.localPosition = new Vector3( -remainder, 0f, 0f );

			// adjust meshes so text maintains a constant size in screen space
			Transform fromTransform = Singleton<CameraManager>.Instance.theCamera.transform;
			transform.forward = -fromTransform.forward;
			Vector3 dif = fromTransform.position - transform.position;
			// The scale saved in Awake is multiplied by the camera distance divided by 10, so at
			// 20 units away the bar is drawn at twice its original x and y scale.
			float scale = dif.magnitude / 10.0f; // 10.0f is a targeted dif.magnitude
			transform.localScale = new Vector3( m_scale.x * scale, m_scale.y * scale, 1.0f );
		}
	}
}
