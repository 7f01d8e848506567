/*
 * Chooses the hero's weapon from save progress: the starting weapon by default, replaced by each
 * upgrade whose unlock item is Completed. It is resolved in Awake and again on demand whenever the
 * cached choice is null.
 */
using UnityEngine;

public class HeroWeaponSelector : MonoBehaviour {

	public Weapon m_startingWeapon;

	[System.Serializable]
	public class WeaponUpgrade
	{
		public Weapon m_weapon;
		public string m_unlockItemName;
	}

	public WeaponUpgrade[] m_weaponUpgrades;

	private Weapon m_currentWeapon;

	void Awake () {

		RefreshWeapon();

	}

	private void RefreshWeapon()
	{
		m_currentWeapon = m_startingWeapon;

		GameData saveData = GameData.Get();

		foreach( WeaponUpgrade upgrade in m_weaponUpgrades )
		{
			ProgressItem item = saveData.GetProgressItem<ProgressItem>( upgrade.m_unlockItemName);
			Starship.Assert( item != null, ("Can't find weapon upgrade unlock item : "+upgrade.m_unlockItemName));

			// Later entries override earlier ones, so with the first and third upgrades completed
			// the third wins.
			if( item.progressState == ProgressItem.ProgressState.Completed )
			{
				m_currentWeapon = upgrade.m_weapon;
			}
		}
	}

	public Weapon GetCurrentWeapon()
	{
		if( m_currentWeapon == null )
		{
			RefreshWeapon();
		}

		return m_currentWeapon;
	}
}
