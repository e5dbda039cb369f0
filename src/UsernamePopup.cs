/*
 * Collects a display name for the player. Tapping the name field opens the keyboard and subscribes
 * to its edit-complete event, which stores the typed text. Tapping the start button checks that
 * text against a fixed chain of rules; the first rule broken shows a localized message and logs a
 * rejection. A name that passes every rule is posted to the server while a waiting curtain is
 * shown. Success saves the name to the profile and hides the popup, while a profanity error shows
 * the message the server names.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class UsernamePopup : BasePopup
{
    // public members
    public GameObject buttonStart;
    public GameObject enterYourName;
    public GameObject messageText;
    
    // private data members
    private string _sUsername = string.Empty;

    public class UsernamePopupParams : PopupParams
    {
        public UsernamePopupParams(float fadeTime = 0.2f):base(fadeTime){}
    }

    protected override void Awake()
    {
        base.Awake();
        _bEnableSelfHiding = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    #region ShowOperation

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        
        // The cast throws InvalidCastException if the caller passes any other PopupParams type.
        ShowWindowInternal(((UsernamePopupParams)showParams).fFadingTime);
    }

    protected override void ShowWindowInternal(float fadingTime)
    {
        base.ShowWindowInternal(fadingTime);
        
        // The stored name and the field label are both cleared, so a reopened popup cannot submit
        // a name left over from an earlier showing.
        _sUsername = string.Empty;
        messageText.GetComponent<BaseControl>().Activate(false);
        enterYourName.GetComponent<BaseButton>().GetChildByName("editLabel").GetComponent<TextFieldExtension>().SetTextOnLabel(string.Empty);
        
        Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_SHOW);
    }

    #endregion
    
    #region Events handling

    /// <summary>
    /// Only a changed edit replaces the stored name; an unchanged edit keeps the previous value. In
    /// both cases the handler unsubscribes itself, which matches the single subscription added each
    /// time the name field is tapped.
    /// </summary>
    private void OnEditCreateUserNameComplete(IKeyboard.EditLabelResult sEditResult)
    {
        if (sEditResult.bChanged)
        {
            _sUsername = sEditResult.sLabelText;
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_ENTERED);
            DebugUtils.Log("CreateUserNameComplete = |" + sEditResult.sLabelText + "|");
        }

        Singleton<InputHandler>.Instance.Keyboard.GetImplementation().OnEditComplete -=
            OnEditCreateUserNameComplete;
    }

    /// <summary>
    /// The rules run in order and only the first failure is reported. For example, "1a" is rejected
    /// for its leading digit, not for being too short. Accepted lengths are 3 to 15 characters. The
    /// first-character check rejects only digits, so a leading underscore or dot passes it.
    /// </summary>
    private void HandleStartButtonClick()
    {
        if (_sUsername.Length == 0)
        {
            messageText.GetComponent<BaseControl>().Activate(true);
            messageText.GetComponent<TextFieldExtension>()
                .SetTextOnLabel(Singleton<TextManager>.Instance.GetText("MESSAGE_LOGIN_EMPTY_FIELD"));
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON", "MESSAGE_LOGIN_EMPTY_FIELD");
        }
        else if (Char.IsDigit(_sUsername[0])) //username should start with letter
        {
            messageText.GetComponent<BaseControl>().Activate(true);
            messageText.GetComponent<TextFieldExtension>()
                .SetTextOnLabel(Singleton<TextManager>.Instance.GetText("MESSAGE_LOGIN_STARTS_WITH_NON_LETTER"));
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON",
                "MESSAGE_LOGIN_STARTS_WITH_NON_LETTER");
        }
        else if (_sUsername.Length < 3)
        {
            messageText.GetComponent<BaseControl>().Activate(true);
            messageText.GetComponent<TextFieldExtension>()
                .SetTextOnLabel(Singleton<TextManager>.Instance.GetText("MESSAGE_LOGIN_TO_SHORT"));
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON",
                "MESSAGE_LOGIN_TO_SHORT");
        }
        else if (_sUsername.Length > 15)
        {
            messageText.GetComponent<BaseControl>().Activate(true);
            messageText.GetComponent<TextFieldExtension>()
                .SetTextOnLabel(Singleton<TextManager>.Instance.GetText("MESSAGE_USERNAME_TOO_LONG"));
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON",
                "MESSAGE_USERNAME_TOO_LONG");
        }
        else if (_sUsername.Contains(" "))
        {
            messageText.GetComponent<BaseControl>().Activate(true);
            messageText.GetComponent<TextFieldExtension>()
                .SetTextOnLabel(Singleton<TextManager>.Instance.GetText("MESSAGE_LOGIN_CONTAINS_SPACES"));
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON",
                "MESSAGE_LOGIN_CONTAINS_SPACES");
        }
        else if (_sUsername.Contains(".."))
        {
            messageText.GetComponent<BaseControl>().Activate(true);
            messageText.GetComponent<TextFieldExtension>()
                .SetTextOnLabel(
                    Singleton<TextManager>.Instance.GetText("MESSAGE_LOGIN_TWO_DOTS_NEXT_TO_EACH_OTHER"));
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON",
                "MESSAGE_LOGIN_TWO_DOTS_NEXT_TO_EACH_OTHER");
        }
        else if (
            !Regex.IsMatch(_sUsername,
                @"^[\p{Ll}\p{Lu}\p{Lt}\p{Lo}\p{Nd}\p{Lm}_.]*$"
            ))
        {
            messageText.GetComponent<BaseControl>().Activate(true);
            messageText.GetComponent<TextFieldExtension>()
                .SetTextOnLabel(
                    Singleton<TextManager>.Instance.GetText(
                        "MESSAGE_LOGIN_MAY_CONTAIN_LETTERS_AND_NUMBERS_ONLY"));
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON",
                "MESSAGE_LOGIN_MAY_CONTAIN_LETTERS_AND_NUMBERS_ONLY");
        }
        else
        {
            // Both the success callback and the error callback hide this curtain, so it clears
            // whichever way the request ends.
            Usefull.Request.PostDisplayName(_sUsername, OnPostDisplayNameComplete, OnPostDisplayNameError);

            Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType
                .WAIT_FOR_PROFANITY_CHECK);
        }
    }

    /// <summary>
    /// The name saved here is read from _sUsername when the callback runs, not when the request was
    /// sent.
    /// </summary>
    private void OnPostDisplayNameComplete(ServerRequest request)
    {
            Singleton<DataManager>.Instance.ProfileManager.Writer
                .SetDisplayNameData(_sUsername);
            Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_ACCEPTED);
            Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.USERNAME_POPUP, 0.2f);
       
        Usefull.ShortCalls.HideCurtain(
            BlockCurtain.ECurtainType.WAIT_FOR_PROFANITY_CHECK);
    }

    private void OnPostDisplayNameError(ErrorDataJSON error)
    {
        // Only a profanity error shows a message, and the server's error data supplies the text
        // key through its lockit field. Any other error type is only logged, and the popup stays
        // open with no message.
        switch (error.GetGeneralType())
        {
            case ErrorDataJSON.ErrorType.PROFANITY_CHECK:
                messageText.GetComponent<BaseControl>().Activate(true);
                Singleton<BIManager>.Instance.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_USERNAME_REJECTED, "REASON", "PROFANITY_CHECK");
                messageText.GetComponent<TextFieldExtension>()
                    .SetTextOnLabel(
                        Singleton<TextManager>.Instance.GetText(
                            error.error.data.lockit));
                break;

            default:
                DebugUtils.LogError("Error on PostDisplayName need to resolve: " + error.GetGeneralType());
                break;
        }
        
        Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.WAIT_FOR_PROFANITY_CHECK);
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);

        // Clicks are ignored unless this popup is the current one, so nothing below runs while
        // another popup sits on top.
        if (this != Singleton<GuiManager>.Instance.Popups.currentPopup)
            return;

        Singleton<InputHandler>.Instance.Keyboard.ForceEndEditText();

        switch (button.name)
        {
            case "buttonStart":
                HandleStartButtonClick();
                break;
            
            // Each tap adds one subscription, and the edit-complete handler removes it again when
            // the edit ends.
            case "createUserName":
                messageText.GetComponent<BaseControl>().Activate(false);
                        Singleton<InputHandler>.Instance.Keyboard.EditText(
                            button.GetComponent<BaseButton>().GetChildByName("editLabel").GetComponent<TextFieldExtension>());
                        Singleton<InputHandler>.Instance.Keyboard.GetImplementation().OnEditComplete +=
                            OnEditCreateUserNameComplete;
                break;

                default:
                break;
        }
    }
    #endregion
}
