/*
 * Lets the player start a battle against a user chosen by name. Tapping the name field opens the
 * keyboard and attaches OnEnterUserNameComplete. For a changed entry, that handler starts a NORMAL
 * battle against the typed name, hides this popup and shows the search curtain. It then detaches
 * itself.
 */
using UnityEngine;

public class FindUserPopup : BasePopup
{
    public GameObject enterUserName;

    public class FindUserParams : PopupParams
    {
        public FindUserParams(float fadeTime = 0.2f)
            : base(fadeTime)
        {
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        // The singleton may already be gone during teardown, so unsubscribing is skipped then.
        if (Singleton.IsValid)
        {
            Singleton.InputHandler.Keyboard.GetImplementation().OnEditComplete -= OnEnterUserNameComplete;
        }
        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        ShowWindowInternal(((FindUserParams)showParams).fFadingTime);
    }

    protected override void ShowWindowInternal(float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
        // The name field is cleared each time the window is shown.
        enterUserName.GetComponent<BaseButton>().GetChildByName("editLabel").GetComponent<TextFieldExtension>()
            .SetTextOnLabel(string.Empty, false, false, false, false);
    }

    private void HideInternal()
    {
        Hide(0.2f);
    }

    private void OnEnterUserNameComplete(IKeyboard.EditLabelResult sEditResult)
    {
        // An unchanged edit starts nothing, but the handler still detaches.
        if (sEditResult.bChanged)
        {
            Debug.Log("User Name = " + sEditResult.sLabelText);
            Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.NORMAL;
            Usefull.Request.PostStartBattle(sEditResult.sLabelText, string.Empty, BattleUserLogic.OnBattleUserDataComplete, BattleUserLogic.OnBattleUserDataError);
            Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.FIND_USER_POPUP, 0.2f);
            Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
        }
        Singleton.InputHandler.Keyboard.GetImplementation().OnEditComplete -= OnEnterUserNameComplete;
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "buttonFind":
                // This button only ends the edit; the search itself starts from the edit-complete
                // handler.
                Singleton.InputHandler.Keyboard.ForceEndEditText();
                break;
            case "enterUserName":
                Singleton.InputHandler.Keyboard.EditText(button.GetComponent<BaseButton>().GetChildByName("editLabel").GetComponent<TextFieldExtension>());
                Singleton.InputHandler.Keyboard.GetImplementation().OnEditComplete += OnEnterUserNameComplete;
                break;
        }
    }
}
