using UnityEngine;

public class TipOutPieces : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// The tip animation starts one second after spawn and runs at double speed.
		Invoke("StartTip", 1.0f);
	}

	void StartTip()
	{
		Animation animation = GetComponent<Animation>();

		animation.Play();

		animation[animation.clip.name].speed = 2.0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
