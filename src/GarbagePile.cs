/*
 * Runs one round of the recycling mini-game at a single garbage pile. The pile holds counts of
 * three garbage colours: blue, green and red. Throws and bin hits reported from outside update the
 * counts, the score and the countdown. After the first throw the countdown ticks and plays clock
 * sounds. Scores take a time-based multiplier. Each frame the pile's icon or remaining-count text
 * is pinned over it on screen. The round ends when every item is thrown and orbs have settled, or
 * when time runs out.
 */
using UnityEngine;
using UnityEngine.UI;

// Keeps a pile of garbage
public class GarbagePile : MonoBehaviour
{
    public float m_maxTime = 30f;
    public float m_3xMultiplierTime = 10f;
    public float m_2xMultiplierTime = 20f;
    public int m_maxNumberGarbageItems = 10;
    /// <summary>
    /// Counts per colour by index: 0 blue, 1 green, 2 red. Reset writes all three indices, so the
    /// array needs at least three entries.
    /// </summary>
    public int[] m_numberGarbageItems;
    private bool m_gameTimedOut;
    private float m_elapsedTime;
    public GameObject[] m_blueGarbage;
    public GameObject[] m_greenGarbage;
    public GameObject[] m_redGarbage;
    public BoxCollider m_collider;
    public Transform m_cameraPosition;
    public RectTransform m_recycleText;
    public RectTransform m_recycleIcon;
    private bool m_recycleIconActive;
    private bool m_firstItemThrown;
    private float m_thrownTimer;
    private int m_numberOfThrownItems;
    private int m_garbageRightBin;
    private int m_garbageWrongBin;
    private int m_garbageBonus;
    private OrbsAwarded m_orbsAwarded;
    private bool m_miniGameInProgress;
    private bool m_miniGameCompleted;
    private float m_garbageScale;
    private GameObject m_garbageToScale;
    private float m_garbageTimeToAppear;
    private AnimationCurve m_garbageCurve;
    /// <summary>
    /// World-space height added above the pile before projecting the icon to the screen.
    /// </summary>
    private float m_iconYOffset = 0.6f;
    private string m_clockSFX30s = "Recycle_Clock_Tick_30s";
    private string m_clockSFX20s = "Recycle_Clock_Tick_20s";
    private string m_clockSFX10s = "Recycle_Clock_Tick_10s";
    private string m_clockSFX5432s = "Recycle_Clock_5432";
    private string m_clockSFX1s = "Recycle_Clock_1";

    public float elapsedTime { get { return m_elapsedTime; } }
    public bool firstItemThrown { get { return m_firstItemThrown; } }
    public float thrownTimer { get { return m_thrownTimer; } }
    public int score { get { return m_garbageBonus; } }
    public int garbageRightBin { get { return m_garbageRightBin; } }
    public bool miniGameInProgress { get { return m_miniGameInProgress; } }
    public bool miniGameCompleted { get { return m_miniGameCompleted; } }

    void Awake()
    {
        // This overwrites any collider assigned in the inspector with the first BoxCollider found
        // on this object or its children.
        m_collider = gameObject.GetComponentInChildren<BoxCollider>();
        GameObject gGO = GameObject.Find("GarbagePointsAwarded");
        if(gGO)
        {
            m_orbsAwarded = gGO.GetComponentInChildren<OrbsAwarded>();
        }
    }

    // Use this for initialization
    void Start()
    {
        // Reset fills the pile and activates the object, then Start hides it again until
        // Reset(int, float) starts a round.
        Reset();
        SetGarbageVisibility();
        gameObject.SetActive(false);

        if (m_recycleIcon)
        {
            m_recycleIcon.gameObject.SetActive(false);
        }
        m_recycleIconActive = false;

        if (m_recycleText)
        {
            m_recycleText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Round setup: store the limits, refill the pile, then play one of three appear sounds on this
    /// transform.
    /// </summary>
    public void Reset(int numGarbageItems, float time)
    {
        m_maxTime = time;
        m_maxNumberGarbageItems = numGarbageItems;
        Reset();
        string[] clips = new[] { "recycling_appear_1", "recycling_appear_2", "recycling_appear_3" };
        Singleton<SoundEffectManager>.Instance.PlayRandomClip(clips, 1, false, transform, true);
    }

    private void Reset()
    {
        m_numberGarbageItems[0] = 0;
        m_numberGarbageItems[1] = 0;
        m_numberGarbageItems[2] = 0;
        m_numberOfThrownItems = 0;
        m_garbageRightBin = 0;
        m_garbageWrongBin = 0;
        m_garbageBonus = 0;
        m_miniGameInProgress = false;
        m_miniGameCompleted = false;
        m_firstItemThrown = false;
        // Each item goes to a random colour, since Random.Range with ints excludes 3 and returns 0
        // to 2; 10 items might split as 4, 3 and 3.
        for (int garb = 0; garb < m_maxNumberGarbageItems; garb++)
        {
            int item = Random.Range(0, 3);
            m_numberGarbageItems[item]++;
        }
        SetGarbageVisibility();
        m_gameTimedOut = false;
        m_elapsedTime = 0;
        gameObject.SetActive(true);
        // The icon is placed immediately so it doesn't show for a frame at a stale spot before
        // LateUpdate runs.
        PositionRecycleIcon();
        if (m_recycleIcon)
        {
            m_recycleIcon.gameObject.SetActive(true);
        }
        m_recycleIconActive = true;

        if (m_recycleText)
        {
            m_recycleText.gameObject.SetActive(false);
        }
    }

    public void BeginGame()
    {
        m_firstItemThrown = false;
        m_miniGameInProgress = true;
        m_gameTimedOut = false;
    }

    public void EndGame()
    {
        m_miniGameInProgress = false;
        m_miniGameCompleted = true;
        if (m_recycleIcon)
        {
            m_recycleIcon.gameObject.SetActive(false);
        }
        m_recycleIconActive = false;

        if (m_recycleText)
        {
            m_recycleText.gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
    }

    public void HideRecycleIcon()
    {
        if (m_recycleIcon)
        {
            m_recycleIcon.gameObject.SetActive(false);
        }
        m_recycleIconActive = false;

        // With the icon hidden the count text takes its place; PositionRecycleIcon keeps this swap
        // in step with docking every frame.
        if (m_recycleText)
        {
            m_recycleText.gameObject.SetActive(true);
        }
    }

    public void HideRecycleText()
    {
        if (m_recycleText)
        {
            m_recycleText.gameObject.SetActive(false);
        }
    }
    
    public void StartTimer()
    {
        if (!m_firstItemThrown)
        {
            m_firstItemThrown = true;
        }
    }

    public bool IsComplete()
    {
        // Once every item is thrown, completion waits at least 2.5 seconds after the last throw
        // and until no orbs remain in flight.
        if (m_numberOfThrownItems == m_maxNumberGarbageItems)
        {
            if (m_thrownTimer < 2.5f)
            {
                // come on, pause just a tiny bit for the camera to pan back to the hero.
                return false;
            }
            // wait for any remaining orbs to come back to the main orb icon
            return !Singleton<OrbManager>.Instance.HaveActiveOrbs();
        }

        // If items are left, the round ends only when the countdown has expired.
        return m_gameTimedOut;
    }

    public bool AllGarbageThrown()
    {
        return (m_numberOfThrownItems == m_maxNumberGarbageItems);
    }

    public void AddGarbageItem(float time, AnimationCurve garbageCurve, int colour = -1)
    {
        int totalGarbage = m_numberGarbageItems[0] + m_numberGarbageItems[1] + m_numberGarbageItems[2];
        // Adding is refused once the pile already holds m_maxNumberGarbageItems items.
        if (totalGarbage < m_maxNumberGarbageItems)
        {
            int item = colour;
            // A colour of -1 or any other negative value picks a random colour.
            if (item < 0)
            {
                item = Random.Range(0, 3);
            }
            m_numberGarbageItems[item]++;
            // Called after the increment, so the new count picks the object: a colour going from 0
            // to 1 fades its first object, 1 to 2 its second, and above 2 nothing.
            FadeGarbageUp(item, garbageCurve, time);
            SetGarbageVisibility();
        }
    }

    public int RemoveGarbageItem()
    {
        int totalGarbage = m_numberGarbageItems[0] + m_numberGarbageItems[1] + m_numberGarbageItems[2];
        if (totalGarbage > 0)
        {
            int item = Random.Range(0, 3);
            // Starting at a random colour and stepping cyclically to the next non-empty one; this
            // always stops because the total is above zero. Example: counts 0, 0, 2 starting at 0
            // return 2.
            while (m_numberGarbageItems[item] == 0)
            {
                item++;
                if (item > 2) item = 0;
            }
            m_numberGarbageItems[item]--;
            SetGarbageVisibility();
            return item;
        }
        // -1 means the pile was empty.
        return -1;
    }

    private void FadeGarbageUp(int index, AnimationCurve curve, float time)
    {
        m_garbageToScale = GetSelectedGarbage(index);
        m_garbageCurve = curve;
        m_garbageScale = 0f;
        m_garbageTimeToAppear = time;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_garbageToScale)
        {
            // The fade value goes from 0 past 1 over m_garbageTimeToAppear seconds of game time; a
            // time of 0.5 ends it after about half a second. A time of zero gives infinity, so it
            // ends on the first frame.
            m_garbageScale += TimingManager.gameDeltaTime / m_garbageTimeToAppear;
            if (m_garbageScale > 1)
            {
                m_garbageToScale = null;
            }
        }

        // The countdown and clock sounds run only from the first throw until every item is thrown.
        if (m_firstItemThrown && (m_numberOfThrownItems != m_maxNumberGarbageItems))
        {
            UpdateSFX();
            m_elapsedTime += TimingManager.gameDeltaTime;
            // A max time of zero or less disables the timeout.
            if (m_maxTime > 0.0f && m_elapsedTime > m_maxTime)
            {
                m_gameTimedOut = true;
            }
        }
        // This runs every frame so IsComplete can measure time since the last throw, which
        // GarbageThrown resets.
        m_thrownTimer += TimingManager.gameDeltaTime;
    }

    void LateUpdate()
    {
        PositionRecycleIcon();
    }

    private void PositionRecycleIcon()
    {
        // The icon or text is shown only while the touch controls are docked; either way the
        // active element is still placed below.
        if (Singleton<ThoughtBubbleTouchControls>.Instance.IsDocked())
        {
            if (m_recycleIcon)
            {
                m_recycleIcon.gameObject.SetActive(m_recycleIconActive);
            }

            if (m_recycleText)
            {
                m_recycleText.gameObject.SetActive(!m_recycleIconActive);
            }
        }
        else
        {
            if (m_recycleIcon)
            {
                m_recycleIcon.gameObject.SetActive(false);
            }
            if (m_recycleText)
            {
                m_recycleText.gameObject.SetActive(false);
            }
        }

        RectTransform rect = m_recycleIconActive ? m_recycleIcon : m_recycleText;

        if (rect)
        {
            Vector3 worldpos = gameObject.transform.position;
            Vector3 diff = Singleton<CameraManager>.Instance.theCamera.transform.position - worldpos;
            // The vector runs from the pile to the camera, so a negative dot with the camera's
            // forward means the pile is in front of the camera.
            float val = Vector3.Dot(diff, Singleton<CameraManager>.Instance.theCamera.transform.forward);

            if (val < 0)
            {
                if (m_recycleIconActive && m_recycleIcon != null)
                {
                    m_recycleIcon.gameObject.SetActive(true);
                }

                worldpos.y += m_iconYOffset;
                // The lifted world point becomes screen pixels, which places a screen-space
                // RectTransform directly.
                worldpos = Singleton<CameraManager>.Instance.theCamera.WorldToScreenPoint(worldpos);
                rect.position = worldpos;
            }
            else
            {
                if (m_recycleIconActive && m_recycleIcon != null)
                {
                    m_recycleIcon.gameObject.SetActive(false);
                }
            }
        }
    }

    private void UpdateSFX()
    {
       float clockTime = m_maxTime - m_elapsedTime;
       float clockTime2 = m_maxTime - (m_elapsedTime + TimingManager.gameDeltaTime);
       // Remaining time modulo 1 jumps up when it crosses a whole second. Example: 10.02 falls to
       // 9.99, so 0.99 is greater than 0.02 and a tick fires.
       if (clockTime2 % 1.0f > clockTime % 1.0f) //clock ticked over another second
       {
           if (clockTime2 > 1)  //normal clock tick
           {
                // The tick sound depends on the time left: up to 10 seconds, up to 20 seconds, or
                // anything longer.
                if (clockTime2 <= 10)
                {
                   //new SFX (10 seconds)
                   Singleton<SoundEffectManager>.Instance.PlayClip(m_clockSFX10s, 1, false, null, false); 
                }
                else if (clockTime2 <= 20)
                {
                   //new SFX (20 seconds)
                   Singleton<SoundEffectManager>.Instance.PlayClip(m_clockSFX20s, 1, false, null, false); 
                }
                else 
                {
                   //new SFX (30 seconds)
                   Singleton<SoundEffectManager>.Instance.PlayClip(m_clockSFX30s, 1, false, null, false); 
                }
           }
          
           // This is checked apart from the normal tick, so between 1 and 5 seconds both sounds
           // play. Example: 4.99 left plays the 10-second tick and the countdown clip; 0.99 left
           // plays only the last-second clip.
           if (clockTime2 <= 1) //one second remaining
           {
               //new SFX (1 second remaining)
               Singleton<SoundEffectManager>.Instance.PlayClip(m_clockSFX1s, 1, false, null, false); 
           }
           else if (clockTime2 <= 5) //5 -4 -3 -2 seconds remaining
           {
               //new SFX (5-2 seconds remaining)
               Singleton<SoundEffectManager>.Instance.PlayClip(m_clockSFX5432s, 1, false, null, false); 
           }
       }
    }

    public bool DidTimeOut()
    {
        // Throwing every item counts as finishing, even if the timer expired.
        if (m_numberOfThrownItems == m_maxNumberGarbageItems)
        {
            return false;
        }
        return m_gameTimedOut;
    }

    public bool DidWin()
    {
        // A win needs every item in its right bin; one miss makes this false.
        return m_garbageRightBin == m_maxNumberGarbageItems;
    }

    private GameObject GetSelectedGarbage(int item)
    {
        switch (item)
        {
            case 0:
                // Only two objects exist per colour, so a count above 2 returns null and gets no
                // fade.
                if (m_numberGarbageItems[0] == 1)
                {
                    return m_blueGarbage[0];
                }
                else if (m_numberGarbageItems[0] == 2)
                {
                    return m_blueGarbage[1];
                }
                break;

            case 1:
                if (m_numberGarbageItems[1] == 1)
                {
                    return m_greenGarbage[0];
                }
                else if (m_numberGarbageItems[1] == 2)
                {
                    return m_greenGarbage[1];
                }
                break;

            case 2:
                if (m_numberGarbageItems[2] == 1)
                {
                    return m_redGarbage[0];
                }
                else if (m_numberGarbageItems[2] == 2)
                {
                    return m_redGarbage[1];
                }
                break;
        }

        return null;
    }

    public void SetGarbageVisibility()
    {
        m_blueGarbage[0].gameObject.SetActive(m_numberGarbageItems[0] > 0);
        m_blueGarbage[1].gameObject.SetActive(m_numberGarbageItems[0] > 1);
        m_greenGarbage[0].gameObject.SetActive(m_numberGarbageItems[1] > 0);
        m_greenGarbage[1].gameObject.SetActive(m_numberGarbageItems[1] > 1);
        m_redGarbage[0].gameObject.SetActive(m_numberGarbageItems[2] > 0);
        m_redGarbage[1].gameObject.SetActive(m_numberGarbageItems[2] > 1);
        int totalGarbage = m_numberGarbageItems[0] + m_numberGarbageItems[1] + m_numberGarbageItems[2];
        if (m_collider)
        {
            // The collider is off when the pile is empty, so nothing more can be taken from it.
            m_collider.enabled = totalGarbage > 0;
        }
        if (m_recycleText)
        {
            Text ourText = m_recycleText.GetComponent<Text>();
            if (ourText)
            {
                if (totalGarbage > 0)
                {
                    ourText.text = totalGarbage.ToString();
                }
                else
                {
                    // A single space is shown when the pile is empty.
                    ourText.text = " ";
                }
            }
        }
    }

    public void GarbageThrown()
    {
        m_numberOfThrownItems++;
        if (!m_firstItemThrown)
        {
            StartTimer();
        }
        // Each throw restarts the 2.5 second pause that IsComplete waits for.
        m_thrownTimer = 0f;
    }

    public void GarbageEntersBin(bool enteredRightBin, Vector3 position)
    {
        int bonus = 0;
        int rightBin = 0;
        int wrongBin = 0;
        if (enteredRightBin)
        {
            // The multiplier comes from elapsed time: under 10 seconds gives 3, under 20 gives 2,
            // and later gives 1, so a hit at 12 seconds scores 2.
            if (m_elapsedTime < m_3xMultiplierTime)
            {
                bonus += 3;
            }
            else if (m_elapsedTime < m_2xMultiplierTime)
            {
                bonus += 2;
            }
            else 
            {
                bonus = 1;
            }
            rightBin++;
            // Orbs and the points popup appear only when the OrbsAwarded display was found in
            // Awake, but the score counts either way.
            if (m_orbsAwarded)
            {
                m_orbsAwarded.Show(position, bonus);
                Singleton<OrbManager>.Instance.ReleaseTheOrbs(position, bonus, 0.25f);
            }
        }
        else
        {
            wrongBin++;
        }
        
        m_garbageBonus += bonus;
        m_garbageRightBin += rightBin;
        m_garbageWrongBin += wrongBin;
    }
}
