using UnityEngine;


// this class contains a static instance of a single object that is only created at runtime and never destroyed.
// encapsulation - any access to this needs to go through static methods
public class PersistentRuntimeObjects
{
    private static GameObject m_rootObject = null;
    public static GameObject GetRootObject()
    {
        // Created on first request and marked DontDestroyOnLoad, so the same object survives scene
        // changes.
        if (m_rootObject == null)
        {
            m_rootObject = new GameObject("PersistentRuntimeObjects");
            m_rootObject.AddComponent<RuntimeObjects>();
            GameObject.DontDestroyOnLoad(m_rootObject);
        }
        return m_rootObject;
    }
}
