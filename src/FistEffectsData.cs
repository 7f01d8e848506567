/*
 * Searches the serialized key/object pairs in order and returns the first match's object, or null
 * when no key matches.
 */
using UnityEngine;
public class FistEffectsData : Singleton<FistEffectsData> {
    [SerializeField]
    KVP[] data;

    public Object GetObjectForKey(string key)
    {
        foreach (KVP kvp in data)
        {
            if (kvp.key == key)
            {
                return kvp.obj;
            }
        }
        return null;
    }
}
