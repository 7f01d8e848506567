/*
 * Loads the next scene by build index once no blockers have been registered for more than five
 * consecutive frames. Ids live in a set, so repeated blocks with one id are cleared by a single
 * unblock.
 */
using UnityEngine;
using System.Collections.Generic;

public class DelayedLoadNextScene : MonoBehaviour 
{
    private int m_numFramesWithoutWait;
    private int m_totalNumFrames;
    private HashSet<string> m_blockers = new HashSet<string>();

    public void BlockSceneLoading(string id)
    {
        m_blockers.Add(id);
    }

    public void UnblockSceneLoading(string id)
    {
        m_blockers.Remove(id);
    }

    void Update ()
	{
        Debug.Log("Load blockers : ");
        foreach(string blocker in m_blockers)
        {
            Debug.Log("Blocked by : " + blocker);
        }

        if (m_blockers.Count == 0)
        {
            m_numFramesWithoutWait++;
            if (m_numFramesWithoutWait > 5)
            {
                Debug.Log("Loading next level");
                Application.LoadLevel(Application.loadedLevel + 1);
            }
        }
        else
        {
            // Any blocker resets the count, so the six frames must be uninterrupted.
            m_numFramesWithoutWait = 0;
        }
    }
}
