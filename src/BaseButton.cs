/*
 * Turns GUIWidgetInput press and click callbacks into button behaviour. Start subscribes two
 * handlers to the GUIWidgetInput on the same GameObject, if there is one, and OnDestroy removes
 * them. A press or click is dropped while IsEnabled() is false. Otherwise it first sends a
 * SendMessage, then the _bGrayOuted flag routes it to either the normal or the greyed-out event
 * and virtual hook. Subclasses override the empty Internal hooks, while outside listeners use the
 * four events. Each event starts with an empty delegate, so it can be invoked without a null
 * check.
 */
using UnityEngine;

public class BaseButton : BaseControlContainer
{

	///////////////////////////////
	//
	// PUBLIC ATTRIBUTES
	//
	///////////////////////////////

	public Object pressButtonSFX;
	
	///////////////////////////////
	//
	// DELEGATES
	//
	///////////////////////////////
	
	public delegate void BaseButtonClickAction(GameObject go);
	public delegate void BaseButtonGreyedOutClickAction(GameObject go);
	public delegate void BaseButtonGreyedOutPressAction(GUIWidgetInput.PressDesc pressDesc);
	public delegate void BaseButtonPressAction(GUIWidgetInput.PressDesc pressDesc);
	
	///////////////////////////////
	//
	// EVENTS
	//
	///////////////////////////////
	
	public event BaseButtonClickAction OnClickAction = new BaseButtonClickAction(delegate{});
	public event BaseButtonGreyedOutClickAction OnGreyedOutClickAction = new BaseButtonGreyedOutClickAction(delegate{});
	public event BaseButtonPressAction OnPressAction = new BaseButtonPressAction(delegate{});
	public event BaseButtonGreyedOutPressAction OnGreyedOutPressAction = new BaseButtonGreyedOutPressAction(delegate{});
	
	///////////////////////////////
	//
	// PUBLIC METHODS
	//
	///////////////////////////////

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
		
		GUIWidgetInput guiWidgetInput = gameObject.GetComponent<GUIWidgetInput>();
		// A button without a GUIWidgetInput gets no input at all, because nothing is subscribed.
		if(guiWidgetInput != null)
		{
			guiWidgetInput.onPress += OnBaseButtonPress;
			guiWidgetInput.onClick += OnBaseButtonClick;
		}
	}

	protected override void OnDestroy()
	{
		GUIWidgetInput guiWidgetInput = gameObject.GetComponent<GUIWidgetInput>();
		// Removes the same handlers Start added, so the input component keeps no callback into the
		// destroyed button.
		if(guiWidgetInput != null)
		{
			guiWidgetInput.onPress -= OnBaseButtonPress;
			guiWidgetInput.onClick -= OnBaseButtonClick;
		}
		
		base.OnDestroy();
	}

	protected override void EnableInternal(bool bEnable)
	{
		base.EnableInternal(bEnable);
	}

	protected override void ShowInternal(float fadingTime)
	{
		base.ShowInternal(fadingTime);
	}

	protected override void HideInternal(float fadingTime)
	{
		base.HideInternal(fadingTime);
		
		// Hiding also sends the release message, so receivers that handled a press hear a release
		// even when the pointer never lifts on a visible button.
		gameObject.SendMessage("onButtonReleaseAction", gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	protected override void OnShowCompleted()
	{
		base.OnShowCompleted();
	}

	protected override void OnHideCompleted()
	{
		base.OnHideCompleted();
	}
	
	public override void OnGrayedOut(bool bGrayOut)
	{
		base.OnGrayedOut(bGrayOut);
	}
	
	private void OnBaseButtonPress(GUIWidgetInput.PressDesc pressDesc)
	{
		if(IsEnabled() == false)
			return;
		
		// Press states other than PRESS and RELEASE send no message, but they still reach the
		// press hooks and events below.
		if(pressDesc.pressState == GUIWidgetInput.PressDesc.PressState.PRESS)
		{
			gameObject.SendMessage("onButtonPressAction", gameObject, SendMessageOptions.DontRequireReceiver);
		}else if(pressDesc.pressState == GUIWidgetInput.PressDesc.PressState.RELEASE)
		{
			gameObject.SendMessage("onButtonReleaseAction", gameObject, SendMessageOptions.DontRequireReceiver);
		}
		
		
		
		// Grey-out only chooses which path runs next; the message above is sent in both cases.
		if(_bGrayOuted == false)
		{	
			// The sound plays only on PRESS, not on RELEASE. A missing pressButtonSFX logs a
			// warning instead of failing, and the press is still handled.
			if (pressDesc.pressState == GUIWidgetInput.PressDesc.PressState.PRESS) 
			{
				if (pressButtonSFX != null) {
					SoundManager.PlaySFX( pressButtonSFX.name, false );
				} else {
					DebugUtils.LogWarning("Button " + transform.name + " has no pressButtonSFX attached!");
				}
			}
			
			// For presses the subclass hook runs before the outside listeners.
			PressActionInternal(pressDesc);
			OnPressAction(pressDesc);
		}
		else
		{
			GreyedOutPressActionInternal(pressDesc);
			OnGreyedOutPressAction(pressDesc);
		}
	}

	private void OnBaseButtonClick(GameObject go)
	{
		if(IsEnabled() == false)
			return;
		
	    
		// The message goes to the object that GUIWidgetInput passes in, and it is sent even when
		// the button is greyed out.
		go.SendMessage("onButtonClickAction", go, SendMessageOptions.DontRequireReceiver);
		
		if(_bGrayOuted == false)
		{
			// For clicks the outside listeners run before the subclass hook, the reverse of the
			// press order.
			OnClickAction(go);
			ClickActionInternal();
		}
		else
		{
			OnGreyedOutClickAction(go);
			GreyedOutClickActionInternal();
		}
	}

	///////////////////////////////
	//
	// PROTECTED METHODS
	//
	///////////////////////////////
	
	protected virtual void PressActionInternal(GUIWidgetInput.PressDesc pressDesc)
	{
	}
	
	protected virtual void GreyedOutPressActionInternal(GUIWidgetInput.PressDesc pressDesc)
	{
	}
	
	protected virtual void ClickActionInternal()
	{
	}
	
	protected virtual void GreyedOutClickActionInternal()
	{
	}
}
