/*
 * Holds a progress item name on a scene object, set in the inspector.
 */
using UnityEngine;

public class UnlockableObject : MonoBehaviour
{
    public string m_progressItemName;
};
