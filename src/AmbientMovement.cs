/*
 * Swings local position and rotation around zero on one sine wave scaled by the offsets; with
 * moveSpeed 1 the period is about 6.28 seconds.
 */
using UnityEngine;

public class AmbientMovement : MonoBehaviour
{
    public Vector3 posOffset;
    public Vector3 rotOffset;
    public float moveSpeed = 1f;
    private float time = 0f;

    private void Update()
    {
        time += Time.deltaTime;
        transform.localPosition = posOffset * Mathf.Sin(time * moveSpeed);
        transform.localRotation = Quaternion.Euler(rotOffset * Mathf.Sin(time * moveSpeed));
    }
}
