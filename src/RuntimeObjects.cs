using UnityEngine;


public class RuntimeObjects : MonoBehaviour
{
    private static GameObject m_rootObject = null;
    public static GameObject GetRootObject()
    {
        // Unlike PersistentRuntimeObjects this root is not DontDestroyOnLoad, so it goes away with
        // the scene.
        if (m_rootObject == null)
        {
            m_rootObject = new GameObject("RuntimeObjects");
            m_rootObject.AddComponent<RuntimeObjects>();
        }
        return m_rootObject;
    }

    // get rid of the static instance if our parent is being destroyed
    protected void OnDestroy()
    {
        // Only the registered root clears the static.
        if (m_rootObject == this.gameObject)
        {
            m_rootObject = null;
        }
    }
}
