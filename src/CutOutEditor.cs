/*
 * While the left mouse button is held, logs every frame the cursor's screen position and the world
 * point one unit along the main camera's ray through it.
 */
using UnityEngine;

public class CutOutEditor : MonoBehaviour {

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            float posX = Input.mousePosition.x;
            float posY = Input.mousePosition.y;
            Starship.Log("Mouse = " + posX + ", " + posY);
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Vector3 orgPos = ray.origin + ray.direction * 1f;
            Starship.Log("World point " + orgPos);


        }

    }
}
