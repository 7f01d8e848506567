/*
 * Builds combat objects by hand on the engine host and drives them through frames. The constructor
 * resets the host and gives each test its own temporary save folder. One test follows a single
 * pooled bad guy through being handed out, returned, despawned and reused. The other sends a touch
 * swipe through Swipe and checks the attack the hero picks and the damage it deals.
 */
using System.Collections.Generic;
using System.IO;
using MeleeCombat;
using UnityEngine;

public class CombatTests
{
	/// <summary>
	/// xUnit makes a new instance for each [Fact], so this reset and the fresh temp folder come
	/// before every test.
	/// </summary>
	public CombatTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("combat").FullName;
	}

	[Fact]
	public void PoolHandsBackAReturnedEnemyRestored()
	{
		GameObject button = new GameObject("BadGuyAttack");
		button.AddComponent<RectTransform>();
		button.AddComponent<UIUnityEventForwarder>();
		GameObject template = new GameObject("Grunt");
		// The template stays inactive, yet the asserts below expect the instance the pool hands
		// out to be active.
		template.SetActive(false);
		template.AddComponent<Animator>();
		template.AddComponent<AnimState>();
		template.AddComponent<CharacterPhysics>();
		template.AddComponent<CharacterHealth>();
		BadGuy prefab = template.AddComponent<BadGuy>();
		prefab.m_canTapAttack = true;

		BadGuyPool pool = new GameObject("Pool").AddComponent<BadGuyPool>();
		pool.m_initData = new[] { new BadGuyPool.InitData { m_prefab = prefab, m_numInstancesNeeded = 1 } };
		pool.Initialise();
		pool.PreHeat();

		BadGuy first = pool.GetInstance(prefab);
		Assert.True(first.gameObject.activeSelf);
		Assert.True(first.SetAttackTarget());
		first.GetHealth().KillMeQuick();
		pool.ReturnInstance(first);
		Assert.False(first.gameObject.activeSelf);

		BadGuy again = pool.GetInstance(prefab);
		Assert.Same(first, again);
		Assert.True(again.gameObject.activeSelf);
		Assert.False(again.GetHealth().isDead);
		// One frame runs between Despawn and the next GetInstance. With only one instance in the
		// pool, the same object is expected back.
		again.Despawn();
		EngineHost.RunFrame();
		Assert.Same(again, pool.GetInstance(prefab));
		Assert.True(again.SetAttackTarget()); // its tap button, gone with the despawn, is made again
	}

	[Fact]
	public void LightSwipeOnTheRightThrowsAStraightRightThatLands()
	{
		GameObject level = new GameObject("Level");
		level.SetActive(false);
		new GameObject("Game").AddComponent<TheGame>().level = level.AddComponent<LevelBase>();
		HeroMeleeCombat hero = Fighter<HeroMeleeCombat>("Hero").GetComponent<HeroMeleeCombat>();
		BadGuy foe = Fighter<GruntMeleeCombat>("Grunt").AddComponent<BadGuy>();
		hero.BeginCombat();
		foe.GetMeleeCombat().BeginCombat();
		hero.SetCombatants(new List<BadGuyInterface> { foe });

		// A 100-pixel upward drag at x = 900, which the hero is expected to read as a light swipe
		// on the right.
		Swipe(new Vector2(900f, 200f), new Vector2(900f, 300f));

		Assert.Equal((int)CombatAttack.StraightRight, hero.GetAnimator().GetInteger("AttackID"));
		Assert.True(hero.GetAnimator().GetBool("BeginAttack"));
		// No animation plays here, so the attack state is forced before impact_on is sent by hand.
		// The grunt is then expected to have taken 90 damage.
		hero.GetComponent<AnimState>().ForceLayerState(AnimState.Layer.Main, AnimState.State.MeleeAttack);
		hero.OnAnimationEvent("impact_on");
		Assert.Equal(90f, foe.GetMeleeCombat().damage);
	}

	static GameObject Fighter<T>(string name) where T : MeleeCombatBase
	{
		GameObject go = new GameObject(name);
		go.AddComponent<Animator>();
		go.AddComponent<AnimState>();
		go.AddComponent<CharacterPhysics>();
		go.AddComponent<CharacterHealth>();
		T fighter = go.AddComponent<T>();
		fighter.m_combatData = new MeleeCombatData();
		fighter.combatSoundData = new MeleeCombatBase.CombatSoundData[0];
		return go;
	}

	/// <summary>
	/// Four frames: Began at from, Moved to to, Ended at to, then a frame with no touches. Each
	/// phase gets its own RunFrame.
	/// </summary>
	static void Swipe(Vector2 from, Vector2 to)
	{
		EngineHost.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
		EngineHost.RunFrame();
		EngineHost.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Moved });
		EngineHost.RunFrame();
		EngineHost.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended });
		EngineHost.RunFrame();
		EngineHost.SetTouches();
		EngineHost.RunFrame();
	}
}
