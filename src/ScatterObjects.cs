/*
 * When spawn is set, the next Update creates quantity copies of randomly chosen entries from
 * objects, each with a random rotation. The copies step around a circle of the given radius about
 * this object, and each rises by heightStep. Clearing spawn makes it one batch per set.
 */
using UnityEngine;

public class ScatterObjects : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (spawn == false)
            return;
        spawn = false;

        float angle = 0.0f;
        float height = 0.0f;

        for (int i = 0; i < quantity; i++)
        {
            Vector3 pos = transform.position;
            // Mathf.Sin and Mathf.Cos take radians, so angle and angleStep are in radians; angle 0
            // places the copy radius units along +Z.
            pos += new Vector3(Mathf.Sin(angle), 0.0f, Mathf.Cos(angle)) * radius;
            pos.y += height;

            Quaternion wait = Random.rotationUniform;
            // The integer Random.Range excludes its upper bound, so the index is any valid entry
            // of objects.
            Object.Instantiate(objects[Random.Range(0, objects.Length)], pos, wait);

            angle += angleStep;
            height += heightStep;
        }
    }

    public float radius = 2.0f;
    public float angleStep = 90.0f;
    public int quantity = 4;
    public Object[] objects;
    public float heightStep = 0.0f;
    public bool spawn = false;
}
