using UnityEngine;

// The body that fires a Gauntlet; while grabbed it is pulled to the gauntlet without gravity.
public class GauntletUser : MonoBehaviour
{
	public Rigidbody GetRigidBody()
	{
		return GetComponent<Rigidbody>();
	}

	public void OnGrabbed()
	{
		GetRigidBody().useGravity = false;
	}

	public void OnLock()
	{
		GetRigidBody().useGravity = true;
	}
}
