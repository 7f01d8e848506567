/*
 * A character-selection section that places three avatar clones on locators around a camera, lets
 * the player step through a shuffled order of avatars by swipe or by the Left/Right buttons, and
 * commits the choice with Tick. OnAwake builds the shuffled index map and a name-sorted locator
 * array, and BeginSection spawns clones at the previous, current and next positions. OnUpdate then
 * moves whichever clone sits furthest from the camera's view onto any of those three positions
 * that lacks one, so only three avatar objects ever exist. EndSection rebuilds the hero objects
 * from the chosen avatar and destroys the clones.
 */
using ArabicSupport;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarSelect : SectionBase
{
    public GameObject m_avatarTemplate;
    public GameObject TreehouseHero;
    public GameObject CutsceneHero;
    public GameObject m_AvatarSelectScreen;
    public GameObject m_AvatarMessage;

    /// <summary>
    /// Maps a carousel position, which is also an index into m_avatarLocators, to an avatar
    /// definition index; shuffled in OnAwake.
    /// </summary>
    private int[] m_avatarIndexMap;
    /// <summary>
    /// Sorted by GameObject name, so carousel position i is the i-th locator by name.
    /// </summary>
    private AvatarLocator[] m_avatarLocators;
    private AvatarCam m_avatarCam;
    public float m_minRepeatTime = 0.5f; 
    /// <summary>
    /// Real time since the last accepted move, shared by swipes and buttons as a rate limit against
    /// m_minRepeatTime.
    /// </summary>
    private float m_lastMoveTimer;
    /// <summary>
    /// Current carousel position, kept in range by Wrap.
    /// </summary>
    private int m_avatarIndex;
    public bool m_IgnoreSaveData;

    private void RandomAnimStart(GameObject go, string statename)
    {
        Animator mAnim = go.GetComponent<Animator>();
        if (mAnim != null)
        {
            // Layer -1 with a random normalized start time puts each clone's idle out of phase
            // with the others.
            mAnim.Play(statename, -1, UnityEngine.Random.Range(0f, 1f));
        }
    }

    public void ShowSelectHUD()
    {
      
        InfoBox.Instance.DismissInfoBox();

        m_AvatarSelectScreen.SetActive(true);
        if (AndroidDebugStartup.runningTestMode)
        {
            // Invoke finds the method by its name string, so renaming TestTickButton silently
            // stops this automatic Tick.
            Invoke("TestTickButton", 3.0f);
        }
    }

    private void TestTickButton()
    {
        UIButtonClicked("Tick");
    }

    protected override void OnAwake()
    {
        m_avatarIndexMap = new int[Singleton<AvatarDefinition>.Instance.GetNumAvatars()];
        for (int i = 0; i < m_avatarIndexMap.Length; i++)
        {
            m_avatarIndexMap[i] = i;
        }
        // Swaps each position with a randomly chosen one so the avatars appear around the carousel
        // in a shuffled order.
        for (int i = 0; i < m_avatarIndexMap.Length; i++)
        {
            int swapIndex = UnityEngine.Random.Range(0, m_avatarIndexMap.Length - 1);
            int swappedAvatar = m_avatarIndexMap[i];
            m_avatarIndexMap[i] = m_avatarIndexMap[swapIndex];
            m_avatarIndexMap[swapIndex] = swappedAvatar;
        }
        // Passing true also collects locators on inactive children.
        m_avatarLocators = base.GetComponentsInChildren<AvatarLocator>(true);
        if (m_avatarLocators.Length > 0)
        {
            List<AvatarLocator> list = new List<AvatarLocator>(m_avatarLocators.Length);
            list.AddRange(m_avatarLocators);
            list.Sort(new Comparison<AvatarLocator>(SortAvatarLocators));
            m_avatarLocators = list.ToArray();
        }
        Starship.Assert(m_avatarLocators.Length >= Singleton<AvatarDefinition>.Instance.GetNumAvatars(), "There needs to be enough avatar locations for the number of available avatars!");
        // Null when the section camera is not an AvatarCam, which is why most camera calls are
        // guarded.
        m_avatarCam = (sectionCamera as AvatarCam);
    }
    private static int SortAvatarLocators(AvatarLocator l1, AvatarLocator l2)
    {
        return l1.name.CompareTo(l2.name);
    }
    public override void BeginSection()
    {
        // m_IgnoreSaveData is set by StartInTreehouse; otherwise saved data makes the section
        // deactivate itself and return before any clones are spawned.
        if (!m_IgnoreSaveData)
        {
            if (CutsceneHero != null)
            {
                Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(CutsceneHero, true);
            }
            if (TreehouseHero != null)
            {
                Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(TreehouseHero, true);
            }
            if (Singleton<AvatarDefinition>.Instance.HasSavedData())
            {
                m_isActive = false;
                return;
            }
        }
        // Finds the carousel position holding the currently selected avatar; if none matches,
        // m_avatarIndex keeps its previous value.
        for (int i = 0; i < m_avatarIndexMap.Length; i++)
        {
            if (m_avatarIndexMap[i] == Singleton<AvatarDefinition>.Instance.GetSelectedAvatarIndex())
            {
                m_avatarIndex = i;

                break;
            }
        }
        // Moves the selected avatar to position 0. Example: map {2,0,1} with avatar 1 selected
        // finds position 2; the swap gives {1,0,2} and m_avatarIndex becomes 0.
        if (!Singleton<AvatarDefinition>.Instance.HasSavedData())
        {
            int swappedAvatar = m_avatarIndexMap[0];
            m_avatarIndexMap[0] = m_avatarIndexMap[m_avatarIndex];
            m_avatarIndexMap[m_avatarIndex] = swappedAvatar;
            m_avatarIndex = 0;
        }
        if ((bool)MiniHUD.Instance)
        {
            MiniHUD.Instance.Hide();
        }
        base.BeginSection();
        if (TreehouseHero != null)
        {
            TreehouseHero.SetActive(false);
        }
        if (m_avatarTemplate != null)
        {
            m_avatarTemplate.SetActive(true);
            // Neighbouring positions wrap around; with five avatars, position 0 has neighbours 4
            // and 1.
            Transform transform = m_avatarLocators[Wrap(m_avatarIndex - 1)].transform;
            Transform transform2 = m_avatarLocators[m_avatarIndex].transform;
            Transform transform3 = m_avatarLocators[Wrap(m_avatarIndex + 1)].transform;
            if (m_avatarCam != null)
            {
                m_avatarCam.SetTarget(null);
                m_avatarCam.SetTarget(transform2);
            }

            // Clone slots 0, 1 and 2 start at the previous, current and next positions
            // respectively.
            m_heroInstances[0] = (GameObject)UnityEngine.Object.Instantiate(m_avatarTemplate, transform.position, transform.rotation);
            m_heroInstances[1] = (GameObject)UnityEngine.Object.Instantiate(m_avatarTemplate, transform2.position, transform2.rotation);
            m_heroInstances[2] = (GameObject)UnityEngine.Object.Instantiate(m_avatarTemplate, transform3.position, transform3.rotation);
            Singleton<AvatarDefinition>.Instance.BuildAvatar(m_heroInstances[0], true, MapAvatarIndex(m_avatarIndex - 1));
            Singleton<AvatarDefinition>.Instance.BuildAvatar(m_heroInstances[1], true, MapAvatarIndex(m_avatarIndex));
            Singleton<AvatarDefinition>.Instance.BuildAvatar(m_heroInstances[2], true, MapAvatarIndex(m_avatarIndex + 1));
            RandomAnimStart(m_heroInstances[0], "idle_CharSelect");
            RandomAnimStart(m_heroInstances[1], "idle_CharSelect");
            RandomAnimStart(m_heroInstances[2], "idle_CharSelect");

            // Records which carousel position each clone occupies; OnUpdate compares these against
            // the positions it needs.
            m_instanceLocations[0].m_instance = m_heroInstances[0];
            m_instanceLocations[0].m_index = Wrap(m_avatarIndex - 1);

            m_instanceLocations[1].m_instance = m_heroInstances[1];
            m_instanceLocations[1].m_index = m_avatarIndex;

            m_instanceLocations[2].m_instance = m_heroInstances[2];
            m_instanceLocations[2].m_index = Wrap(m_avatarIndex + 1);
            // The template is only active while cloning, so the clones start active while the
            // template itself stays hidden.
            m_avatarTemplate.SetActive(false);
        }

        ShowSelectHUD();
    }
    public override void EndSection()
    {
        // Deactivates the base class's activation list before the heroes are rebuilt from the
        // final selection.
        foreach (GameObject gameObject in m_gameObjectsToActivate)
        {
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }
        if (TreehouseHero != null)
        {
            TreehouseHero.SetActive(true);
            Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(TreehouseHero, true);
        }
        if (CutsceneHero != null)
        {
            Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(CutsceneHero, true);
        }
        Singleton<AvatarDefinition>.Instance.SendAnalytics();
        MiniHUD.Show();
        m_AvatarSelectScreen.SetActive(false);
        // The clones belong to this section and are destroyed on every exit, so the next
        // BeginSection must spawn them again.
        UnityEngine.Object.Destroy(m_heroInstances[0]);
        UnityEngine.Object.Destroy(m_heroInstances[1]);
        UnityEngine.Object.Destroy(m_heroInstances[2]);

        base.EndSection();
    }
    /// <summary>
    /// Adds the avatar count until the value is non-negative, then takes the remainder. With five
    /// avatars, -1 becomes 4 and 6 becomes 1.
    /// </summary>
    private int Wrap(int avatarIndex)
    {
        while (avatarIndex < 0)
        {
            avatarIndex += Singleton<AvatarDefinition>.Instance.GetNumAvatars();
        }
        return avatarIndex % Singleton<AvatarDefinition>.Instance.GetNumAvatars();
    }
    private int MapAvatarIndex(int index)
    {
        return m_avatarIndexMap[Wrap(index)];
    }
    public override void HandleGesture(Gesture gesture)
    {
        if (IsFading)
        {
            return;
        }
        // A left swipe moves to the next position and a right swipe to the previous one. The
        // gesture still reaches the base class even when the rate limit rejects it.
        if (gesture is SwipeGesture && m_lastMoveTimer > m_minRepeatTime)
        {
            m_lastMoveTimer = 0f;
            SwipeGesture swipeGesture = gesture as SwipeGesture;
            if (swipeGesture.Direction == FingerGestures.SwipeDirection.Left)
            {
                m_avatarIndex = Wrap(m_avatarIndex + 1);
                if (m_avatarCam != null)
                {
                    Transform target = m_avatarLocators[m_avatarIndex].transform;
                    m_avatarCam.SetTarget(target);
                }
            }
            else if (swipeGesture.Direction == FingerGestures.SwipeDirection.Right)
            {
                m_avatarIndex = Wrap(m_avatarIndex - 1);
                if (m_avatarCam != null)
                {
                    Transform target2 = m_avatarLocators[m_avatarIndex].transform;
                    m_avatarCam.SetTarget(target2);
                }
            }
        }
        base.HandleGesture(gesture);
    }
    protected override void OnUpdate()
    {
        m_lastMoveTimer += TimingManager.realDeltaTime;
        // The three carousel positions that must each carry a clone this frame.
        int[] array = new int[]
        {
            Wrap(m_avatarIndex - 1),
            m_avatarIndex,
            Wrap(m_avatarIndex + 1)
        };
        for (int i = 0; i < 3; i++)
        {
            bool slotCovered = false;
            for (int j = 0; j < 3; j++)
            {
                // A needed position counts as covered when any clone already records it.
                if (m_instanceLocations[j].m_index == array[i])
                {
                    slotCovered = true;
                    break;
                }
            }
            if (!slotCovered)
            {
                AvatarLocator avatarLocator = m_avatarLocators[array[i]];
                Vector3 rhs = avatarLocator.transform.position - m_avatarCam.transform.position;
                // The dot product of the camera's forward vector with the direction to the locator
                // grows as the locator nears the centre of view.
                float missingSlotFacing = Vector3.Dot(m_avatarCam.transform.forward, rhs.normalized);
                for (int k = 0; k < 3; k++)
                {
                    AvatarLocator avatarLocator2 = m_avatarLocators[m_instanceLocations[k].m_index];
                    Vector3 rhs2 = avatarLocator2.transform.position - m_avatarCam.transform.position;
                    float instanceFacing = Vector3.Dot(m_avatarCam.transform.forward, rhs2.normalized);
                    // The first clone, in slot order, that is less centred than the missing
                    // position is moved there and rebuilt with the mapped avatar. If none is,
                    // nothing moves and the check repeats next frame. Example: with five avatars,
                    // clones at 4, 0 and 1, and the player moving to 1, position 2 is missing and
                    // the clone at 4 is the one that moves.
                    if (instanceFacing < missingSlotFacing)
                    {
                        m_instanceLocations[k].m_index = array[i];
                        m_instanceLocations[k].m_instance.transform.position = avatarLocator.transform.position;
                        m_instanceLocations[k].m_instance.transform.rotation = avatarLocator.transform.rotation;
                        Singleton<AvatarDefinition>.Instance.BuildAvatar(m_instanceLocations[k].m_instance, true, MapAvatarIndex(array[i]));
                        break;
                    }
                }
            }
        }
        base.OnUpdate();
    }
    public override void UIButtonClicked(string id)
    {
        if (IsFading)
        {
            return;
        }
        // The rate limit also applies to Tick, and the timer resets for any id that passes it,
        // even an unknown one.
        if (m_lastMoveTimer < m_minRepeatTime)
        {
            return;
        }
        m_lastMoveTimer = 0f;
        if (id != null)
        {
            if (!(id == "Left"))
            {
                if (!(id == "Tick"))
                {
                    if (id == "Right")
                    {
                        m_avatarIndex = Wrap(m_avatarIndex + 1);
                        Singleton<SoundEffectManager>.Instance.PlayClip("Paper_Menu_Up");
                        // Logs the avatar definition index, not the carousel position.
                        Debug.Log("avatar = " + m_avatarIndexMap[m_avatarIndex]);
                        if (m_avatarCam != null)
                        {
                            Transform target = m_avatarLocators[m_avatarIndex].transform;
                            m_avatarCam.SetTarget(target);
                        }
                    }
                }
                else
                {
                    // Stores the avatar definition index mapped from the current position, then
                    // fades to the next section.
                    Singleton<AvatarDefinition>.Instance.SetSelectedAvatar(MapAvatarIndex(m_avatarIndex));
                    Singleton<SoundEffectManager>.Instance.PlayClip("craft_menu_tick");
                    FadeAndGoToNextSection();
                }
            }
            else
            {
                m_avatarIndex = Wrap(m_avatarIndex - 1);
                Singleton<SoundEffectManager>.Instance.PlayClip("Paper_Menu_Down");
                Debug.Log("avatar = " + m_avatarIndexMap[m_avatarIndex]);
                if (m_avatarCam != null)
                {
                    Transform target2 = m_avatarLocators[m_avatarIndex].transform;
                    m_avatarCam.SetTarget(target2);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a reused clone with the carousel position it currently stands on.
    /// </summary>
    private class InstanceLocation
    {
        public int m_index;
        public GameObject m_instance;
    }
    private InstanceLocation[] m_instanceLocations = new InstanceLocation[]
    {
            new InstanceLocation(),
            new InstanceLocation(),
            new InstanceLocation()
        };

    /// <summary>
    /// Must be called before BeginSection to take effect: the saved-data check is skipped and
    /// nextSection is cleared.
    /// </summary>
    public void StartInTreehouse()
    {
        m_IgnoreSaveData = true;
        nextSection = null;
    }
    private GameObject[] m_heroInstances = new GameObject[3];
    /// <summary>
    /// The base class's activation list is hidden while another section is in front and shown again
    /// on return.
    /// </summary>
    protected override void MovingToBackground()
    {
        ShowHideActiveList(bShow: false);
    }

    protected override void MovingToForeground(SectionBase previousSection)
    {
        ShowHideActiveList(bShow: true);
        base.MovingToForeground(previousSection);
    }
}
