/*
 * When a forwarded trigger-enter comes from m_triggerEnablingCollider and the current section is a
 * RailSceneBase, asks that section to start a sub-arena transit using the entry spline, exit
 * splines and arena held here.
 */
using UnityEngine;

public class RailSceneSubArenaTriggerData : MonoBehaviour
{
    public ArenaCombat m_subArenaToTrigger;
    public Collider m_triggerEnablingCollider;
    public Spline m_arenaEntrySpline;
    public Spline[] m_arenaExitSplines;

    private void CollisionEventForwarderTriggerEnter(CollisionEventForwarder data)
    {
        if (data.m_otherCollider == m_triggerEnablingCollider)
        {
            RailSceneBase section = Singleton<TheGame>.Instance.level.currentSection as RailSceneBase;
            if (section)
            {
                section.TriggerSubArena(this);
            }
        }
    }
}
