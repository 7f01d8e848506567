/*
 * Runs the treehouse level's garbage-pile mini-game scheduling. It hides all piles at start. It
 * can arm a random delay, after which one random pile is reset for a round, but only during a
 * walk-outside section. After each round it persists the total items thrown and a per-win item
 * count.
 */
using UnityEngine;
using System;

public class TreehouseLevel : LevelBase
{
  public GarbagePile[] m_allGarbagePiles;
  GarbagePile m_currentGarbage;
  public float m_minGarbageTime = 20;
  public float m_maxGarbageTime = 60;
  /// <summary>
  /// Items per round; it grows by one on each win and is persisted under NumberOfGarbageItems.
  /// </summary>
  public int m_numberOfGarbageItems = 3;
  public int m_totalGarbageItems = 0;
  public bool m_debugMiniGame = false;
  public float m_minigameDuration = 30;

  public GarbagePile currentGarbage
  {
    get
    {
      return m_currentGarbage;
    }
  }

  // Use this for initialization
  protected override void OnAwake()
  {
    base.OnAwake();

    // Uses the default overload, so only piles on active objects are collected.
    m_allGarbagePiles = Singleton<TheGame>.Instance.gameObject.GetComponentsInChildren<GarbagePile>();
  }

  // Update is called once per frame
  protected override void OnUpdate()
  {
    base.OnUpdate();
    
    HeroControlScript hero = Singleton<TheGame>.Instance.hero;
    // Set every frame so the hero keeps the treehouse idle pose throughout the level.
    hero.GetAnimState().idlePose = AnimState.IdlePose.Treehouse;
  }

  protected override void OnStart()
  {
    base.OnStart();
    m_currentGarbage = null;
    if (m_allGarbagePiles.Length > 0) {
      for (int i = 0; i < m_allGarbagePiles.Length;++i) {
        m_allGarbagePiles[i].gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Runs only if the player is in a walk-outside section when the delay ends. Counts are reloaded
  /// from save, with the fields as defaults, and the pile index is in 0 to Length - 1.
  /// </summary>
  void BeginGarbageMiniGameCallBack()
  {
    TreeHouseWalkOutside walkOutside = currentSection as TreeHouseWalkOutside;
    if (walkOutside != null) {
        m_numberOfGarbageItems = SaveData.GetInt("NumberOfGarbageItems", m_numberOfGarbageItems);
        m_totalGarbageItems = SaveData.GetInt("TotalNumberOfGarbageItems", m_totalGarbageItems);

        int sel = UnityEngine.Random.Range(0, m_allGarbagePiles.Length);
        m_currentGarbage = m_allGarbagePiles[sel];
        m_currentGarbage.Reset(m_numberOfGarbageItems, m_minigameDuration);
    }
  }

  public void BeginGarbageMiniGame()
  {
    for (int i = 0; i < m_allGarbagePiles.Length; ++i) {
      m_allGarbagePiles[i].gameObject.SetActive(false);
    }

    // Without the saved hasPlayedGame flag of 1, or the debug override, no round is scheduled.
    bool hasPlayedGame = SaveData.GetInt("hasPlayedGame", 0) == 1 ? true : false;
    if (!hasPlayedGame && !m_debugMiniGame)
      return;

    float garbageTime = UnityEngine.Random.Range(m_minGarbageTime, m_maxGarbageTime);

    // Cancelling first leaves at most one pending round, however often this is called.
    CancelInvoke("BeginGarbageMiniGameCallBack");
    Invoke("BeginGarbageMiniGameCallBack", garbageTime);
  }

  public void StopRecycleGame()
  {
		if( m_currentGarbage)
		{
    	m_currentGarbage.EndGame();
		}

    m_currentGarbage = null;

    for (int i = 0; i < m_allGarbagePiles.Length; ++i) {
      m_allGarbagePiles[i].HideRecycleIcon();
      m_allGarbagePiles[i].HideRecycleText();
      m_allGarbagePiles[i].gameObject.SetActive(false);
    }

    // Also drops any round still waiting to start, so a stopped game cannot restart on its own.
    CancelInvoke("BeginGarbageMiniGameCallBack");
  }

  /// <summary>
  /// With 3 items per round, a win raises the next round to 4. Totals add up wins and losses alike.
  /// </summary>
  public void MiniGameComplete(int numberThrown, bool didWin)
  {
    m_totalGarbageItems += numberThrown;
    SaveData.SetInt("TotalNumberOfGarbageItems", m_totalGarbageItems);
    if (didWin) {
      m_numberOfGarbageItems++;
      SaveData.SetInt("NumberOfGarbageItems", m_numberOfGarbageItems);
    }
  }
}
