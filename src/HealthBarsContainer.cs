/*
 * Creates health bars on demand. Once a scene load reports its END phase, the container subscribes
 * to health bar events. For a target that has no bar yet, it instantiates HealthBarPrefab under
 * itself and initializes it. A removal event, with both HP values 0, only drops the target's entry
 * from the list; the bar tears itself down from the same event.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class controls all Health bars that are following units in scene.
/// </summary>
public class HealthBarsContainer : MonoBehaviour {
	
	public GameObject HealthBarPrefab;
	
	private List<GameObject> HealthBarObjects;

	#region Core MonoBehaviour implementation	
	private void Start () {
		
		HealthBarObjects = new List<GameObject>();
		
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
	}
	
	private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		switch(phase)
		{
			case (ScenesManager.LevelStatePhase.BEGIN):
			break;
			case (ScenesManager.LevelStatePhase.PROGRESS):
			break;
			case (ScenesManager.LevelStatePhase.END):
				// The subscription waits for the END phase, so events before it create no bars.
				Singleton.SiEventManager.RegisterEventHandler<BattleManager.HealthBarEvent>(BattleManager_OnHealthBarEvent);
			break;
		}
	}
	
	private void OnDestroy()
	{
		if( Singleton.IsValid )
		{
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
			Singleton.SiEventManager.UnregisterEventHandler<BattleManager.HealthBarEvent>(BattleManager_OnHealthBarEvent);
		}
	}
	
	#endregion

	#region Internal methods
	private void BattleManager_OnHealthBarEvent (BattleManager.HealthBarEvent evt)
	{
		if(evt.currHp == 0 && evt.maxHp == 0)
		{
			foreach(GameObject obj in HealthBarObjects){
				if(obj.GetComponent<HealthBar>().GetTarget() == evt.HealthBarTarget)
				{
					// Breaking right after Remove ends the foreach before the modified list is
					// enumerated again.
					HealthBarObjects.Remove(obj);
					break;
				}
			}	
		}
		else
		{
			foreach(GameObject healthBarObj in HealthBarObjects)
			{
				if(healthBarObj.GetComponent<HealthBar>().GetTarget() == evt.HealthBarTarget)
				{
					// There is one bar per target, and an existing bar handles updates itself.
					return;
				}
			}
			
			RequireNewHealthBar(evt.currHp,evt.maxHp,evt.HealthBarTarget);
		}
	}
	
	private void RequireNewHealthBar(float curr, float max, GameObject obj)
	{
		GameObject newHealthBarObject = Instantiate(HealthBarPrefab) as GameObject;
		HealthBarObjects.Add(newHealthBarObject);
		// The new bar is parented to this container before Init, which then attaches the progress
		// bar and follows the target.
		newHealthBarObject.transform.parent = transform;
		newHealthBarObject.transform.position = obj.transform.position;
		newHealthBarObject.GetComponent<HealthBar>().Init(obj,curr,max);
	}
	#endregion
}
