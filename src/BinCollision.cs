/*
 * Routes garbage that falls into a recycling bin's trigger to the active recycling mini-game. On
 * entry it checks whether the item's refuse colour matches the bin's accepted colour and reports
 * the result to the current garbage pile for scoring. It then plays a hit or miss sound and, on a
 * hit, moves the shared success particle effect to this bin and plays it. A half-second lockout
 * drops repeated trigger entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class BinCollision : MonoBehaviour
{
    private bool m_blockSFX;
    public string m_sfxID = "done";
    public float m_volume = 0.5f;
    public Garbage.RefuseColour m_takesRefuse;
    private ParticleSystem m_recycleSuccess;

    void Awake()
    {
        GameObject go = GameObject.Find("RecycleSuccess");
        if (go)
        {
            m_recycleSuccess = go.GetComponentInChildren<ParticleSystem>();
        }
    }

    void UnblockSFX()
    {
        m_blockSFX = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if(m_blockSFX)
        {
            return;
        }

        // The lockout starts before the Garbage check, so any collider entering, garbage or not,
        // silences this bin for 0.5 seconds.
        m_blockSFX = true;
        Invoke("UnblockSFX", 0.5f);
        Garbage info = other.gameObject.GetComponentInChildren<Garbage>();
        if(info)
        {
            TreehouseRecycleMiniGame recycler = Singleton<TheGame>.Instance.level.currentSection as TreehouseRecycleMiniGame;
            if (recycler != null && recycler.m_currentGarbagePile != null)
            {
                // The colours are compared as bit flags, so a bin accepts any item whose colour
                // shares at least one bit with m_takesRefuse.
                bool enteredRightBin = (info.m_refuseColour & m_takesRefuse) != 0;
                // Scoring is skipped unless the current level section is the recycle mini-game
                // with a pile assigned.
                recycler.m_currentGarbagePile.GarbageEntersBin(enteredRightBin, info.transform.position);
                if(enteredRightBin)
                {
                    // SFX
                    Singleton<SoundEffectManager>.Instance.PlayClip("Recycle_Hit", 1, false, null, false);
                    if(m_recycleSuccess != null)
                    {
                        // The shared effect is moved onto this bin before it plays, so it appears
                        // at whichever bin was hit last.
                        m_recycleSuccess.gameObject.transform.position = gameObject.transform.position;
                        m_recycleSuccess.Play(true); // with children
                    }
                }
                else
                {
                    // SFX
                    Singleton<SoundEffectManager>.Instance.PlayClip("Recycle_Miss", 1, false, null, false);
                }
            }
        }
    }
}
