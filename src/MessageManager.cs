/*
 * Keeps a stack of on-screen text messages under this object and registers itself as
 * Singleton.GuiManager.Messages. AddMessage shifts the existing messages up and appends a new one,
 * RemoveMessageFromList drops one from both the list and the control container, and closing a
 * scene hides and removes them all.
 */
using UnityEngine;
using static ScenesManager;
using System.Collections.Generic;

public class MessageManager : MonoBehaviour {
	
	public List<MessageTextControl> allMessages;
	
	public GameObject MessagePrefab;

	void Start(){
		Singleton.ScenesManager.OnSceneClose += OnSceneClose;
		Singleton.GuiManager.Messages = this;
		allMessages = new List<MessageTextControl>();
	}
	
	private void OnSceneClose(ESceneType sceneType, LevelStatePhase phase) {		
		// Walks backward because each step removes the current entry from the list.
		for (int i = allMessages.Count; i > 0; i--) {
			allMessages[i-1].HideAndDeleteTextMessage();
			RemoveMessageFromList(allMessages[i-1]);
		}
	}
	
	public MessageTextControl AddMessage(string txt, Color color, bool timerHiding = true){
		
		// Older messages move up first, so the new one appears at the prefab's spot with the stack
		// above it.
		if(allMessages.Count >= 1){
			for (int i = allMessages.Count; i > 0; i--) {
				allMessages[i-1].MoveUp ();
			}
		}
		
		GameObject msg = (GameObject)Instantiate (MessagePrefab);
		msg.transform.parent = this.transform;
		
		BaseControlContainer.StaticAddControlToParent(msg.GetComponent<BaseControl>());
		
		// Setting transform.parent keeps world scale, which can change local scale, so it is reset
		// to 1.
		msg.transform.localScale = new Vector3 (1f, 1f, 1f);
		MessageTextControl messageControl = msg.GetComponent<MessageTextControl>();
		
		messageControl.SetMessageText(txt, color, timerHiding);
		
		allMessages.Add (messageControl);
		return messageControl;
	}
	
	public void RemoveMessageFromList(MessageTextControl msg){
		allMessages.Remove (msg);
		gameObject.GetComponent<BaseControlContainer>().RemoveControl(msg.gameObject.GetComponent<BaseControl>());
	}
}
