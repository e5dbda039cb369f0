/*
 * Shows a modal message window whose text, type and buttons come either from the caller
 * (MESSAGE_CUSTOM) or from per-message lookups in Singleton.DataViewer.MessagePopupDescription and
 * Singleton.TextManager. ShowWindow casts its params to MessageParams and forwards them to
 * ShowWindowInternal. That method stores the current message, fills and positions the labels, and
 * calls RefreshWindowState to choose which buttons appear. A click on buttonOk or buttonCancel
 * records a bool and hides the window. HideInternal then raises OnYesNoChoosen with that bool, so
 * any hide that runs through HideInternal reports an answer, false unless OK was pressed.
 */
using UnityEngine;

public class MessagePopup : BasePopup
{
	public delegate void YesNoChoosen(bool answer);
	/// <summary>
	/// Starts with an empty handler, so HideInternal can raise the event without a null check even
	/// when nobody has subscribed.
	/// </summary>
	public event YesNoChoosen OnYesNoChoosen = delegate(bool answer) {};
	
	/// <summary>
	/// Values are numbered implicitly from MESSAGE_CUSTOM = 0, so inserting an entry shifts the
	/// integer value of every later one. __MESSAGES_COUNT is not a real message; Start uses it to
	/// mean that nothing has been shown yet.
	/// </summary>
	public enum EMenuMassage 
	{
		MESSAGE_CUSTOM	= 0,
		
		MESSAGE_CANNOT_COMMENT_UNPUBLISHED_LEVEL,
		MESSAGE_TRY_CREATE_AFTER_PLAY,
		MESSAGE_MUST_BE_ONLINE_TO_PLAY,
	
		MESSAGE_PUBLISH_SUCCESS,
		MESSAGE_PUBLISH_FAILED,
		MESSAGE_LEVEL_DATA_CORRUPTED,
		MESSAGE_LEVEL_DATA_DOWNLOAD_ERROR,
		MESSAGE_INTERNET_REQUIRED,

		MESSAGE_UNPUBLISH_SUCCESS,
		MESSAGE_UNPUBLISH_FAILED,

		MESSAGE_SHARE_SUCCESS,
		MESSAGE_SHARE_FAILED,

		MESSAGE_SHAREAPP_SUCCESS,
		MESSAGE_SHAREAPP_FAILED,

		MESSAGE_CONFIRM_DELETE_LEVEL,	
		MESSAGE_CONFIRM_DELETE_COMMENT, 	
		MESSAGE_DO_YOU_WANT_TO_PERFORM_FIRST_PUBLISH, 	
		
		MESSAGE_PUBLISH_TO_ADD_COMMENT,
		
		MESSAGE_BAD_LANGUAGE,
		MESSAGE_DO_YOU_WANT_TO_PERFORM_REPUBLISH_FROM_LEVEL,

		MESSAGE_UPDATE_REQUIRED,
		MESSAGE_SERVER_MAINTENCE,

		MESSAGE_DELETE_LEVEL_FAILED,

		MESSAGE_USER_EXISTS_ERROR,

		MESSAGE_VALIDATION_ERROR,

		MESSAGE_RATE_APP,
		MESSAGE_PUBLISHING_EMPTY_LEVEL,

		MESSAGE_PUBLISHING_UNNAMED_LEVEL,

		MESSAGE_ENERGY_FULL,

		MESSAGE_IN_APP_PURCHASE_SUCCSEED,
		MESSAGE_IN_APP_PURCHASE_FAILED,
		MESSAGE_LOGIN_FAILED_AUTHORIZATION,
		MESSAGE_SERVER_BUSY,
		MESSAGE_LOGIN_EMPTY_FIELD,
		MESSAGE_PASSWORD_EMPTY_FIELD,
		MESSAGE_RE_PASSWORD_EMPTY_FIELD,
		MESSAGE_LOGIN_TO_SHORT,
		MESSAGE_PASSWORD_TO_SHORT,
		MESSAGE_PASSWORD_MISSMATCH,
		MESSAGE_LOGIN_CLEAR_CREDENCIALS,
		MESSAGE_PASSWORD_CONTAINS_SPACES,
		MESSAGE_RE_PASSWORD_CONTAINS_SPACES,
		MESSAGE_LOGIN_CONTAINS_SPACES,
		MESSAGE_EMAIL_IS_NOT_VALID,
		MESSAGE_LOGIN_FAILED_TOO_MANY_TIMES,
		
		MESSAGE_AUTO_PROFILE_PULL_ERROR,

		MESSAGE_GAMECENTER_ACTIVATE,

		MESSAGE_HACK,
		MESSAGE_BAN,

		MESSAGE_SENDING_CORRUPTED_LEVEL_DATA,
		MESSAGE_LEVELS_OF_DIFFERENT_USER_PRESENT,
		MESSAGE_CORRUPTED_LEVELS_DELETED,

		MESSAGE_CONFIGURE_IMESSAGE,
		
		MESSAGE_STORE_AUTORIZE_ERROR,
		MESSAGE_STORE_AUTORIZE_ERROR_LOCAL,
		MESSAGE_STORE_AUTORIZE_ERROR_TRANSACTION,
		MESSAGE_STORE_AUTORIZE_ERROR_RECEIPT,
		
		MESSAGE_WRONG_PROMO_CODE,
		
		MESSAGE_VIDEO_AD_NOT_AVAILABLE,

		MESSAGE_USER_BLOCKED_CANNOT_COMMENT,
		MESSAGE_LOGIN_STARTS_WITH_NON_LETTER,

		MESSAGE_FACEBOOK_INTEGRATION_ERROR,
		MESSAGE_FACEBOOK_AUTHORIZATION_SILENT_ERROR,

		MESSAGE_WRONG_PASSCODE,
		MESSAGE_PASSCODE_INCONSISTENT,
		MESSAGE_FACEBOOK_INVITE_SUCCESS,

		MESSAGE_REPUBLISH_WILL_CLEAR_HIGHSCORES,
		MESSAGE_PROMOTE_LEVEL_IN_EDITORS_PICK,
		MESSAGE_LOGIN_MAY_CONTAIN_LETTERS_AND_NUMBERS_ONLY,

		MESSAGE_RESTORE_INAPPS_FAILED,

		MESSAGE_AUTOSYNC_UPDATE_TO_SYNCHRONIZE,

		MESSAGE_REPORT_EMPTY_FORM,
		MESSAGE_USERNAME_TOO_LONG,
		MESSAGE_UNPUBLISH_WILL_REMOVE_PROMOTION,
		MESSAGE_THANK_YOU_FOR_REPORT,
		MESSAGE_LEVEL_PROMO_PAID_BUT_FAILED,
		MESSAGE_LEVEL_PROMO_FREE_BUT_FAILED,
		
		MESSAGE_YOUR_GAME_WORKS,
		MESSAGE_LOGIN_SECOND_CHARACTER_MUST_BE_DIGIT_CHAR_OR_UNDERSCORE,
		MESSAGE_LOGIN_TWO_DOTS_NEXT_TO_EACH_OTHER,

		MESSAGE_HIGHSCORE_BEAT_PUBLISH_QUESTION,

		MESSAGE_FACEBOOK_REQUIRES_USERNAME,
		MESSAGE_FACEBOOK_PERMISSION_DENIED_ERROR,

		MESSAGE_QUESTS_CONNECTION_ERROR,
		
		MESSAGE_RETRY_INAPP_PURCHASE_QUESTION,

		MESSAGE_ADS_REMOVED_INFO,
		
		MESSAGE_LEAVE_LEVEL_CREATION,
		MESSAGE_SEND_EMAIL_TO_SUPPORT,

		MESSAGE_LEAVE_CREATION_WITHOUT_SAVE,

		MESSAGE_DELETE_ITEM_PERMANENTLY,
		
		__MESSAGES_COUNT	
	}

	/// <summary>
	/// __MESSAGE_TYPE_COUNT is the default type in MessageParams. It matches no case in
	/// RefreshWindowState, so a custom message left at that default keeps whatever buttons the
	/// previous show set up.
	/// </summary>
	public enum EMessegeType
	{
		MESSAGE_NULL,
		MESSAGE_QUESTION,
		MESSAGE_INFO,
		MESSAGE_ERROR,
	
		__MESSAGE_TYPE_COUNT
	}
	

	public GameObject titleLabel;
	public GameObject messageLabel;
	public GameObject buttonOK;
	public GameObject buttonCancel;

	/// <summary>
	/// Created lazily by ShowCheckBox on its first call, together with checkboxText.
	/// </summary>
	private GameObject checkboxContainer;
	/// <summary>
	/// Holds the prefab until the first ShowCheckBox, which replaces it with the instantiated copy
	/// placed inside checkboxContainer.
	/// </summary>
	public GameObject checkbox;

	private GameObject checkboxText;

	private EMenuMassage _currentMessage;	
	private EMessegeType  _currentMessageType;
	private string _currentCustomTitle;
	private string _currentCustomMessage;

	/// <summary>
	/// Reset to false on every show and set to true only by the OK button, so any other way of
	/// closing reports false to OnYesNoChoosen.
	/// </summary>
	protected bool _blWindowCloseResult;

	public GameObject leftButtonNode;
	public GameObject rightButtonNode;

	public class MessageParams : BasePopup.PopupParams
	{
		public EMenuMassage 		eMessage;
		public EMessegeType 		eMessageType;
		public string 				sCustomTitle;
		public string 				sCustomMessage;
		public bool					bSelfHideEnable;

		/// <summary>
		/// messageType, customTitle and customMessage are used only when message is MESSAGE_CUSTOM.
		/// For every other message, ShowWindowInternal replaces them with values looked up from the
		/// message id.
		/// </summary>
		public MessageParams(	EMenuMassage 	message,
								EMessegeType 	messageType 	= EMessegeType.__MESSAGE_TYPE_COUNT, 
								string 			customTitle 	= "", 
								string 			customMessage 	= "",
								bool 			selfHideEnable 	= true,
								float 			fadeTime 		= 0.2f):base(fadeTime)
		{
			eMessage		= message;
			eMessageType	= messageType;
			sCustomTitle	= customTitle;
			sCustomMessage	= customMessage;
			bSelfHideEnable	= selfHideEnable;
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		// Sentinel values: until a message is shown, GetCurrentMessage returns __MESSAGES_COUNT
		// and the type matches no button case.
		_currentMessage							= EMenuMassage.__MESSAGES_COUNT;
		_currentMessageType						= EMessegeType.__MESSAGE_TYPE_COUNT;
		_currentCustomTitle						= string.Empty;
		_currentCustomMessage					= string.Empty;
	}

	public override void ShowWindow(PopupParams showParams)
	{
		base.ShowWindow(showParams);
		
		// Each cast throws InvalidCastException if the caller passed params that are not a
		// MessageParams.
		ShowWindowInternal(	
							        ((MessageParams)showParams).fFadingTime,
							        ((MessageParams)showParams).eMessage, 
							        ((MessageParams)showParams).eMessageType, 
							        ((MessageParams)showParams).sCustomTitle, 
							        ((MessageParams)showParams).sCustomMessage, 
							        ((MessageParams)showParams).bSelfHideEnable);
	}

	protected void ShowWindowInternal(	float fFadeTime,
										EMenuMassage 	eMessage, 
										EMessegeType 	messageType, 
										string 			customTitle, 
										string 			customMessage, 
										bool 			selfHideEnable)
	{
		base.ShowWindowInternal(fFadeTime);

		// _bEnableSelfHiding comes from the base popup. The close button is shown only when
		// self-hiding is allowed, so false leaves the OK or Cancel buttons as the only way out.
		_bEnableSelfHiding = selfHideEnable;

		popupBaseControls.GetComponent<PopupBaseControl>().popupCloseButton.GetComponent<BaseControl>().Activate(_bEnableSelfHiding);

		DebugUtils.Log("SHOW MESSAGE WINDOW + " + eMessage);
		_currentMessage	= eMessage;

		// Custom messages take their type and texts from the caller. Any other id is resolved
		// through lookups, and because GetTitle always returns an empty string, those messages
		// never get a title.
		if (eMessage == EMenuMassage.MESSAGE_CUSTOM)
		{
			_currentMessageType = messageType;
			
			_currentCustomTitle	= customTitle;
			_currentCustomMessage = customMessage;
		}
		else
		{
			_currentMessageType = GetMessageType(eMessage);
			_currentCustomTitle	= GetTitle(eMessage);
			_currentCustomMessage = GetMessage(eMessage);
		}

		// An empty title only deactivates the label; its text is still overwritten, so no stale
		// title remains if the label is reactivated.
		bool needTitle = !string.IsNullOrEmpty(_currentCustomTitle);

		titleLabel.GetComponent<BaseControl>().Activate(needTitle);
		titleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(_currentCustomTitle, true, false, false, false);

		bool needMessage = !string.IsNullOrEmpty(_currentCustomMessage);
		messageLabel.GetComponent<BaseControl>().Activate(needMessage);
		messageLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(_currentCustomMessage, true, false, false, false);

		// Read after the new text is set, so the count reflects how this message wraps. With a
		// title, 1, 2 or 3 lines move the title to y 150, 160 or 165 and the message to y 40. Any
		// other count keeps the positions from the previous show.
		int linesCount = messageLabel.GetComponent<TextFieldExtension>().GetLinesCount();
		if( needTitle )		// has title 
		{			
			
			if( linesCount == 1 )
			{
				Usefull.SetLocalPosition(titleLabel,   new Vector3(titleLabel.transform.localPosition.x, 150));
				Usefull.SetLocalPosition(messageLabel, new Vector3(messageLabel.transform.localPosition.x, 40));
			}
			else if( linesCount == 2 )
			{
				Usefull.SetLocalPosition(titleLabel,   new Vector3(titleLabel.transform.localPosition.x, 160));
				Usefull.SetLocalPosition(messageLabel, new Vector3(messageLabel.transform.localPosition.x, 40));
			}
			else if( linesCount == 3 )
			{
				Usefull.SetLocalPosition(titleLabel,   new Vector3(titleLabel.transform.localPosition.x, 165));
				Usefull.SetLocalPosition(messageLabel, new Vector3(messageLabel.transform.localPosition.x, 40));
			}
		}
		else				// no title
		{
			// Without a title the message sits higher, at y 80, filling the title's space.
			Usefull.SetLocalPosition(messageLabel,	new Vector3(messageLabel.transform.localPosition.x, 80));
		}
		
		// Must run after _currentMessageType is set above, because the button layout is chosen
		// from it.
		RefreshWindowState();

		_blWindowCloseResult = false;

		if (_currentMessageType == EMessegeType.MESSAGE_ERROR)
		{
			// Only the error type plays a sound; questions and infos open silently.
			SoundManager.PlaySFX("ui_error");
		}
	}

	/// <summary>
	/// The first call builds the checkbox row under this popup: a container, a clone of the
	/// checkbox prefab and a text label. Later calls only reactivate the existing container.
	/// </summary>
	void ShowCheckBox()
	{
		if (checkboxContainer == null)
		{
			
			checkboxContainer = new GameObject("checkboxContainer");
			checkboxContainer.transform.parent = transform;			
			
			checkboxContainer.AddComponent<ComponentRenderPriorityOffset>();
			
			checkbox = (GameObject)GameObject.Instantiate(checkbox);
			checkbox.transform.parent = checkboxContainer.transform;
			
			// Widens the tap area to 1500 by 150 and shifts it 680 to the right, so it also covers
			// checkboxText beside the box.
			checkbox.gameObject.GetComponent<BoxCollider2D>().size = new Vector3(1500, 150);
			checkbox.gameObject.GetComponent<BoxCollider2D>().offset = new Vector3( 680, 0);
			
			
			checkboxText = new GameObject("checkboxText");			
			
			checkboxText.transform.parent = checkboxContainer.transform;
			
			Usefull.SetLocalPosition(checkboxContainer, new Vector3( -320, -265));
			checkboxContainer.transform.localScale = new Vector3(1f, 1f, 1f);
			
			// Sets the container's draw priority one above the popup's own offset so the row
			// renders over it. The popup must carry a ComponentRenderPriorityOffset for this line
			// to work.
			checkboxContainer.gameObject.GetComponent<ComponentRenderPriorityOffset>().offset = checkboxContainer.transform.parent.gameObject.GetComponent<ComponentRenderPriorityOffset>().offset+1;	
			
			checkbox.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			Usefull.SetLocalPosition(checkbox, new Vector3(0,0,0));
			
			checkboxText.gameObject.AddComponent<BaseGraphicControl>();
			checkboxText.gameObject.AddComponent<TextMesh>();
			checkboxText.gameObject.AddComponent<TextFieldExtension>();
			checkboxText.gameObject.GetComponent<TextFieldExtension>().SetTextOnLabel("MSGWNDTICK", true, false, false, false);
			// Copies font size and character size from the message label so the checkbox text
			// matches the body text.
			checkboxText.gameObject.GetComponent<TextMesh>().fontSize = messageLabel.gameObject.GetComponent<TextMesh>().fontSize;
			checkboxText.gameObject.GetComponent<TextMesh>().characterSize = messageLabel.gameObject.GetComponent<TextMesh>().characterSize;
			checkboxText.gameObject.GetComponent<TextMesh>().color = new Color(255, 255, 255);

			Usefull.SetLocalPosition(checkboxText, new Vector3(42, 23,0));
		}
		else
		{
			checkboxContainer.GetComponent<BaseControl>().Activate(true);
		}
	}
	
	/// <summary>
	/// The answer is reported after the base hide has started, using whatever the last button click
	/// stored.
	/// </summary>
	protected override void HideInternal(float fadingTime)
	{
		base.HideInternal(fadingTime);
		
		OnYesNoChoosen(_blWindowCloseResult);
	}

	public EMenuMassage GetCurrentMessage()
	{
		return _currentMessage;
	}

	/// <summary>
	/// Question shows Yes on the right and No on the left; info shows only OK on the right; error
	/// shows only Cancel, moved to the right slot; null hides both. Button texts are localised
	/// through TextManager keys.
	/// </summary>
	private void RefreshWindowState()
	{
		switch(_currentMessageType)
		{
			case EMessegeType.MESSAGE_QUESTION:
			{
				buttonOK.GetComponent<BaseButton>().Activate(true);
				buttonOK.GetComponentInChildren<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNYES"), true, false, false, false);

				buttonCancel.GetComponent<BaseButton>().Activate(true);
				buttonCancel.GetComponentInChildren<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNNO"), true, false, false, false);

				buttonOK.transform.localPosition = rightButtonNode.transform.localPosition;
				buttonCancel.transform.localPosition = leftButtonNode.transform.localPosition;
			}break;
			case EMessegeType.MESSAGE_INFO:
			{
				buttonOK.GetComponent<BaseButton>().Activate(true);
				buttonOK.GetComponentInChildren<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNOK"), true, false, false, false);
				
				buttonCancel.GetComponent<BaseButton>().Activate(false);
				
				buttonOK.transform.localPosition = rightButtonNode.transform.localPosition;
			}break;
			
			case EMessegeType.MESSAGE_ERROR:
			{
				buttonOK.GetComponent<BaseButton>().Activate(false);
				
				buttonCancel.GetComponent<BaseButton>().Activate(true);
				buttonCancel.GetComponentInChildren<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNCANCEL"), true, false, false, false);
				
				buttonCancel.transform.localPosition = rightButtonNode.transform.localPosition;
			}break;
			case EMessegeType.MESSAGE_NULL :
			{
				buttonOK.GetComponent<BaseButton>().Activate(false);				
				buttonCancel.GetComponent<BaseButton>().Activate(false);				
			}break;
		}
	}

	private string GetTitle( EMenuMassage eMessage )
	{
		return string.Empty;
	}

	/// <summary>
	/// Two lookups: the message id maps to a text UID in MessagePopupDescription, which TextManager
	/// then turns into the displayed string.
	/// </summary>
	private string GetMessage( EMenuMassage eMessage )
	{
		string messageTextUID = Singleton.DataViewer.MessagePopupDescription.GetMessagText(eMessage);

		return Singleton.TextManager.GetText(messageTextUID);
	}

	private EMessegeType GetMessageType( EMenuMassage eMessage )
	{
		return Singleton.DataViewer.MessagePopupDescription.GetMessageType(eMessage);
	}
	
	protected override void OnWindowButtonClick(GameObject button)
	{
		base.OnWindowButtonClick(button);

		// Buttons are matched by GameObject name, so renaming them in the scene silently disables
		// these cases. Each case stores the answer before Hide(0.2f), which leads to HideInternal
		// raising OnYesNoChoosen.
		switch(button.name)
		{
			case "buttonOk":
			{
				_blWindowCloseResult = true;
				
				Hide(0.2f);
			}break;
			case "buttonCancel":
			{
				_blWindowCloseResult = false;
				
				Hide(0.2f);
			}break;
		}
    }
}
