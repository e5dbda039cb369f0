/*
 * Marks a UI control that the tutorial can single out. It records the control's type and active
 * flag, raises its render priority to match a target object and later restores it, and greys out a
 * shop button's info button during the tutorial. ActiveTutorialControl is cleared whenever the
 * attached BaseControl finishes hiding.
 */
using UnityEngine;

public class TutorialControl : MonoBehaviour {
	public TutorialManager.ETutorialControlType tutorialControlType;
	/// <summary>
	/// Saved by SetGlobalRenderPriorityOffsetToObject and written back by
	/// RestoreDefaultRenderPriorityOffset, so the former must run first.
	/// </summary>
	[HideInInspector] public int defaultRenderPriority;
	
	private ComponentRenderPriorityOffset renderPriorityOffset;
	
	public bool ActiveTutorialControl;
	
	public float arrowOffset = 250f;

	public void Start() {
		GetComponent<BaseControl>().OnHideCompleteEvent += OnHideCompleteEvent;
	}
	
	public void OnDestroy() {
		// Unsubscribes only if the BaseControl is still present.
		if(GetComponent<BaseControl>() != null) {
			GetComponent<BaseControl>().OnHideCompleteEvent -= OnHideCompleteEvent;
		}
	}

	private void OnHideCompleteEvent() {
		ActiveTutorialControl = false;
	}
	
	public void SetGlobalRenderPriorityOffsetToObject(GameObject targetRenderPriotityObject) {
		renderPriorityOffset = GetComponent<ComponentRenderPriorityOffset>();
		if(renderPriorityOffset != null) {
			defaultRenderPriority = GetComponent<ComponentRenderPriorityOffset>().offset;
			int requiredPriority = Singleton.DataViewer.RenderPriorityData.GetGlobalOffestInLayer(targetRenderPriotityObject);
		
			renderPriorityOffset.SetGlobalRenderPriorityOffset(requiredPriority);
		}
	}
	
	public void PrepareForTutorialState() {
		ShopRoomButton shopRoomButton = GetComponent<ShopRoomButton>();
		if(shopRoomButton != null) {
			shopRoomButton.infoButton.GetComponent<BaseControl>().SetGrayedOut(true);
		}	
	}
	
	public void RestoreDefaultRenderPriorityOffset() {
		renderPriorityOffset = GetComponent<ComponentRenderPriorityOffset>();
		// Unity's bool conversion treats a missing or destroyed component as false.
		if(renderPriorityOffset) {
			renderPriorityOffset.offset = defaultRenderPriority;
			renderPriorityOffset.SetRenderQueueValue();
		}
	}
	
	public void RestoreDefaultState() {
		ShopRoomButton shopRoomButton = GetComponent<ShopRoomButton>();
		if(shopRoomButton != null) {
			shopRoomButton.infoButton.GetComponent<BaseControl>().SetGrayedOut(false);
		}
	}
}
