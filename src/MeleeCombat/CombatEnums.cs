namespace MeleeCombat
{
	// The first fifteen index MeleeCombatData.combatData; the value is also the Animator's AttackID.
	public enum CombatAttack
	{
		JabLeft,
		StraightRight,
		HookLeft,
		HookRight,
		UpperCutLeft,
		UpperCutRight,
		HaymakerLeft,
		HaymakerRight,
		SpinBackFistLeft,
		SpinBackFistRight,
		DragonPunchLeft,
		DragonPunchRight,
		ClapSmash,
		OverheadSmash,
		Finisher1,
		NoAttack,
		Stunned,
		GenericLight,
		GenericMedium,
		GenericHeavy,
	}

	// The Animator's HitID.
	public enum CombatReactions
	{
		JabLeftReact,
		StraightRightReact,
		HookLeftReact,
		HookRightReact,
		UppercutLeftReact,
		UppercutRightReact,
		HaymakerLeftReact,
		HaymakerRightReact,
		SpinBackFistLeftReact,
		SpinBackFistRightReact,
		DragonPunchLeftReact,
		DragonPunchRightReact,
		ClapSmashReact,
		OverheadSmashReact,
		FinisherReact1,
		NoHit,
	}

	// The Animator's RecoilID.
	public enum AttackSide
	{
		Left,
		Right,
		Centre,
		Unknown,
	}

	public enum AttackClass
	{
		Light,
		Medium,
		Heavy,
		Finish,
	}

	// The Animator's BlockID; the values are set in the inspector.
	public enum CombatBlocks
	{
	}

	[System.Flags]
	public enum AttackSwipe
	{
		None = 0,
		Left = 1 << 0,
		Right = 1 << 1,
		Up = 1 << 2,
		Side = 1 << 3,
		Down = 1 << 4,
		Heavy = 1 << 5,
		Block = 1 << 6,
		Finish = 1 << 7,
		Tap = 1 << 8,
	}

	public enum SwipeDirection
	{
		Up,
		Side,
		Down,
	}

	public enum SwipeSide
	{
		Left,
		Right,
	}

	public enum SwipeForce
	{
		Light,
		Heavy,
	}
}
