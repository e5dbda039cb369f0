/*
 * Announces a rank change. The type chosen by the caller picks the header text and its background
 * colour. The trophy count, rank reward, league title and league colour all come from the current
 * profile. On show it also writes the current trophies into temporary data and saves them at once,
 * and the ok button hides the popup with a short fade.
 */
using UnityEngine;

public class PromotedPopup : BasePopup
{
    #region ========================== ENUMS ==========================
    /// <summary>
    /// NOT_SET matches neither case in ShowWindowInternal, so the header text and colour keep
    /// whatever they showed before.
    /// </summary>
    public enum PromotionType
    {
        NOT_SET = 0,
        PROMOTION,
        DEMOTION
    }
    #endregion

    #region ========================== POPUPS PARAMETERS ==========================

    public class PromotedPopupParams : PopupParams
    {
        public PromotionType PromotionType;

        public PromotedPopupParams(PromotionType promotionType, float fadeTime = 0.2f)
            : base(fadeTime)
        {
            this.PromotionType = promotionType;
        }
    };
    #endregion

    #region ========================== LINKS FIELDS ==========================
    public GameObject pagonControl;
    public GameObject leagueNameLabel;
    public GameObject goldLabel;
    public GameObject manaLabel;
    public GameObject blink;

    public TextFieldExtension popupLabel;
    public GameObject popupLabelBackgroud;

    public GameObject topContainerBackgroud;
    public GameObject bottomContainerBackground;

    public Color rankUp;
    public Color rankDown;
    #endregion

    #region ========================== AWAKE & ON DESTROY ==========================
    protected override void Awake()
    {
        base.Awake();
    }

    //--------------------------------------------------------------------------------------------------
    protected override void OnDestroy()
    {
        if (Singleton.IsValid)
        {
        }

        base.OnDestroy();
    }
    #endregion

    #region ========================== SHOW WINDOW ==========================
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // The cast assumes PromotedPopupParams; any other PopupParams type throws
        // InvalidCastException.
        ShowWindowInternal(((PromotedPopupParams)showParams).PromotionType, ((PromotedPopupParams)showParams).fFadingTime);
    }

    protected void ShowWindowInternal(PromotionType type, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);

        switch (type)
        {
            case PromotionType.PROMOTION:
                popupLabel.SetTextOnLabel(Singleton.TextManager.GetText("PROMOTED_POPUP_LABEL_UP"), true);
                popupLabelBackgroud.GetComponent<BaseGraphicControl>().SetColor(rankUp, true, true, false);
                break;
            case PromotionType.DEMOTION:
                popupLabel.SetTextOnLabel(Singleton.TextManager.GetText("PROMOTED_POPUP_LABEL_DOWN"), true);
                popupLabelBackgroud.GetComponent<BaseGraphicControl>().SetColor(rankDown, true, true, false);
                break;
        }

        // Copies the live trophy count into temporary data and saves it now, not at a later save.
        int trophies = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
        Singleton.DataManager.TemporaryManager.Writer.SetTrophiesCountInTempData(trophies);
        Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();

        // Rank, reward and league all derive from the same trophy count. The single reward value
        // is shown on both the gold and the mana labels.
        int rank = Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(trophies);
        int rankReward = Singleton.DataManager.BalconomyManager.Viewer.GetRankReward(rank);
        int currentLeague = Singleton.DataViewer.EconomyData.GetPlayerLeagueByTrophies(trophies);

        leagueNameLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(trophies), false);
        pagonControl.GetComponent<PagonControl>().SetPagon(trophies);

        goldLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(rankReward.ToString(), true);
        manaLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(rankReward.ToString(), true);
        // The league colour tints both container backgrounds below, separate from the header
        // colour chosen by the type.
        Color customColor = Singleton.GuiManager.GetLeagueColor(currentLeague);

        // Pulsing is switched on at each show; nothing in this class switches it off.
        blink.GetComponent<PulseBehaviour>().EnablePulsing(true);
        topContainerBackgroud.GetComponent<BaseGraphicControl>().SetColor(customColor, true, true, false);
        bottomContainerBackground.GetComponent<BaseGraphicControl>().SetColor(customColor, true, true, false);
    }
    #endregion

    #region ========================== BUTTONS ==========================
    //--------------------------------------------------------------------------------------------------
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);

        switch (button.name)
        {
            case "okButton":
                // Uses the same 0.2 fade that the params take by default.
                Hide(0.2f);
                break;
        }
    }
    #endregion
}
