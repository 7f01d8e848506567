/*
 * Owns the enemy waves and wave triggers below it in the hierarchy, including inactive ones. Awake
 * links each trigger back to this manager and copies the minimum fire distance into every wave and
 * into LiveEnemies. It also deactivates each wave. The rail section suspends and resumes combat
 * through this manager, which passes the call on to each trigger. m_combatSuspended makes repeated
 * calls no-ops.
 */
using System.Collections.Generic;
using UnityEngine;

public class RailWaveManager : MonoBehaviour
{
    RailWaveTrigger[] m_waveTriggers;
    RailEnemyWave[] m_waves;
    bool m_combatSuspended = false;

    [Tooltip("What distance from the player do enemies have to be before they are allowed to fire?")]
    public float m_minimumWeaponFireDistance = 10f;

    void Awake()
    {
        m_waveTriggers = GetComponentsInChildren<RailWaveTrigger>(true);
        m_waves = GetComponentsInChildren<RailEnemyWave>(true);
        foreach(RailWaveTrigger waveTrigger in m_waveTriggers)
        {
            waveTrigger.m_manager = this;
        }

        foreach(RailEnemyWave wave in m_waves)
        {
            wave.m_minimumWeaponFireDistance = m_minimumWeaponFireDistance;
            wave.gameObject.SetActive(false);
        }

        LiveEnemies.m_minimumWeaponFireDistance = m_minimumWeaponFireDistance;
    }

    /// <summary>
    /// Each wave fills a fresh dictionary, and the totals keep the largest count any single wave
    /// reported for a key, not the sum. Example: waves reporting 3 and 5 for one key leave 5.
    /// </summary>
    public void GatherEnemyData(ref HashSet<BadGuy> enemyPrefabs, ref Dictionary<int, int> totalEnemyCounts)
    {
        // iterate through waves, and build up prefabs and counts for them all
        foreach (RailEnemyWave wave in m_waves)
        {
            Dictionary<int, int> tempCountsData = new Dictionary<int, int>();
            wave.GatherEnemyData(ref enemyPrefabs, ref tempCountsData);

            foreach (KeyValuePair<int, int> tempCount in tempCountsData)
            {
                int prevMax = 0;
                if (totalEnemyCounts.ContainsKey(tempCount.Key))
                {
                    prevMax = totalEnemyCounts[tempCount.Key];
                }

                int newMax = Mathf.Max(prevMax, tempCount.Value);

                totalEnemyCounts[tempCount.Key] = newMax;
            }
        }
    }

    public void SuspendCombat()
    {
        if (m_combatSuspended == false)
        {
            m_combatSuspended = true;

            foreach (RailWaveTrigger waveTrigger in m_waveTriggers)
            {
                waveTrigger.SuspendCombat();
            }
        }
    }

    public void ResumeCombat()
    {
        if (m_combatSuspended)
        {
            m_combatSuspended = false;

            foreach (RailWaveTrigger waveTrigger in m_waveTriggers)
            {
                waveTrigger.ResumeCombat();
            }
        }
    }
}
