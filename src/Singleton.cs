/*
 * Generic base that gives each MonoBehaviour type T a static instance, found lazily. Instance and
 * Exists search the scene with FindObjectOfType while the cached field is null. OnDestroy clears
 * that field only when the cached object is the one being destroyed. Each closed type T has its
 * own static field. Instance logs an error and returns null when no object is found, while Exists
 * returns false without logging.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                {
                    Starship.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
                }
            }

            return instance;
        }
    }

    // test if the singleton exists
    public static bool Exists()
    {
        if (instance == null)
        {
            instance = (T)FindObjectOfType(typeof(T));
        }

        return (instance != null);
    }

    // make sure that we free all references when unloading a level
    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            Starship.Log("Singleton " + name + " - nulling instance");
            instance = null;
        }
        else
        {
            Starship.Log("Singleton " + name + " - NOT nulling instance (wasn't == this");
        }
    }
}
