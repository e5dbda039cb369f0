using UnityEngine;

/// <summary>
/// This script handles container of clouds in map view (script should be assigned to "CloudsOnMap" game object).
/// </summary>
public class CloudContainer : BaseControlContainer
{
	/// <summary>
	/// Every entry is initialised when a scene load reaches PROGRESS, so the array must hold no
	/// nulls.
	/// </summary>
	public MapCloud[] clouds; 
	public float leftOffset;
	public float TopOffset;
	public int columnsCount;

	#region Core BaseControl implementation

	protected override void Start ()
	{
		base.Start();
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
	}

	protected override void OnDestroy()
	{
		// Skips unsubscribing when the singleton has already been torn down, such as on
		// application quit.
		if (Singleton.IsValid) {
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
		}

		base.OnDestroy();
	}

	private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		if (phase == ScenesManager.LevelStatePhase.PROGRESS) {
			foreach (MapCloud cloud in clouds) {
				cloud.InitCloud ();
			}
		}
	}

	protected override void Update()
	{
		base.Update();
	}

	#endregion
}
