/*
 * Extends the base level start by initialising and pre-heating the bad guy pool, then unloading
 * unused assets.
 */
using UnityEngine;

public class BossRailLevel : LevelBase 
{

	
	protected override void OnStart()
	{
		base.OnStart();
		
		Singleton<BadGuyPool>.Instance.Initialise();
		Singleton<BadGuyPool>.Instance.PreHeat();
		
		Resources.UnloadUnusedAssets();
	}
}
