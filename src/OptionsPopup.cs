/*
 * Shows the options window. On opening it matches the help button's visibility to a config flag
 * and sets the two on/off buttons from the stored mute state. Clicks are routed by the button
 * object's name, either to the sound manager or to a yes/no message popup. The help path attaches
 * OnAskForContactSupport to the message popup's choice event before showing it, and that handler
 * detaches itself once an answer arrives.
 */
using UnityEngine;

//--------------------------------------------------------------------------------------------------
public class OptionsPopup : BasePopup
{
    public class OptionsPopupParams : PopupParams
    {
        public OptionsPopupParams(float fadeTime = 0.2f)
            : base(fadeTime)
        {
        }
    };

    public GameObject MusicMuteButton;
    public GameObject SFXMuteButton;
    public GameObject HelpButton; 

    //--------------------------------------------------------------------------------------------------
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // The cast assumes callers pass OptionsPopupParams; any other PopupParams type throws
        // InvalidCastException here.
        ShowWindowInternal(((OptionsPopupParams)showParams).fFadingTime);
    }

    //--------------------------------------------------------------------------------------------------
    protected override void ShowWindowInternal(float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
        if (Singleton.DataManager.BalconomyManager.Data.config.showSupportButton)
        {
            HelpButton.GetComponent<BaseControl>().Activate(true);
        }
        else
        {
            HelpButton.GetComponent<BaseControl>().Activate(false);
        }
        // State is the inverse of the muted flag, so an unmuted channel is shown as on.
        MusicMuteButton.GetComponent<OnOffButtonControl>().State = !Singleton.DataManager.TemporaryManager.Viewer.IsMusicMuted();
        SFXMuteButton.GetComponent<OnOffButtonControl>().State = !Singleton.DataManager.TemporaryManager.Viewer.IsSFXMuted();
    }

    private void OnAskForContactSupport(bool bAnswer)
    {
        if (bAnswer)
        {
            DataManager.EmailDescription emailDescription = Singleton.DataManager.GetEmailDescriptionFromOptions();
            Singleton.ExternalUtillsManager.Implementation.showMailComposer(emailDescription);
        }
        // Detached after either answer, so a later yes/no choice made for some other message does
        // not open the mail composer.
        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= OnAskForContactSupport;
    }

    //--------------------------------------------------------------------------------------------------
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);

        // Cases match GameObject names, so renaming a button in the scene stops its case from
        // running without any error.
        switch (button.name)
        {
            case "MusicOnOffButton":
                Singleton.SoundsManager.MuteMusic();
                break;
            case "SFXOnOffButton":
                Singleton.SoundsManager.MuteSFX();
                break;
            case "buttonHelp":
                // Attached before the popup is shown, so the handler is already listening when the
                // player answers.
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += OnAskForContactSupport;
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP, new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_SEND_EMAIL_TO_SUPPORT, MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT, string.Empty, string.Empty, true, 0.2f), false);
                break;
        }
    }
}
