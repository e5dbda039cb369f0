/*
 * A single floating message: it sets its text and color, can hide itself after three seconds,
 * glides up one unit per MoveUp, and once hidden removes itself from the manager and destroys its
 * object.
 */
using UnityEngine;

public class MessageTextControl : MonoBehaviour {
	
	
	public GameObject TextLabel;

	private Vector3 target;
	private bool move = false;
	
	private static float _hideAfterSeconds = 3.0f;
	
	public void SetMessageText(string txt, Color mainTextColor, bool timerHiding)
	{
		TextLabel.GetComponent<BaseGraphicControl>().SetColor(mainTextColor, true, true, false);
		TextLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(txt, true);

		// The move target starts at the world position, as MoveUp and Update work in world space.
		target = this.transform.position;
		
		if (timerHiding) {
			Invoke ("HideAndDeleteTextMessage", _hideAfterSeconds);	
		}
	}
	
	void Start () {
		
	}
	
	void Update () {
		if(move){
			// Moves at most 0.1 world units per frame, so one MoveUp of 1 unit takes about ten
			// frames.
			this.transform.position = Vector3.MoveTowards (this.transform.position, target, 0.1f );
			if(this.transform.position.y == target.y){
				move = false;
			}
		}
	}
	
	public void HideAndDeleteTextMessage(){
		GetComponent<BaseControl>().Hide(0.2f);
		// When the hide finishes, DeleteMessage runs and unsubscribes itself.
		gameObject.GetComponent<BaseControl>().OnHideCompleteEvent += DeleteMessage;
	}
	
	public void DeleteMessage(){
		gameObject.GetComponent<BaseControl>().OnHideCompleteEvent -= DeleteMessage;
		Singleton.GuiManager.Messages.RemoveMessageFromList (gameObject.GetComponent<MessageTextControl>());
		Destroy(this.gameObject);
	}
	
	public void MoveUp(){
		// Adds to the previous target rather than to the current position, so two MoveUp calls
		// during one glide stack up to two units.
		target = new Vector3 (this.transform.position.x, target.y+1f, this.transform.position.z);
		move = true;
	}
}
