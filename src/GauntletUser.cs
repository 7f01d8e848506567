using UnityEngine;

/// <summary>
/// The body that fires a Gauntlet; while grabbed it is pulled to the gauntlet without gravity.
/// </summary>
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
