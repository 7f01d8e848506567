/*
 * Each LateUpdate reattaches this object to desiredParent if anything has moved it, and destroys
 * children added after FindAllowedChildren took its snapshot.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeepParenting : MonoBehaviour
{
    public Transform desiredParent;

    private List<Transform> allowedChildrenList;

    /// <summary>
    /// This must run before the first LateUpdate, which reads the list. An empty snapshot turns
    /// child pruning off.
    /// </summary>
    public void FindAllowedChildren()
    {
        allowedChildrenList = new List<Transform>();

        foreach (Transform t in transform)
        {
            allowedChildrenList.Add(t);
        }
    }

    private void LateUpdate()
    {
        if (transform.parent != desiredParent)
        {
            transform.parent = desiredParent;
        }

        if (allowedChildrenList.Count != 0)
        {
            // Destroy children that are not allowed
            foreach (Transform t in transform)
            {
                if (!allowedChildrenList.Contains(t))
                {
                    // Destroy is deferred to the end of the frame, so removing children inside
                    // this loop does not disturb the enumeration.
                    Destroy(t.gameObject);
                }
            }
        }
    }
}
