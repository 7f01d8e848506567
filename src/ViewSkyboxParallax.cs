/*
 * Maps the object's height linearly from heightA..heightB onto offsetA..offsetB each frame and
 * writes it to the skybox's ViewOffset; heights outside that range extrapolate.
 */
using UnityEngine;

public class ViewSkyboxParallax : MonoBehaviour
{
    public float heightA;
    public float heightB = 10;
    public float offsetA;
    public float offsetB;

    public float curHeight;

    public Material skyboxMat;

    void Start()
    {
        skyboxMat = GetComponent<Skybox>().material;
    }

    void Update()
    {
        curHeight = transform.position.y;

        float lerp = (transform.position.y - heightA) / (heightB - heightA);
        float offset = offsetA + (offsetB - offsetA) * lerp;

        skyboxMat.SetFloat("ViewOffset", offset);
    }
}
