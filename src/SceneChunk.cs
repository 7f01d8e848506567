using UnityEngine;

public class SceneChunk : MonoBehaviour
{
    [HideInInspector]
    public int sceneChunk = 1;

    // Use this for initialization
    void Start()
    {
        // make one pass per scene startup, no need to run "persistently"
        this.enabled = false;
    }
}
