/*
 * Shows the battle result screen. ShowWindowInternal sets the stars, the win or lose color and
 * label, both players' names, ranks and trophies, the damage percentage, the loot and the
 * trophies. Zero stars counts as a loss, and UpdateInternal then counts the gold and mana labels
 * down to zero over fTimeToReachZero seconds. A win instead shows a league bonus taken from the
 * player's rank. The OK button sets the castle source and returns to the base scene.
 */
using UnityEngine;

public class SummaryPopup : BasePopup
{
    public GameObject leagueRewardNode;
    public GameObject battleResultLabel;
    
    public TextFieldExtension damageResult;
    
    public GameObject  playerPagon;
    public TextFieldExtension playerName;
    public TextFieldExtension playerTitle;
    
    public GameObject  enemyPagon;
    public TextFieldExtension enemyName;
    public TextFieldExtension enemyTitle;
    
    public GameObject bonusPagon;
    
    public GameObject rewardsNode;
    public TextFieldExtension goldLabel;
    public TextFieldExtension manaLabel;
    public TextFieldExtension trophiesLabel;
    public TextFieldExtension awardsLabel;
    public TextFieldExtension goldBonusLabel;
    public TextFieldExtension manaBonusLabel;

    public GameObject backgroundGradient;
    public GameObject backgroundVignette;
    public GameObject resultRaysSprite;
    
    public GameObject[] stars;

    public Color WinColorGradient;
    public Color LoseColorGradient;

    /// <summary>
    /// Countdown state: _bDecreaseResource is set only on a loss and cleared when the countdown
    /// ends; _fDecreaseTimer counts seconds since the popup was shown.
    /// </summary>
    private bool _bDecreaseResource = false;
    private float _fDecreaseTimer = 0f;
    public  float fTimeToReachZero = 2f;
    /// <summary>
    /// Loot values shown at open; the countdown scales them toward zero.
    /// </summary>
    private int _iGoldAtStartShow = 0;
    private int _iManaAtStartShow = 0;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        SummaryPopupParams showSummaryPopupParams = (SummaryPopupParams)showParams;
        ShowWindowInternal(((SummaryPopupParams)showParams).fFadingTime, 
            showSummaryPopupParams.iCountOfStars, showSummaryPopupParams.iDamage, 
            showSummaryPopupParams.iGoldLooted, showSummaryPopupParams.iManaLooted, 
            showSummaryPopupParams.iTrophies);
    }
    
    protected void ShowWindowInternal(float fFadeTime, int countOfStars, int damage, int gold, int mana, int trophies)
    {
        base.ShowWindowInternal(fFadeTime);

        // Sets BasePopup's _bEnableSelfHiding to false for this popup.
        _bEnableSelfHiding = false;
        
        // Exactly three stars are updated, so stars needs at least three entries. For example,
        // countOfStars 2 gives star01, star01, star02; 0 or less gives three star02, and 3 or more
        // gives three star01.
        for (int i = 0; i < 3; ++i)
        {
            if (i < countOfStars)
            {
                Usefull.Sprite.ChangeSprite(stars[i], "star01", string.Empty);
            }
            else
            {
                Usefull.Sprite.ChangeSprite(stars[i], "star02", string.Empty);
            }
        }
                            
        if (countOfStars == 0)
        {
            backgroundGradient.GetComponent<BaseGraphicControl>().SetColor(LoseColorGradient, true, true, false);
            battleResultLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("BATTLELOSE"), true, false, false, false);
        }
        else
        {
            backgroundGradient.GetComponent<BaseGraphicControl>().SetColor(WinColorGradient, true, true, false);
            battleResultLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("BATTLEWIN"), true, false, false, false);
        }

        // Both background sprites are sized to the popup's windowSize.
        backgroundGradient.GetComponent<tk2dSlicedSprite>().dimensions = popupBaseControls.GetComponent<PopupBaseControl>().windowSize;
        backgroundVignette.GetComponent<tk2dSlicedSprite>().dimensions = popupBaseControls.GetComponent<PopupBaseControl>().windowSize;
        resultRaysSprite.GetComponent<PulseBehaviour>().EnablePulsing(true);

        playerPagon.GetComponent<PagonControl>().SetPagon(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
        enemyPagon.GetComponent<PagonControl>().SetPagon(Singleton.BattleManager.GetEnemyPlayerTrophies());

        // Shows damage with a percent sign, for example 75 shows as 75%.
        damageResult.SetTextOnLabel(damage + "%", true, false, false, false);
        
        playerName.SetTextOnLabel(Singleton.DataManager.ProfileManager.Viewer.GetPlayerName(), true, false, false, false);
        playerTitle.SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies()), true, false, false, false);
        enemyName.SetTextOnLabel(Singleton.BattleManager.GetEnemyPlayerName(), true, false, false, false);
        enemyTitle.SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(Singleton.BattleManager.GetEnemyPlayerTrophies()), true, false, false, false);
       
        // Loss: starts the countdown from zero time, hides the league reward and re-lays out the
        // rewards row.
        if (countOfStars == 0) 
        {
            _bDecreaseResource = true;
            _fDecreaseTimer = 0f;

            leagueRewardNode.GetComponent<BaseControlContainer>().Activate(false);
            rewardsNode.GetComponent<BaseControlContainer>().AlignControls(false);
        }
        else
        {
            _bDecreaseResource = false;

            bonusPagon.GetComponent<PagonControl>().SetPagon(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
            // The player's trophies map to a rank index, and the rank's reward is shown on both
            // the gold and the mana bonus labels.
            int rankIndex = Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
            int rankReward = Singleton.DataManager.BalconomyManager.Viewer.GetRankReward(rankIndex);

            goldBonusLabel.SetNumber(rankReward, 100000000);
            manaBonusLabel.SetNumber(rankReward, 100000000);
            Color textColor = Color.white;

            leagueRewardNode.GetComponent<BaseControlContainer>().Activate(true);
            rewardsNode.GetComponent<BaseControlContainer>().AlignControls(false);
        }

        // Stored so that UpdateInternal can scale from these values.
        _iGoldAtStartShow = gold;
        _iManaAtStartShow = mana;

        goldLabel.SetNumber(_iGoldAtStartShow, 100000000);
        manaLabel.SetNumber(_iManaAtStartShow, 100000000);
        
        trophiesLabel.SetTextOnLabel(trophies.ToString(), true, false, false, false);

    }

    protected override void UpdateInternal()
    {
        base.UpdateInternal();
         
        // The countdown advances only while the popup is shown.
        if (_bDecreaseResource && IsShow())
        {
            _fDecreaseTimer += Time.deltaTime;
            if (_fDecreaseTimer < fTimeToReachZero)
            {
                // The scale falls linearly from 1 to 0. For example, 1000 gold with
                // fTimeToReachZero 2 at 0.5 s gives 0.75, which shows 750; the int cast truncates.
                float changeValue = 1f - (_fDecreaseTimer / fTimeToReachZero);
                goldLabel.SetNumber((int)(_iGoldAtStartShow * changeValue), 100000000);
                manaLabel.SetNumber((int)(_iManaAtStartShow * changeValue), 100000000);
            }
            else
            {
                // Once the timer reaches fTimeToReachZero, the labels are set to exactly 0 and the
                // countdown stops.
                goldLabel.SetNumber(0, 100000000);
                manaLabel.SetNumber(0, 100000000);
                _bDecreaseResource = false;
            }
        }      
    }

    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }
    
    private void PrepareWindowObjects()
    {
    }
    
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "buttonOK": 
                // The castle source is set before the scene change; revenge battles also register
                // a notification to show after the change if the notification popup exists.
                Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);

                if (Singleton.BattleManager.BattleType == BattleManager.BattleTypeEnum.REVENGE && Singleton.GuiManager.Popups.NotificationPopup != null)
                {
                    Singleton.GuiManager.Popups.NotificationPopup.RegisterOnSceneChangeToShowNotification();
                }

                Singleton.ScenesManager.ReturnToBaseScene();
                SoundManager.StopSFX();
                break;
       
            default: break;
        }
    }

    /// <summary>
    /// Carries the battle results: star count, damage percentage, gold and mana looted, and
    /// trophies, plus the fade time.
    /// </summary>
    public class SummaryPopupParams : PopupParams
    {
        public int iCountOfStars;
        public int iDamage;
        public int iGoldLooted;
        public int iManaLooted;
        public int iTrophies;

        public SummaryPopupParams(int countOfStars, int damage, int goldLooted, int manaLooted, int trophies, float fadeTime = 0.2f) : base(fadeTime)
        {
            iCountOfStars   = countOfStars;
            iDamage         = damage;
            iGoldLooted     = goldLooted;
            iManaLooted     = manaLooted;
            iTrophies       = trophies;
        }
    }

}
