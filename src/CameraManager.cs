/*
 * Keeps scene cameras wired up across scene loads. It subscribes to ScenesManager's load event
 * when initialised. At the BEGIN phase of each load it re-finds the game and GUI cameras by object
 * name, then finds the scene's camera operator by name and initialises it with both cameras.
 */
using UnityEngine;

public class CameraManager : BaseSingletonObject
{
	public BaseCamera GameCamera;
	public BaseCamera GUICamera;
	
	public BattleCameraOperator 	BattleSceneCameraOperator;
	public MainMenuCameraOperator	MainMenuCameraOperator;
	public MapCameraOperator		MapCameraOperator;

	~CameraManager()
	{
	}
	
	protected override void InitInternal()
	{
		base.InitInternal();
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
	}
	
	protected override void DeinitInternal()
	{
		// Skipped when the singleton is no longer valid, since ScenesManager is reached through
		// it.
		if (Singleton.IsValid)
		{
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
		}
		
		base.DeinitInternal();
	}
	
	private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		if (phase == ScenesManager.LevelStatePhase.BEGIN)
		{
			RefreshCameraReferences();
			
			switch (sceneType)
			{
				case ScenesManager.ESceneType.SCENE_BATTLE:
					BattleSceneCameraOperator = GameObject.Find("battleSceneCameraOperator").GetComponent<BattleCameraOperator>();
					BattleSceneCameraOperator.Initialize(GameCamera, GUICamera);
					break;
				case ScenesManager.ESceneType.SCENE_MAIN:
				// Main, replay and scout scenes share the main menu operator.
				case ScenesManager.ESceneType.SCENE_REPLAY:
				case ScenesManager.ESceneType.SCENE_SCOUT:
					MainMenuCameraOperator = GameObject.Find("mainMenuSceneCameraOperator").GetComponent<MainMenuCameraOperator>();
					MainMenuCameraOperator.Initialize(GameCamera, GUICamera);
					break;
				case ScenesManager.ESceneType.SCENE_MAP:
					MapCameraOperator = GameObject.Find("mapSceneCameraOperator").GetComponent<MapCameraOperator>();
					MapCameraOperator.Initialize(GameCamera, GUICamera);
				break;
			}
		}
	}
	
	public void RefreshCameraReferences()
	{
		GameObject go = null;
		go = GameObject.Find("_GameCamera");
		
		// If an object is not found, the previous reference is kept.
		if (go != null)
		{
			GameCamera = go.GetComponent<BaseCamera>();
		}
		
		go = GameObject.Find("_GUICamera");
		
		if (go != null)
		{
			GUICamera = go.GetComponent<BaseCamera>();
		}
	}
}
