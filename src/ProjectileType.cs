/// <summary>
/// All is 0 and no pool uses it, so an ignore list of default values (new ProjectileType[1]) spares
/// none.
/// </summary>
public enum ProjectileType
{
	All,
	PlayerProjectile,
	PlayerProjectileLvl2,
	PlayerMortarLvl1,
	PlayerMortarLvl2,
	EnemyFireMortar,
}
