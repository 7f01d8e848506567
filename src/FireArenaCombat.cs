/*
 * Extends projectile arena combat so the section also stays active while any BuildingFire under it
 * is burning or an enemy fire mortar is still unattached; update and gesture handling pass
 * straight to the base class.
 */
using UnityEngine;

public class FireArenaCombat : SectionArenaProjectileCombat {

	BuildingFire[] m_fires;
	
	public override void BeginSection() {
		// Collects the fires, including those on inactive children, before the base call runs.
		m_fires = GetComponentsInChildren<BuildingFire>(true);
		base.BeginSection();
	}

	protected override void OnUpdate() {
		base.OnUpdate();
	}

	public override void HandleGesture(Gesture gesture) {
		base.HandleGesture(gesture);
	}

	/// <summary>
	/// Returns false once the section is inactive; otherwise true while any bad guy required for
	/// completion is alive, any collected fire is active, or any active EnemyFireMortar projectile
	/// has a MortarProjectile that is not attached.
	/// </summary>
	public override bool IsSectionActive() {
		if( m_isActive == false )	{
			return false;
		}

		foreach(BadGuyInterface badGuy in badGuys) {
			if(badGuy.NeedsToDieForSectionCompletion() == false) {
				continue;
			}

			if( badGuy.GetHealth().isDead == false ) {
				return true;
			}
		}
		
		foreach(BuildingFire fire in m_fires)	{
			if(fire.fireActive)	{
				return true;
			}
		}

		ProjectileBase[] mortars = ProjectileManager.ActiveInstance.GetActiveProjectilesOfType(ProjectileType.EnemyFireMortar);
		foreach(ProjectileBase mortarProjectileBase in mortars)	{
			MortarProjectile mortar = mortarProjectileBase.GetComponent<MortarProjectile>();
			if(mortar && !mortar.IsAttached()) {
				return true;
			}
		}

		foreach(BadGuyInterface badGuy in badGuys) {
			if(badGuy.NeedsToDieForSectionCompletion() == false) {
				continue;
			}
			if( badGuy.GetHealth().isDead == false ) {
				return true;
			}
		}
		
		return false;
	}
}
