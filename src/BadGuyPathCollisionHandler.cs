/*
 * Trigger volume that counts how many qualifying colliders are inside it: the hero, enemies, or
 * both, depending on the flags. BadGuyPath.NextAction skips actions whose trigger is not active,
 * and a finished attack deactivates the associated navigation node.
 */
using UnityEngine;

public class BadGuyPathCollisionHandler : MonoBehaviour
{
  [System.NonSerialized]
  public Collider     m_myCollider;
  [System.NonSerialized]
  public Collider        m_otherCollider;
  /// <summary>
  /// A counter rather than a flag, so overlapping qualifying colliders keep the trigger active
  /// until each one has exited.
  /// </summary>
  int                   m_triggered;
  public  bool          m_triggeredByHero = true;
  public  bool          m_triggeredByBadGuy = false;
  public  NavigationNode m_associatedNavigationNode = null;

  void Awake()
  {
    m_myCollider = GetComponent<Collider>();
  }

  public bool IsTriggered()
  {
    return m_triggered > 0;
  }
  void OnTriggerEnter(Collider other)
  {
    if( ( m_triggeredByHero   && other.gameObject.GetComponent<HeroControlScript>() != null )  ||
        ( m_triggeredByBadGuy && other.gameObject.GetComponent<BadGuy>()           != null ) )
    {
      // Holds the most recent qualifying collider, whether it entered or exited.
      m_otherCollider = other;
      m_triggered++;
    }
  }
  
  void OnTriggerExit(Collider other)
  {
    if( ( m_triggeredByHero   && other.gameObject.GetComponent<HeroControlScript>() != null )  ||
        ( m_triggeredByBadGuy && other.gameObject.GetComponent<BadGuy>()           != null ) )
    {
      m_otherCollider = other;
      m_triggered--;
    }
    
  }
}
