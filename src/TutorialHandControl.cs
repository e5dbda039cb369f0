/*
 * Loops a hand icon through a press-and-drag gesture, and can keep it over a catapult. A
 * StateMachine created in Start cycles START, GO_TO_END_POS and WAIT until Activate(false) returns
 * it to IDLE, and OnProcessStateAndPhase handles the INIT and PROGRESS phases of each state.
 * Activate needs Start to have created the state machine first.
 */
using UnityEngine;
using static DataViewer;
using static DataManager;

public class TutorialHandControl : BaseControl {

	private enum HandStates {
		IDLE = 0,
		START,
		GO_TO_END_POS,
		WAIT,
	}
	
	public Transform StartPos;
	public Transform EndPos;
	public float ScrollTime = 0.5f;
	public float WaitTime = 0.2f;
	public GameObject HandIcon;
	
	private StateMachine _stateMachine = null;
	
	private GameObject _catapultRef = null;
	
	// Use this for initialization
	protected override void Start () {
		_stateMachine = new StateMachine((int)HandStates.IDLE);
		_stateMachine.OnProcessStateAndPhase += OnProcessStateAndPhase;
		
		SetState(HandStates.IDLE);
	}
	
	override protected void OnDestroy() {
		base.OnDestroy();
		
		_stateMachine.OnProcessStateAndPhase -= OnProcessStateAndPhase;
	}
	
	// Update is called once per frame
	override protected void Update () {
		base.Update();
		
		_stateMachine.Update();
		
		// The catapult's game-camera position is projected through screen space into the GUI
		// camera's world each frame, so the hand stays over it.
		if(_catapultRef != null) {
			Vector2 objectScreenPos = Singleton.CameraManager.GameCamera.WorldToScreenPosition(new Vector2(_catapultRef.transform.position.x, _catapultRef.transform.position.y));
			Vector2 objectProjectedPos = Singleton.CameraManager.GUICamera.ScreenToWorldPosition(objectScreenPos);
			Usefull.SetWorldPosition(transform, new Vector3(objectProjectedPos.x, objectProjectedPos.y, 0.0f));		
		}
	}
	
	private void OnProcessStateAndPhase(StateMachine.StatePhaseDesc statePhaseDesc) {
		switch((HandStates)statePhaseDesc.state) {
		case HandStates.IDLE:
			if(statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT) {
				HandIcon.GetComponent<BaseControl>().Activate(false);
			}
			break;
		
		case HandStates.START:
			if(statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT) {
				HandIcon.transform.localPosition = StartPos.localPosition;
				HandIcon.GetComponent<BaseControl>().Activate(true);
			} else if(statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS) {
				// Holds the hand at StartPos for WaitTime before the drag begins.
				float positionT = Mathf.Clamp01(statePhaseDesc.timeInState / WaitTime);
				if(positionT >= 1.0f) {
					SetState(HandStates.GO_TO_END_POS);
				}
			}
			break;
		
		case HandStates.GO_TO_END_POS:
			if(statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT) {
				ChangeSpriteToClicked(true);
			} else if(statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS) {
				float positionT = Mathf.Clamp01(statePhaseDesc.timeInState / ScrollTime);
				// Moves linearly from StartPos to EndPos over ScrollTime, so with 0.5 s the hand
				// is halfway at 0.25 s. With the defaults one cycle lasts 0.2 + 0.5 + 0.2 = 0.9 s.
				HandIcon.transform.localPosition = Vector3.Lerp(StartPos.localPosition, EndPos.localPosition, positionT);
				if(positionT >= 1.0f) {
					SetState(HandStates.WAIT);
				}
			}
			break;
		case HandStates.WAIT:
			if(statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT) {
				ChangeSpriteToClicked(false);
				// Shows the released sprite and fades the icon over WaitTime; START then shows it
				// again at StartPos.
				HandIcon.GetComponent<BaseControl>().Hide(WaitTime);
			} else if(statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS) {
				float positionT = Mathf.Clamp01(statePhaseDesc.timeInState / WaitTime);
				if(positionT >= 1.0f) {
					SetState(HandStates.START);
				}
			}
			break;
		}
	}
	
	private void SetState(HandStates newState) {
		_stateMachine.ChangeState((int)newState);
	}
	
	public void Activate(bool active, GameObject catapultRef) {		
		_catapultRef = catapultRef;
		if(active) {
			SetState(HandStates.START);
		} else {
			SetState(HandStates.IDLE);
		}
	}
	
	private void ChangeSpriteToClicked(bool clicked) {		
		if(clicked) {
			// hand02 is shown during the drag and hand01 otherwise.
			Usefull.Sprite.ChangeSprite(HandIcon, "hand02", string.Empty);
		} else {
			Usefull.Sprite.ChangeSprite(HandIcon, "hand01", string.Empty);
		}
	}
}
