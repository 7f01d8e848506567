using UnityEngine;

namespace MeleeCombat
{
  public class BadGuyMeleeCombat : MeleeCombatBase
  {
    protected BadGuy badGuy;
    private bool m_waitingForFinisher;
    private bool m_finisherEnded;	

	public float separation = 1.6f;

    public override bool OnProcessAnimationEvent (string ev)
    {
      switch( ev )
      {
        // Returning true marks the event as consumed; any other event name falls through and
        // returns false.
        case "finisher_end":
          m_finisherEnded = true;
          return true;
      }
      return false;

    }

    public override void OnStart()
    {
      base.OnStart();
    }

    public override void Reset()
    {
      base.Reset();
      m_waitingForFinisher = false;
      m_finisherEnded = false;
    }

    public virtual void BeginCombat(BadGuy me)
    {
		var hero = TheGame.Instance.hero;

		badGuy = me;

		//set the badguy oriented to the hero.
		{
			var pos = hero.transform.position;
			// Use the enemy's own height for the target so LookAt turns it only around the
			// vertical axis.
			pos.y = badGuy.GetTransform().position.y;
			badGuy.GetTransform().LookAt (pos);

			// Approximate the position of the hero so we have the enemy close enough to be able to hit him.
			var forward = hero.transform.forward * separation;

			// Places the enemy separation units along the hero's forward, e.g. 1.6 in front of the
			// hero.
			badGuy.GetTransform().position = hero.transform.position + forward;
		}


      base.BeginCombat(hero.GetHeroMeleeCombatController());
    }

    public override void UpdateCombat()
    {
      base.UpdateCombat();


      // Both flags are needed because the ragdoll waits for the "finisher_end" animation event.
      // Clearing the wait flag makes this run only once.
      if( m_waitingForFinisher && m_finisherEnded )
      {
        m_waitingForFinisher = false;
        if(m_physics != null)
        {
          m_physics.EnableRagDoll( -transform.forward * 10.0f, true);
          
        }
        badGuy.DestroyCharacter( 2.5f );
      }


    }

    public override void EndCombat()
    {
      base.EndCombat();
    }

	protected override void ProcessAttackImpactAsTarget (MeleeCombatBase attacker, MeleeCombatBase.AttackImpactResult attackResult, CombatAttack attackId, AttackSide side, bool wasHeavy)
    {
		base.ProcessAttackImpactAsTarget (attacker, attackResult, attackId, side, wasHeavy);
		// Only a lethal Success hit on an enemy not already dead starts a death. m_isDead is set
		// below, so later impacts skip this block.
		if((attackResult == AttackImpactResult.Success) && ( damage <=  0 ) && !m_isDead)
		{
			// Any kill other than Finisher1 ragdolls at once. A Finisher1 kill defers the ragdoll
			// until the finisher animation ends.
			if(attackId != CombatAttack.Finisher1 && m_physics != null)
			{
				// The vector is 2 up and 4 back, normalized and then scaled by 12, so the push is
				// 12 long, mostly backward and slightly up.
				Vector3 force = ( 1f * transform.up * 2f - 1f *transform.forward * 4 ).normalized;
				m_physics.EnableRagDoll( 12.0f * force, false);
				badGuy.GetHealth().KillMeQuick();
			}
			else
			{
				m_waitingForFinisher = true;
				m_finisherEnded = false;
			}

			m_isDead = true;

			PlayCombatSound(CombatSound.Death);

			badGuy.DestroyCharacter( 4.0f );

		}
    }
      
  }

}
