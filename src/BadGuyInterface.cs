/*
 * Methods a bad guy type implements: health, melee combat and transform, combat start and end, and
 * target clearing.
 */
using UnityEngine;

public interface BadGuyInterface
{
	CharacterHealth GetHealth();
	MeleeCombat.BadGuyMeleeCombat GetMeleeCombat();
	Transform GetTransform();
	bool NeedsToDieForSectionCompletion();
	void BeginMeleeCombat();
	void EndMeleeCombat();
	void ClearAttackTarget();
}
