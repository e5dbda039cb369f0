/*
 * Holds a one-time request to show the promoted popup and shows it when the main or map scene
 * reaches its END load phase. A caller stores the promotion type through
 * ShowPromotedPopupdWhenPossible. Start subscribes OnSceneLoad to the scenes manager, which shows
 * the popup and resets the stored type.
 */
using UnityEngine;
using static Usefull;

public class SharedSceneContainer : MonoBehaviour 
{
    public MaterialContainer materialContainer;

	#region localVariables
	private PromotedPopup.PromotionType _promotedPopupType = PromotedPopup.PromotionType.NOT_SET;
	#endregion
	#region private methods
	private void Start()
	{
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
	}

	private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		if(sceneType == ScenesManager.ESceneType.SCENE_MAIN || sceneType == ScenesManager.ESceneType.SCENE_MAP)
		{
			if(phase == ScenesManager.LevelStatePhase.END && _promotedPopupType != PromotedPopup.PromotionType.NOT_SET)
			{
				ShortCalls.ShowPopup(
					PopupManager.EPopupType.PROMOTED_POPUP, 
					new PromotedPopup.PromotedPopupParams(_promotedPopupType, 0.2f), false);
				// Resetting to NOT_SET stops the same popup from showing again on the next
				// qualifying scene load.
				_promotedPopupType = PromotedPopup.PromotionType.NOT_SET;
			}
		}
	}
	#endregion 
	
	void Update()
	{
		if (UnityEngine.Input.GetKeyUp(KeyCode.F9))
		{
		}
		
		if (UnityEngine.Input.GetKeyUp(KeyCode.F10))
		{
		}
	}

	public void ShowPromotedPopupdWhenPossible(PromotedPopup.PromotionType type)
	{
		_promotedPopupType = type;
	}
}
