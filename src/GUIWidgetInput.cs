/*
 * Turns the CameraSelector's selection and drag events into press, click and drag callbacks for
 * this one object. Awake subscribes to the selector. Each handler drops events for other or
 * inactive objects, maps the selector state to a PressDesc or DragDesc state, and fills one reused
 * descriptor before calling onPress or onDragDrop. Update re-sends a STILL_PRESSED press each
 * frame while the last press state is not RELEASE; OnDisable ends the press and OnDestroy
 * unsubscribes.
 */
using UnityEngine;

public class GUIWidgetInput: MonoBehaviour
{
	public void Awake()
	{
		_pressDesc = new PressDesc();
		_dragDropDesc = new DragDesc();
		
		Singleton.InputHandler.CameraSelector.OnObjectSelected += OnControlSelected;
		Singleton.InputHandler.CameraSelector.OnDragDrop += OnDragDrop;
	}

    public void Update()
    {
        // it will insert a STILL_PRESSED event
        if(_pressDesc != null && _pressDesc.pressState != PressDesc.PressState.RELEASE)
            OnPress(PressDesc.PressState.STILL_PRESSED, _pressDesc.v3PositionScreen, _pressDesc.v3PositionWorld);
    }
	
	void OnDestroy()
	{
        if (Singleton.IsValid)
        {
            if (Singleton.InputHandler.CameraSelector != null)
            {
                Singleton.InputHandler.CameraSelector.OnObjectSelected -= OnControlSelected;
                Singleton.InputHandler.CameraSelector.OnDragDrop -= OnDragDrop;
            }
        }
	}
	
	void OnDisable()
	{
		// Sends RELEASE whatever the current state, so listeners are not left holding a press once
		// Update stops running.
		if (Singleton.IsValid)
			OnPress(PressDesc.PressState.RELEASE, _pressDesc.v3PositionScreen, _pressDesc.v3PositionWorld);
	}
	
	//
	// for InputHandler
	//
	
	public delegate void OnPressDelegate(PressDesc pressDesc);
	public OnPressDelegate onPress = null;
	
	public delegate void OnClickDelegate(GameObject go);
	public OnClickDelegate onClick = null;
	
	public delegate void OnDragDropDelegate(DragDesc dragDesc);
	public OnDragDropDelegate onDragDrop = null;
	
	public bool gestureCollider = false;
	public bool blockGestures = false;
	public bool cancelOnSlide = false;
	
	/// <summary>
	/// The same instance is passed to every onPress call and overwritten each time, so a listener
	/// that needs to keep the values must copy them.
	/// </summary>
	private PressDesc _pressDesc = null;
	private DragDesc _dragDropDesc = null;
	
	//
	// Input Select Delegates
	//
	
	private void OnControlSelected(CameraSelector.SelectedDesc selectDesc)
	{
		if (gameObject == null)
			return;
		
		if (!gameObject.activeSelf)
			return;
		
		if (selectDesc.gameObject != gameObject)
			return;
		
		switch (selectDesc.state) 
		{
		case CameraSelector.SelectedDesc.State.PRESSED:
			// A repeated PRESSED while already pressed is ignored, so listeners see one PRESS
			// followed by STILL_PRESSED frames.
			if (_pressDesc.pressState == PressDesc.PressState.RELEASE)
				OnPress(PressDesc.PressState.PRESS, selectDesc.v3TapPositionScreen, selectDesc.v3TapPositionWorld);
			break;
		// Focus loss and cancel end the press without a click. Only RELEASED calls OnClick, and it
		// does so after the RELEASE.
		case CameraSelector.SelectedDesc.State.FOCUS_LOST:
			OnPress(PressDesc.PressState.RELEASE, selectDesc.v3TapPositionScreen, selectDesc.v3TapPositionWorld);
			break;
		case CameraSelector.SelectedDesc.State.CANCELED:
			OnPress(PressDesc.PressState.RELEASE, selectDesc.v3TapPositionScreen, selectDesc.v3TapPositionWorld);			
			break;
		case CameraSelector.SelectedDesc.State.RELEASED:
			OnPress(PressDesc.PressState.RELEASE, selectDesc.v3TapPositionScreen, selectDesc.v3TapPositionWorld);
			OnClick();
			break;
		default:
			break;
		}
   }
	
	private void OnDragDrop(CameraSelector.DragDropDesc dragDropDesc)
	{
		if (!gameObject.activeSelf)
			return;
		
		if (dragDropDesc.dragObject != gameObject)
			return;
		
		// Each selector state maps to one DragState, with START becoming DRAG_START and CANCEL
		// becoming DRAG_CANCEL. The positions are forwarded unchanged.
		switch (dragDropDesc.state) 
		{
		case CameraSelector.DragDropDesc.State.START:
			OnDragDrop(DragDesc.DragState.DRAG_START, dragDropDesc.screenPosition, dragDropDesc.dragPositionWorld, dragDropDesc.dragDeltaPositionWorld, dragDropDesc.objectDragPointPositionWithOffset);
			break;
		case CameraSelector.DragDropDesc.State.DRAG:
			OnDragDrop(DragDesc.DragState.DRAG, dragDropDesc.screenPosition, dragDropDesc.dragPositionWorld, dragDropDesc.dragDeltaPositionWorld, dragDropDesc.objectDragPointPositionWithOffset);
			break;
		case CameraSelector.DragDropDesc.State.DROP:
			OnDragDrop(DragDesc.DragState.DROP, dragDropDesc.screenPosition, dragDropDesc.dragPositionWorld, dragDropDesc.dragDeltaPositionWorld, dragDropDesc.objectDragPointPositionWithOffset);
			break;
		case CameraSelector.DragDropDesc.State.CANCEL:
			OnDragDrop(DragDesc.DragState.DRAG_CANCEL, dragDropDesc.screenPosition, dragDropDesc.dragPositionWorld, dragDropDesc.dragDeltaPositionWorld, dragDropDesc.objectDragPointPositionWithOffset);
			break;
		default:
			break;
		}
	}
	
	//
	// Press
	//
	public class PressDesc
	{
		public enum PressState
		{
			PRESS,
			STILL_PRESSED,
			RELEASE
		}
		
		public GameObject		go = null;
		public PressState		pressState = PressState.RELEASE;
		public Vector3			v3PositionScreen = Vector3.zero;
		public Vector3			v3PositionWorld = Vector3.zero;
	}
	
	/// <summary>
	/// Positions come from the caller. Update passes the stored ones back, so STILL_PRESSED repeats
	/// the last known position.
	/// </summary>
	private void OnPress(PressDesc.PressState state, Vector3 v3ScreenPos, Vector3 v3WorldPos)
	{
		if (onPress != null)
		{
			_pressDesc.go = gameObject;
			_pressDesc.pressState = state;
			_pressDesc.v3PositionScreen = v3ScreenPos;
			_pressDesc.v3PositionWorld = v3WorldPos;
			onPress(_pressDesc);
		}
	}
	
	//
	// Click
	//
	
	public void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}

	
	//
	// Drag and Drop
	//
	
	public class DragDesc
	{
		public enum DragState
		{
			DRAG_START,
			DRAG,
			DROP,
			DRAG_CANCEL
		}
		
		public GameObject		go = null;
		public DragState		dragState = DragState.DRAG_START;
		public Vector3			v3PositionScreen = Vector3.zero;
		public Vector3			v3PositionWorld = Vector3.zero;
		public Vector3			v3DragDeltaWorld = Vector3.zero;
		public Vector3			v3ObjectDragPointPositionWithOffset = Vector3.zero;
	}
	
	private void OnDragDrop(DragDesc.DragState state, Vector3 v3ScreenPos, Vector3 v3WorldPos, Vector3 v3WorldDelta, Vector3 v3DragPointWithOffset)
	{
		if (onDragDrop != null)
		{
			// Like _pressDesc, this single instance is overwritten on every call.
			_dragDropDesc.go = gameObject;
			_dragDropDesc.dragState = state;
			_dragDropDesc.v3PositionScreen = v3ScreenPos;
			_dragDropDesc.v3PositionWorld = v3WorldPos;
			_dragDropDesc.v3DragDeltaWorld = v3WorldDelta;
			_dragDropDesc.v3ObjectDragPointPositionWithOffset = v3DragPointWithOffset;
			onDragDrop(_dragDropDesc);
		}
	}
}
