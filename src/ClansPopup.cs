/*
 * Shows the league and clans hub with an email subscription field. On show, the stored profile
 * email is displayed and the subscribe button disabled, unless the stored address contains
 * "emptyemail.org"; in that case subscribing is enabled. Tapping the email entry opens the
 * keyboard and attaches a one-shot handler that records the edited text in _sUserEmail. The
 * subscribe button then validates that text, posts it and writes it to the profile. The other
 * buttons hide this popup at once and open a sibling league popup.
 */
using UnityEngine;

public class ClansPopup : BasePopup
{
    public class ClansPopupParams : PopupParams
    {
        public ClansPopupParams(float fadeTime = 0.2f)
            : base(fadeTime)
        {
        }
    }

    public GameObject EditLabelBackgroundSprite;

    public GameObject EditLabel;

    public GameObject SubscribeButton;

    /// <summary>
    /// Starts empty and is set only by a changed edit result; it is not seeded from the profile
    /// email, so pressing subscribe without editing fails validation.
    /// </summary>
    private string _sUserEmail = string.Empty;

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        ShowWindowInternal(((ClansPopupParams)showParams).fFadingTime);
    }

    protected override void ShowWindowInternal(float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
        if (!Singleton.DataManager.ProfileManager.JSONData.email.Contains("emptyemail.org"))
        {
            EditLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.ProfileManager.JSONData.email, false, false, false, false);
            SubscribeButton.GetComponent<BaseControl>().Activate(false);
        }
        else
        {
            SubscribeButton.GetComponent<BaseControl>().Activate(true);
        }
    }

    private void OnEditCreateUserNameComplete(IKeyboard.EditLabelResult sEditResult)
    {
        // An unchanged edit keeps the previous value.
        if (sEditResult.bChanged)
        {
            _sUserEmail = sEditResult.sLabelText;
            DebugUtils.Log("email = |" + sEditResult.sLabelText + "|");
        }
        // The handler removes itself, so each edit session delivers its result once and later
        // keyboard edits elsewhere do not reach this popup.
        Singleton.InputHandler.Keyboard.GetImplementation().OnEditComplete -= OnEditCreateUserNameComplete;
    }

    private void HandleStartButtonClick()
    {
        // Empty text, or text without "@", only tints the field background red; the next tap on
        // the email entry resets it to white.
        if (_sUserEmail.Length == 0)
        {
            EditLabelBackgroundSprite.GetComponent<BaseGraphicControl>().SetColor(Color.red, false, true, false);
        }
        else if (!_sUserEmail.Contains("@"))
        {
            EditLabelBackgroundSprite.GetComponent<BaseGraphicControl>().SetColor(Color.red, false, true, false);
        }
        else
        {
            // On valid input the address is posted and stored in the profile, so the next showing
            // displays it. Subscribing is then disabled until the field is edited again.
            Usefull.Request.PostClanEmail(_sUserEmail);
            Singleton.DataManager.ProfileManager.JSONData.email = _sUserEmail;
            SubscribeButton.GetComponent<BaseControl>().Activate(false);
            Usefull.ShortCalls.ShowCustomMessage(string.Empty, Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_20"));
        }
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        // Any open edit is ended before any button is handled, so the typed text is finalised
        // first.
        Singleton.InputHandler.Keyboard.ForceEndEditText();
        switch (button.name)
        {
            case "buttonLeagueInfo":
                Hide(0f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.LEAGUE_INFO_POPUP, new LeagueInfoPopup.LeagueInfoPopupParams(0f), false);
                break;
            case "buttonMyLeague":
                Hide(0f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MY_LEAGUE_POPUP, new MyLeaguePopup.MyLeaguePopupParams(0f), false);
                break;
            case "buttonTopPlayers":
                Hide(0f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.TOP_PLAYERS_POPUP, new TopPlayersPopup.TopPlayersPopupParams(0f), false);
                break;
            case "buttonClans":
                Hide(0f);
                // Reopens this same popup type with a zero fade.
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CLANS_POPUP, new ClansPopupParams(0f), false);
                break;
            case "emailEntry":
                EditLabelBackgroundSprite.GetComponent<BaseGraphicControl>().SetColor(Color.white, false, true, false);
                Singleton.InputHandler.Keyboard.EditText(button.GetComponent<BaseButton>().GetChildByName("editLabel").GetComponent<TextFieldExtension>());
                Singleton.InputHandler.Keyboard.GetImplementation().OnEditComplete += OnEditCreateUserNameComplete;
                // Subscribing is re-enabled as soon as editing starts, even if the stored email
                // had disabled it.
                SubscribeButton.GetComponent<BaseControl>().Activate(true);
                break;
            case "subscribeButton":
                HandleStartButtonClick();
                break;
        }
    }
}
