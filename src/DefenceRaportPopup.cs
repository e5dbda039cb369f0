/*
 * Shows the report of one past fight against the player's castle, built entirely from the
 * notification in DefenceRaportPopupParams. ShowWindowInternal picks the win or loss text and
 * background colours. It then fills in the opponent's name, rank title and trophies, the looted
 * gold and mana, the elapsed time, the stars and the percentage. Closing the popup, whether by the
 * user or by the Okay button, reopens the notification popup on its defence category.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefenceRaportPopup : BasePopup
{
    public class DefenceRaportPopupParams : PopupParams
    {
        /// <summary>
        /// Read once when the window is shown; the popup keeps no other reference to it.
        /// </summary>
        public FightNotificationLogic.SingleNotification LastDefenceNotification;

        public DefenceRaportPopupParams(FightNotificationLogic.SingleNotification notif, float fadeTime = 0.2f)
            : base(fadeTime)
        {
            LastDefenceNotification = notif;
        }
    }

    public TextFieldExtension ResultMainLabel;

    public TextFieldExtension PlayerNameLabel;

    public TextFieldExtension PlayerTitleLabel;

    public TextFieldExtension LootedGoldLabel;

    public TextFieldExtension LootedManaLabel;

    public TextFieldExtension PlayerTrophiesLabel;

    public TextFieldExtension ResultTrophiesLabel;

    public TextFieldExtension ResultPrcentageLabel;

    public TextFieldExtension TimeSinceLabel;

    public GameObject PagonControl;

    public GameObject ResultBackgroundSprite;

    public GameObject ResultBackgroundGradientSprite;

    public List<GameObject> ResultStars;

    public Color backgroundWinColor;

    public Color backgroundWinSecondaryColor;

    public Color backgroundLoseColor;

    public Color backgroundLoseSecondaryColor;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        ShowWindowInternal(((DefenceRaportPopupParams)showParams).LastDefenceNotification, ((DefenceRaportPopupParams)showParams).fFadingTime);
    }

    protected void ShowWindowInternal(FightNotificationLogic.SingleNotification notification, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
        // Only WIN and LOSS are handled; any other result leaves the main label and both
        // background colours as they were.
        switch (notification.ResultType)
        {
            case NotificationPopup.EResult.WIN:
                ResultMainLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("DEFENCEKWIN"));
                ResultBackgroundSprite.GetComponent<BaseGraphicControl>().SetColor(backgroundWinColor, true, true, false);
                ResultBackgroundGradientSprite.GetComponent<BaseGraphicControl>().SetColor(backgroundWinSecondaryColor, true, true, false);
                break;
            case NotificationPopup.EResult.LOSS:
                ResultMainLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("DEFENCELOSE"));
                ResultBackgroundSprite.GetComponent<BaseGraphicControl>().SetColor(backgroundLoseColor, true, true, false);
                ResultBackgroundGradientSprite.GetComponent<BaseGraphicControl>().SetColor(backgroundLoseSecondaryColor, true, true, false);
                break;
        }
        PlayerNameLabel.SetTextOnLabel(notification.PlayerName);
        // The rank title is derived from the opponent's trophies through the economy data.
        PlayerTitleLabel.SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(notification.PlayerTrophies));
        // Loot labels are resized with 5 units of padding before their parent containers realign,
        // so the alignment uses the new widths.
        LootedGoldLabel.SetTextAndUpdateControlWidth(notification.Gold.ToString(), 5f, LootedGoldLabel.gameObject);
        LootedManaLabel.SetTextAndUpdateControlWidth(notification.Mana.ToString(), 5f, LootedManaLabel.gameObject);
        LootedGoldLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        LootedManaLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        PlayerTrophiesLabel.SetTextOnLabel(notification.PlayerTrophies.ToString());
        ResultTrophiesLabel.SetTextOnLabel(notification.TrophiesGet.ToString());
        // Elapsed time is the real UTC clock minus the notification timestamp.
        SetTime(Singleton.TimeMachine.GetRealUtcTime().Subtract(notification.Timestamp));
        LightUpStars(notification.StarCount);
        ResultPrcentageLabel.SetTextOnLabel(notification.Percentage + "%");
        // The emblem control is also chosen from the opponent's trophy count.
        PagonControl.GetComponent<PagonControl>().SetPagon(notification.PlayerTrophies);
    }

    protected override void OnUserClosePopup()
    {
        base.OnUserClosePopup();
        // Returns to the notification list when the user closes the popup, matching the Okay
        // button.
        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.NOTIFICATION_POPUP, new NotificationPopup.NotificationPopupParams(NotificationPopup.ENotificationCategory.NOTIFICATION_DEFENCE), true);
    }

    /// <summary>
    /// Always walks three stars, so ResultStars needs at least three entries. The first HowMany
    /// stars use "star01" and the rest "star02"; for example, HowMany 2 gives star01, star01,
    /// star02. Values above 3 light all three, and 0 or below light none.
    /// </summary>
    private void LightUpStars(int HowMany)
    {
        for (int i = 0; i < 3; i++)
        {
            ResultStars[i].GetComponent<BaseControl>().Activate(true);
            if (i < HowMany)
            {
                Usefull.Sprite.ChangeSprite(ResultStars[i], "star01");
            }
            else
            {
                Usefull.Sprite.ChangeSprite(ResultStars[i], "star02");
            }
        }
    }

    private void SetTime(System.TimeSpan remainingTime)
    {
        // Seconds are truncated to an int before formatting; for example, 90.9 seconds become 90.
        string text = Usefull.Time.GetFormattedTimeWith2SignificantUnitsForDisplay((int)remainingTime.TotalSeconds);
        // The suffix is added only to non-empty text, so an empty format leaves the label blank.
        if (!string.IsNullOrEmpty(text))
        {
            text = text + " " + Singleton.TextManager.GetText("NOTIFTIMESTAMP");
        }
        TimeSinceLabel.SetTextOnLabel(text);
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "OkayButton":
                Hide(0.2f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.NOTIFICATION_POPUP, new NotificationPopup.NotificationPopupParams(NotificationPopup.ENotificationCategory.NOTIFICATION_DEFENCE), true);
                break;
        }
    }
}
