using UnityEngine;

public class Puddlescript : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only impacts faster than 3 units per second are logged.
        if (collision.relativeVelocity.magnitude > 3f)
        {
            print("Puddlescript OnCollisionEnter\n");
        }
    }
}
