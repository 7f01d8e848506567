using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MissionJobs2Tests
{
	readonly List<string> m_errors = new List<string>();

	public MissionJobs2Tests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("missions2").FullName;
		Application.RegisterLogCallback((text, stack, type) => { if (type != LogType.Log && type != LogType.Warning) { m_errors.Add(text); File.AppendAllText("/tmp/jobmis2-err.txt", text + "\n" + stack + "\n"); } });
	}

	[Fact]
	public void PauseButtonPausesShowsTheWristAndResumes()
	{
		TheGame game = Mission(null);
		GauntletOverlay overlay = Overlay(game);
		EngineHost.RunFrames(2);

		overlay.ShowHide();
		EngineHost.RunFrames(40);
		Assert.True(TimingManager.IsPaused);
		Assert.False(HUDSettings.Instance.m_MainHUD.activeSelf);
		Assert.True(overlay.CanForceResume());
		Assert.False(SaveData.GetBool("FoundPauseMenu", true));
		Assert.Contains(analytics_events.pause_menu_used, Sent());

		overlay.ShowHide();
		EngineHost.RunFrame();
		Assert.False(TimingManager.IsPaused);
		Assert.True(HUDSettings.Instance.m_MainHUD.activeSelf);
		Assert.Empty(m_errors);
	}

	// ---- set-up

	TheGame Mission(Action<TheGame> build)
	{
		TheGame game = null;
		foreach (string name in new[] { "Treehouse", "ArenaAndCutscenes", "InterstitialLoader" }) EngineHost.RegisterScene(name, null);
		EngineHost.RegisterScene("Arena_Crash_Site", () =>
		{
			game = New<TheGame>("TheGame");
			New<LevelLoad>("LevelLoad");
			CameraManager cameras = New<CameraManager>("CameraManager");
			cameras.theCamera = New<Camera>("Main Camera", cameras.transform);
			cameras.theCamera.tag = "MainCamera";
			cameras.theCamera.gameObject.AddComponent<MyTonemap>();
			New<SoundEffectManager>("SoundEffectManager");
			New<MusicManager>("MusicManager");
			New<BulletTimeEffects>("BulletTime");
			New<ProjectileManager>("ProjectileManager");
			New<CharacterIntroductions>("Intros").m_IntroParent = new GameObject("IntroParent");
			Hud();
			game.hero = Hero(game.transform);
			game.level = New<LevelBase>("Level", game.transform);
			SectionBase arena = New<SectionBase>("Arena", game.level.transform);
			arena.m_PhaseUnlock = 1;
			game.level.initialSection = arena;
			build?.Invoke(game);
		});
		Application.LoadLevel("Arena_Crash_Site");
		EngineHost.RunFrames(3);
		return game;
	}

	static void Hud()
	{
		HUDSettings hud = New<HUDSettings>("HUD");
		hud.m_MainHUD = Child(hud, "MainHUD");
		hud.m_TreehouseUnlockedButton = Child(hud, "TreehouseUnlocked");
		hud.m_Pause = Child(hud, "Pause");
		hud.m_LeftGemAvailableImage = New<Image>("LeftGems", hud.transform);
		New<Text>("Count", hud.m_LeftGemAvailableImage.transform);
		hud.m_RightGemAvailableImage = New<Image>("RightGems", hud.transform);
		New<Text>("Count", hud.m_RightGemAvailableImage.transform);
		hud.m_LevelStartEnd = New<LevelStartEnd>("LevelStartEnd", hud.transform);
		hud.m_LevelStartEnd.m_Text = Enumerable.Range(0, 6).Select(i => New<Text>("Text" + i, hud.m_LevelStartEnd.transform)).ToArray();
		hud.m_WaveStart = New<WaveStartHUD>("WaveStart", hud.transform);
		hud.m_TreehouseUnlockMessage = New<UnlockMessage>("UnlockMessage", hud.transform);
		hud.m_TreehouseUnlockMessage.gameObject.AddComponent<Animator>();
		hud.m_TreehouseUnlockMessage.gameObject.SetActive(false);
	}

	static GauntletOverlay Overlay(TheGame game)
	{
		GauntletOverlay overlay = New<GauntletOverlay>("GauntletOverlay");
		overlay.m_camera = New<Camera>("GauntletCamera");
		overlay.m_camera.gameObject.SetActive(false);
		overlay.m_PauseButton = new GameObject("PauseButton");
		overlay.m_Reticule = Child(overlay, "Reticule");
		overlay.m_mesh = Child(overlay, "Mesh");
		overlay.m_MoveCurve = overlay.m_SpinCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		GauntletButtons buttons = New<GauntletButtons>("Buttons", overlay.transform);
		buttons.m_Plus = Child(buttons, "Plus");
		buttons.m_UnlockedTotal = Child(buttons, "Total");
		buttons.m_ResumeButton = Child(buttons, "Resume");
		buttons.m_BackButton = Child(buttons, "Back");
		buttons.m_TreehouseButton = New<Image>("Treehouse", buttons.transform);
		buttons.gameObject.AddComponent<RectTransform>();
		overlay.m_HUDbuttons = buttons.gameObject;
		buttons.gameObject.SetActive(false);
		return overlay;
	}

	static HeroControlScript Hero(Transform parent)
	{
		HeroControlScript hero = New<HeroControlScript>("Hero", parent);
		hero.gameObject.AddComponent<HeroShield>();
		hero.gameObject.AddComponent<ProjectileCombat.HeroProjectileCombat>();
		HeroWeaponSelector weapons = hero.gameObject.AddComponent<HeroWeaponSelector>();
		foreach (HeroAutoTargeting.WeaponSide side in new[] { HeroAutoTargeting.WeaponSide.Left, HeroAutoTargeting.WeaponSide.Right })
		{
			HeroAutoTargeting arm = hero.gameObject.AddComponent<HeroAutoTargeting>();
			arm.m_weaponSide = side;
			arm.m_weaponSelector = weapons;
		}
		hero.Hero = hero.GetComponent<Animator>().gameObject;
		return hero;
	}

	static analytics_events[] Sent()
	{
		analyticsSend.FlushStats();
		byte[] dump = SaveData.LoadByteArrayExplicitKey("AnalyticsDump");
		return Enumerable.Range(1, BitConverter.ToInt32(dump, 0)).Select(i => (analytics_events)BitConverter.ToInt32(dump, i * 4)).ToArray();
	}

	static GameObject Child(Component parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static T New<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}
}
