/*
 * Tests game code that needs no running scene: an arena ending when its bad guys die, colour
 * picking from a texture, and the order and lookups of the attack table.
 */
using System.IO;
using MeleeCombat;
using UnityEngine;

public class GameOwnTests
{
	public GameOwnTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("gameown").FullName;
	}

	[Fact]
	public void ArenaEndsOnceEveryBadGuyThatMustDieIsDead()
	{
		GameObject arenaObject = new GameObject("Arena");
		// The arena stays inactive until its grunt has health and a BadGuy, and is switched on
		// with them in place.
		arenaObject.SetActive(false);
		ArenaCombat arena = arenaObject.AddComponent<ArenaCombat>();
		arena.m_exitOnAllDead = true;
		GameObject grunt = new GameObject("Grunt");
		grunt.transform.parent = arenaObject.transform;
		CharacterHealth health = grunt.AddComponent<CharacterHealth>();
		grunt.AddComponent<BadGuy>();
		arenaObject.SetActive(true);

		Assert.True(arena.IsSectionActive());
		health.KillMeQuick();
		Assert.False(arena.IsSectionActive());
	}

	[Fact]
	public void ExtractedPaintColoursAreTheThreeMostUsedWithTheirCounts()
	{
		Texture2D tex = new Texture2D(4, 4);
		Color[] pixels = new Color[16];
		for (int i = 0; i < 16; i++)
		{
			// Pixel counts are blue 2, red 5, green 3, white 1 and black 5. The expected result
			// leaves out white and black, although black ties red, and orders the rest by count.
			pixels[i] = i < 2 ? Color.blue : i < 7 ? Color.red : i < 10 ? Color.green : i < 11 ? Color.white : Color.black;
		}
		tex.SetPixels(pixels);
		tex.Apply();

		int[] weights;
		Color[] colours = ExtractPaintColours.Extract(tex, out weights);

		Assert.Equal(new[] { Color.red, Color.green, Color.blue }, colours);
		Assert.Equal(new[] { 5, 3, 2 }, weights);
	}

	[Fact]
	public void AttackTableRowsFollowTheAttackEnum()
	{
		MeleeCombatData data = new MeleeCombatData();
		// Walks every enum value from JabLeft through Finisher1 and expects each table row to
		// carry its own id.
		for (CombatAttack a = CombatAttack.JabLeft; a <= CombatAttack.Finisher1; a++)
		{
			Assert.Equal(a, data.GetCombatAttrib(a).attackID);
		}
		Assert.Equal(CombatAttack.SpinBackFistLeft, data.GetCombatAttackFromSwipe(SwipeDirection.Side, SwipeSide.Left, SwipeForce.Heavy));
		Assert.Equal(CombatReactions.SpinBackFistLeftReact, data.GetReaction(CombatAttack.SpinBackFistLeft));
	}
}
