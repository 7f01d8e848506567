/*
 * Runs a recycling throw round at one garbage pile. BeginSection sets up ambience, hides the mini
 * HUD and reports analytics. BeginGameUsingGarbagePile places a marker beside the pile, walks the
 * hero there and forces a teleport after five seconds. SetPlayerFinal then freezes the hero,
 * starts throwing, starts the pile and shows the HUD. OnUpdate drains the three-part timer and
 * ends the round when the pile is complete and no throw is in flight. EndGame reports results to
 * the HUD and to TreehouseLevel.
 */
using UnityEngine;

using ProjectileCombat;

public class TreehouseRecycleMiniGame : SectionBase
{
  HeroThrowGarbage m_throwProjectile;
  public Transform m_playerPosition;
  /// <summary>
  /// True while the hero is still walking to the marker; SetPlayerFinal clears it, so the final
  /// setup runs once, from OnUpdate or from the teleport, whichever comes first.
  /// </summary>
  bool m_movingToPosition;
  public float m_playerOffset = 0.5f;
  Vector3 m_forward;
  SoundEffectManager.Emitter m_sfxUA;
  [HideInInspector]
    public GarbagePile m_currentGarbagePile;
  bool m_miniGameInProgress = false;
  bool m_hasWon = false;

  RectTransform m_timeBar1;
  RectTransform m_timeBar2;
  RectTransform m_timeBar3;

  public bool hasWon
  {
    get
    {
      return m_hasWon;
    }
  }
  protected override void OnAwake()
  {

    base.OnAwake();
    if (m_throwProjectile == null)
    {
      m_throwProjectile = Singleton<TheGame>.Instance.hero.GetComponentInChildren<HeroThrowGarbage>();
    }
  }

  public override void BeginSection()
  {
    base.BeginSection();
    m_movingToPosition = true;

    sectionCamera.SetFadeTo(0, 1);
    // Looped and locked; EndSection stops it through the saved emitter.
    m_sfxUA = SoundEffectManager.Instance.PlayClip("urban_ambience",1,true);
    if (m_sfxUA != null) {
      m_sfxUA.isLocked = true;
    }
    if (MiniHUD.Instance)
    {
      MiniHUD.Instance.Hide();
      MiniHUD.Instance.m_ForceDisabled = true;
    }

    m_timeBar1 = RecycleHUD.Instance.m_Segments[2].GetComponentInChildren<RectTransform>();
    m_timeBar2 = RecycleHUD.Instance.m_Segments[1].GetComponentInChildren<RectTransform>();
    m_timeBar3 = RecycleHUD.Instance.m_Segments[0].GetComponentInChildren<RectTransform>();

    // The first visit sends recycle_found and sets the flag, and every later visit sends
    // recycle_revisit.
    bool hasFoundRecycleGame = SaveData.GetBool("FoundRecycleGame", false);
    if (hasFoundRecycleGame)
    {
      analyticsSend.SendEvent(analytics_events.recycle_revisit);
    }
    else
    {
      analyticsSend.SendEvent(analytics_events.recycle_found);
      SaveData.SetBool("FoundRecycleGame", true);

    }
  }

/// <summary>
/// Without a fixed camera that has a target, the marker sits on the pile position facing world
/// forward.
/// </summary>
public void BeginGameUsingGarbagePile(GarbagePile gp, Vector3 position)
  {
    m_currentGarbagePile = gp;
    m_movingToPosition = true;
    m_miniGameInProgress = true;
    m_forward = Vector3.forward;
    m_playerPosition.position = position;
    SimpleFixedCam fixedCam = (sectionCamera as SimpleFixedCam);
    if (fixedCam != null && fixedCam.optionalTarget) {
      if( gp.m_cameraPosition)
        fixedCam.transform.position = gp.m_cameraPosition.position;
      // The marker is pushed sideways from the camera-to-pile line. With that line along +Z and an
      // offset of 0.5, Cross(up, forward) gives (0.5, 0, 0) and the hero stands 0.5 to the right.
      m_forward = position - fixedCam.transform.position;
      m_forward.Normalize();
      Vector3 perp = Vector3.Cross(Vector3.up, m_forward) * m_playerOffset;
      Vector3 pos = position + perp;
      m_playerPosition.position = pos;
      m_playerPosition.LookAt(fixedCam.optionalTarget.position);
    }


    
    HeroControlScript hero = Singleton<TheGame>.Instance.hero;
    hero.MoveToPosition(m_playerPosition.position);

    // The throw orientation is flattened to the horizontal plane so throws aim level.
    Vector3 forward = m_playerPosition.forward;
    forward.y = 0;
    m_throwProjectile.desiredOrientation = Quaternion.LookRotation(forward);

    gp.HideRecycleIcon();

    string[] sfxStrings = { "recycling_game_start_1", "recycling_game_start_2" };
    SoundEffectManager.Instance.PlayRandomClip(sfxStrings, 1f, false, transform, true);
    // Fallback in case the hero never arrives; it has no effect if SetPlayerFinal has already run.
    Invoke("TeleportToFinalPosition",5.0f);
  }


  void TeleportToFinalPosition()
  {
    if (m_movingToPosition)
    {
      Singleton<TheGame>.Instance.hero.TeleportToTransform(m_playerPosition);
      SetPlayerFinal();
    }


  }

  void SetPlayerFinal()
  {
    HeroControlScript hero = Singleton<TheGame>.Instance.hero;
    Vector3 forward = m_playerPosition.forward;
    forward.y = 0;
    hero.SetPrefersToFaceDirection(true, forward, 0.1f);
    m_throwProjectile.desiredOrientation = Quaternion.LookRotation(forward);
    
    hero.transform.position = m_playerPosition.position;
    m_movingToPosition = false;
    // Only the position bits are added, so rotation constraints already set are kept; EndSection
    // clears the same bits.
    hero.rigidbody.constraints |= (RigidbodyConstraints.FreezePositionX |
      RigidbodyConstraints.FreezePositionY |
      RigidbodyConstraints.FreezePositionZ);
    if (m_throwProjectile)
    {
      m_throwProjectile.BeginThrow();
    }
    m_currentGarbagePile.BeginGame();
    RecycleHUD.Instance.Show();
  }

  public void KillGame()
  {
    if (m_currentGarbagePile)
    {
      m_currentGarbagePile.EndGame();
    }
  }

  public override void EndSection()
  {
    base.EndSection();
    if (m_throwProjectile)
    {
      m_throwProjectile.ForceEndThrow();
    }
    // Releases the throw, ambience, pile, facing and position lock, so the hero can move normally
    // afterward.
    SoundEffectManager.Instance.StopClip(m_sfxUA,0);
    m_currentGarbagePile.EndGame();
    HeroControlScript hero = Singleton<TheGame>.Instance.hero;
    hero.SetPrefersToFaceDirection(false, Vector3.forward, 0.1f);
    hero.rigidbody.constraints &= ~(RigidbodyConstraints.FreezePositionX |
        RigidbodyConstraints.FreezePositionY |
        RigidbodyConstraints.FreezePositionZ);
  }

  /// <summary>
  /// Deactivates this section object before reporting, which stops further OnUpdate calls.
  /// </summary>
  public void EndGame()
  {
    gameObject.SetActive(false);
    m_currentGarbagePile.EndGame();

    bool didTimeOut = m_currentGarbagePile.DidTimeOut();
    int numGarbageThrown = m_currentGarbagePile.score;
    // On a win the score is shown for both values; on a loss the second value is 0.
    if (m_currentGarbagePile.DidWin())
    {
      RecycleHUD.Instance.ShowResults(numGarbageThrown, numGarbageThrown,didTimeOut);
      m_hasWon = true;
    }
    else
    {
      RecycleHUD.Instance.ShowResults(numGarbageThrown, 0,didTimeOut);
      m_hasWon = false;
    }

    TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;
    if (level != null) {
      // The level is credited with the items that reached the right bin, not the score shown
      // above.
      level.MiniGameComplete(m_currentGarbagePile.garbageRightBin, m_hasWon);
    }
    m_isActive = false;
  }

  protected override void OnUpdate()
  {
    base.OnUpdate();
    if (m_movingToPosition)
    {
      HeroControlScript hero = Singleton<TheGame>.Instance.hero;
      if (!hero.IsMovingToPosition())
      {
        SetPlayerFinal();
      }
    }


    // The camera follows the pile's camera point every frame.
    SimpleFixedCam camera = (sectionCamera as SimpleFixedCam);
    if (camera && m_currentGarbagePile && m_currentGarbagePile.m_cameraPosition)
    {
      camera.transform.position = m_currentGarbagePile.m_cameraPosition.position;
    }

    UpdateHUD();
    
    // Waiting for the throw to finish lets the last item land before results are shown.
    if (m_miniGameInProgress && !m_throwProjectile.ThrowInProgress() && m_currentGarbagePile.IsComplete())
    {
      m_miniGameInProgress = false;
      EndGame();
    }

  }

  void UpdateHUD()
  {
    // Elapsed time is scaled to 0..3 over m_maxTime, and each segment drains one third. With a
    // maximum of 30 and 15 elapsed, the value is 1.5: segment 0 is empty, segment 1 is half full
    // and segment 2 is full.
    float elapsedTime = m_currentGarbagePile.elapsedTime * 3.0f / (m_currentGarbagePile.m_maxTime);
    float t = 1.0f - Mathf.Clamp01(elapsedTime);
    RecycleHUD.Instance.m_Segments[0].transform.localScale = new Vector3(t, 1, 1);
    t = Mathf.Clamp01(2 - elapsedTime);
    RecycleHUD.Instance.m_Segments[1].transform.localScale = new Vector3(t, 1, 1);
    t = Mathf.Clamp01(3 - elapsedTime);
    RecycleHUD.Instance.m_Segments[2].transform.localScale = new Vector3(t, 1, 1);
    
    // Text 2 is hidden from a scaled time of 1 and text 1 from 2. Both are shown again only when
    // the time is back below 1.
    if (elapsedTime >= 2)
    {
      RecycleHUD.Instance.m_NumberText[1].gameObject.SetActive(false); 
    }
    else if (elapsedTime >= 1)
    {
      RecycleHUD.Instance.m_NumberText[2].gameObject.SetActive(false); 
    }
    else 
    {
      RecycleHUD.Instance.m_NumberText[1].gameObject.SetActive(true); 
      RecycleHUD.Instance.m_NumberText[2].gameObject.SetActive(true); 
    }
  }

  /// <summary>
  /// Gestures go to the thrower only; this section adds no handling of its own.
  /// </summary>
  public override void HandleGesture(Gesture gesture)
  {
    if (m_throwProjectile)
    {
      m_throwProjectile.HandleGesture(gesture);
    }

  }


}
