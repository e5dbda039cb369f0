/*
 * Runs the debug menu, where each named button triggers a test action. Start collects the buttons
 * under ButtonContainer, plus the close button, into myButtons before the base start logic runs.
 * OnWindowButtonClick dispatches on the clicked object's name. Many cases pair a debug server
 * request with the matching local change, such as adding gems or ammo. Others switch the castle,
 * language or tutorial state, start test battles, or open other popups; unmatched names get only
 * the base handling.
 */
using Fabric.Crashlytics;
using UnityEngine;

public class DebugPopup : BasePopup
{
    public class DebugParams : PopupParams
    {
        public DebugParams(float fadeTime = 0.2f)
            : base(fadeTime)
        {
        }
    }

    public BaseControlContainer ButtonContainer;

    /// <summary>
    /// The button list is built before base.Start runs; when ButtonContainer is unassigned,
    /// myButtons is left untouched here.
    /// </summary>
    protected override void Start()
    {
        if (ButtonContainer != null)
        {
            BaseButton[] componentsInChildren = ButtonContainer.GetComponentsInChildren<BaseButton>();
            // One extra slot at the end holds the close button; for example, 12 child buttons give
            // a 13-entry array with the close button at index 12.
            myButtons = new GameObject[componentsInChildren.Length + 1];
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                myButtons[i] = componentsInChildren[i].gameObject;
            }
            myButtons[myButtons.Length - 1] = popupBaseControls.GetComponent<PopupBaseControl>().popupCloseButton;
        }
        base.Start();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        ShowWindowInternal(((DebugParams)showParams).fFadingTime);
    }

    protected override void ShowWindowInternal(float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "_closeButton":
                Hide(0.2f);
                break;
            case "TutorialSkipButton":
            {
                // The tutorial manager is looked up in the scene; when none exists, the click does
                // nothing.
                TutorialManager tutorialManager = Object.FindObjectOfType<TutorialManager>();
                if (tutorialManager != null)
                {
                    tutorialManager.SkipTutorialToPhase(TutorialManager.ETutorialState.TUTORIAL_END);
                }
                break;
            }
            case "FinishBuildingsButton":
                Singleton.CastleManager.DebugFinishAllConstructions();
                break;
            case "SetMediumCastleButton":
                // Tutorial progress is posted before the castle change, then the popup closes.
                // Both calls are server requests, and no local castle update happens here.
                Usefull.Request.PostTutorialProgress(1);
                Usefull.Request.PostCastleChange("MIDRANGE");
                Hide(0.2f);
                break;
            case "SetHighEndCastleButton":
                Usefull.Request.PostTutorialProgress(1);
                Usefull.Request.PostCastleChange("HIGHEND");
                Hide(0.2f);
                break;
            case "AddAllProjectilesButton":
                Usefull.Request.GetDebugAddProjectiles();
                // The server call and the local add run together so client and server ammo move in
                // step; 10 is passed to the local add.
                Singleton.ProjectileManager.DebugAddAllAmmo(10);
                break;
            case "ClearAllProjectilesButton":
                Usefull.Request.GetDebugRemoveProjectiles();
                Singleton.ProjectileManager.DestroyAllProjectiles();
                break;
            case "UpgradeProjectilesButton":
                Usefull.Request.GetDebugUpgradeProjectiles();
                Singleton.ProjectileManager.DebugUpgradeAllProjectiles();
                break;
            case "DowngradeProjectilesButton":
                Usefull.Request.GetDebugDowngradeProjectiles();
                Singleton.ProjectileManager.DebugDownGradeAllProjectiles();
                break;
            case "buttonBattle":
                Hide(0.2f);
                // Shows the search curtain first, then marks the battle as RANDOM before posting
                // the request. BattleUserLogic handles its completion or error.
                Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
                Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.RANDOM;
                Usefull.Request.PostStartBattle("random", string.Empty, BattleUserLogic.OnBattleUserDataComplete, BattleUserLogic.OnBattleUserDataError);
                break;
            case "TestMyCaste":
            {
                // Starts a battle against the player's own castle. The castle comes from the
                // profile and the battle type is TEST. The enemy data is built from the player's
                // own credentials and name with zeroed stats before the battle scene loads.
                Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);
                Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.TEST;
                BasicEnemyUserData profileData = BasicEnemyUserData.FabricateBaseEnemyUserData(Singleton.DataManager.Credentials.Id, Singleton.DataManager.Credentials.Name, Singleton.DataManager.ProfileManager.Viewer.GetPlayerName(), "No clan", string.Empty, 0, 0, 0, 0, 0);
                Singleton.BattleManager.SetEnemyProfileData(profileData, 0, string.Empty);
                Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_BATTLE);
                break;
            }
            case "buttonFind":
                Hide(0.2f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.FIND_USER_POPUP, new FindUserPopup.FindUserParams(), true);
                break;
            case "StopTimerButton":
                Singleton.BattleManager.EnableTimer(false);
                break;
            case "CheatButton":
                // The server and the local balance each get the same 5000 gems.
                Usefull.Request.PostDebugAddGems(5000);
                Singleton.ResourceManager.AddHardCurrency(5000);
                break;
            case "UpdateServerButton":
            {
                // Flips the flag and shows the new state on the button's label when the button has
                // a text child.
                Singleton.ServerManager.debugUpdateProfile = !Singleton.ServerManager.debugUpdateProfile;
                TextFieldExtension componentInChildren = button.GetComponentInChildren<TextFieldExtension>();
                if (componentInChildren != null)
                {
                    if (Singleton.ServerManager.debugUpdateProfile)
                    {
                        componentInChildren.SetTextOnLabel("UPDATE SERVER: ON");
                    }
                    else
                    {
                        componentInChildren.SetTextOnLabel("UPDATE SERVER: OFF");
                    }
                }
                break;
            }
            case "CreateFightHistory":
                Usefull.Request.GetPrepareFightHistory(FightNotificationLogic.OnGetFightHistoryComplete);
                Hide(0.2f);
                break;
            case "CrashButton":
                // Records a non-fatal test exception through Crashlytics; the app keeps running.
                Crashlytics.RecordCustomException("Test exception", "Test reason", "empty");
                break;
            case "VideoAdButton":
                Singleton.AdsManager.TryToShowVideoAd(AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS);
                break;
            case "ToggleDebugText":
                Singleton.SharedSceneManager.debugValues.debugText = !Singleton.SharedSceneManager.debugValues.debugText;
                break;
            case "AndroidSyncButton":
                SnapshotHelper.Synchronize();
                break;
            case "DefenceRaportButton":
            {
                // Opens the defence report for the first entry of the attack notification list, so
                // that list needs at least one entry.
                FightNotificationLogic.SingleNotification lastNotification = FightNotificationLogic.GetList(NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK)[0];
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.DEFENCE_RAPORT_POPUP, new DefenceRaportPopup.DefenceRaportPopupParams(lastNotification), false);
                break;
            }
            case "EnglishButton":
                // Each language button sets the text manager's language and closes the popup;
                // MAXLENGTH is one of the selectable settings.
                Singleton.TextManager.LanguageSettings = TextManager.ELockKitLanguages.ENGLISH;
                Hide(0.2f);
                break;
            case "PolishButton":
                Singleton.TextManager.LanguageSettings = TextManager.ELockKitLanguages.POLISH;
                Hide(0.2f);
                break;
            case "GermanButton":
                Singleton.TextManager.LanguageSettings = TextManager.ELockKitLanguages.GERMAN;
                Hide(0.2f);
                break;
            case "FrenchButton":
                Singleton.TextManager.LanguageSettings = TextManager.ELockKitLanguages.FRENCH;
                Hide(0.2f);
                break;
            case "SpainButton":
                Singleton.TextManager.LanguageSettings = TextManager.ELockKitLanguages.SPANISH;
                Hide(0.2f);
                break;
            case "ChineseButton":
                Singleton.TextManager.LanguageSettings = TextManager.ELockKitLanguages.CHINESE;
                Hide(0.2f);
                break;
            case "MaxLengthLanguageButton":
                Singleton.TextManager.LanguageSettings = TextManager.ELockKitLanguages.MAXLENGTH;
                Hide(0.2f);
                break;
            case "Promotion Popup":
                Hide(0.2f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROMOTED_POPUP, new PromotedPopup.PromotedPopupParams(PromotedPopup.PromotionType.PROMOTION), false);
                break;
        }
    }
}
