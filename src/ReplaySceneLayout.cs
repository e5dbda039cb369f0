/*
 * Drives the replay screen's GUI. It mirrors ReplayManager's loot, star, damage and pause events
 * onto counters, a star row and a damage label, and animates flying resources and stars. Start
 * subscribes the four handlers and builds the initial layout through InitializeLayout, which the
 * restart button calls again to reset the screen. Update refreshes the remaining-time label each
 * frame while playing, and swaps play and pause for restart when time reaches zero. Button clicks
 * start, speed up, pause, restart or leave the replay, and every click is then forwarded to
 * GameManager.
 */
using UnityEngine;

public class ReplaySceneLayout : SceneGuiLayoutBase
{	
	// gold and mana taken
	public GameObject BattleResult;
	
	// resources
	public GameObject FlyingResourcePrefabRef;
	public GameObject FlyingStarControl;
	public TextFieldExtension DamageResult;
	
	// enemy
	public GameObject EnemyBanner;
	
	// player
	public TextFieldExtension ReplayTimer;
	
	// resources
	public ResourceControl PlayerGold;
	public ResourceControl PlayerMana;
	public ResourceControl EnemyGold;
	public ResourceControl EnemyMana;

    public GameObject StarsContainer;

    // time sequence
	public GameObject PlayButtonLabel;
    public GameObject PlayButtonIco;
    public GameObject QuitButtonIco;
	
	// replay control buttons
	public GameObject buttonPlay;
	public GameObject buttonPause;
	public GameObject buttonRestart;

    #region UnityExtension

    /////////////////////////////////////////////////////////
    protected override void Awake()
    {
        base.Awake();
    }
	
	/////////////////////////////////////////////////////////
	// Use this for initialization
	protected override void Start ()
	{
        base.Start();

        // Removing first is harmless when nothing is attached. It keeps this instance from holding
        // two copies of a handler if Start runs again.
        Singleton.ReplayManager.OnLootChange -= OnLootChange;
        Singleton.ReplayManager.OnBattleStarsCountChange -= OnStarsChange;
        Singleton.ReplayManager.OnBattleDamageCountChange -= OnDamageChange;
        Singleton.ReplayManager.OnPaused -= OnReplayPaused;

        Singleton.ReplayManager.OnLootChange += OnLootChange;
        Singleton.ReplayManager.OnBattleStarsCountChange += OnStarsChange;
        Singleton.ReplayManager.OnBattleDamageCountChange += OnDamageChange;
        Singleton.ReplayManager.OnPaused += OnReplayPaused;

        InitializeLayout ();
	}

    /////////////////////////////////////////////////////////
    protected override void OnDestroy()
    {
        // Base teardown runs first here, and handlers are removed only while Singleton is still
        // valid.
        base.OnDestroy();

        if (Singleton.IsValid)
        {
            Singleton.ReplayManager.OnLootChange -= OnLootChange;
            Singleton.ReplayManager.OnBattleStarsCountChange -= OnStarsChange;
            Singleton.ReplayManager.OnBattleDamageCountChange -= OnDamageChange;
            Singleton.ReplayManager.OnPaused -= OnReplayPaused;
        }
    }

    /////////////////////////////////////////////////////////
    private void InitializeLayout()
    {
        // showing initial loot
        PlayerGold.SetResourceButton(Singleton.ReplayManager.LootedGold, 0, false);
        // Counters start from ReplayManager's looted and to-loot totals, with a capacity of 0
        // passed for all four.
        PlayerMana.SetResourceButton(Singleton.ReplayManager.LootedMana, 0, false);

        EnemyGold.SetResourceButton(Singleton.ReplayManager.GoldToLoot, 0, false);
        EnemyMana.SetResourceButton(Singleton.ReplayManager.ManaToLoot, 0, false);

        // The restart button also runs this method, so every value here is reset, not just
        // initialised: speed label 1X, damage 0, play and pause on, restart off.
        PlayButtonLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("1X", false, false, false, false);
		
		// showing enemy info
        UpdateEnemyInfo();
		
		// damage
		OnDamageChange(0);
		
		// showing buttons
		buttonPlay.GetComponent<BaseControl>().Activate(true);
		buttonPause.GetComponent<BaseControl>().Activate(true);
		buttonRestart.GetComponent<BaseControl>().Activate(false);

        // When IsPlaying is false this switches to the play icon; otherwise it shows 1X.
        SetPlayButtonTextLabel(1f);

        // The quit icon matches the scene the replay returns to. Any other return scene leaves the
        // icon unchanged.
        switch (Singleton.ScenesManager.GetReturnSceneType())
        {
            case ScenesManager.ESceneType.SCENE_MAIN:
                Usefull.Sprite.ChangeSprite(QuitButtonIco, "myCastleIco", "");
                break;
            case ScenesManager.ESceneType.SCENE_MAP:
                Usefull.Sprite.ChangeSprite(QuitButtonIco, "mapIco", "");
                break;
        }
    }

    private void OnStarsChange(int countOfStars)
    {
        // Zero or negative counts change nothing. Stars 1 to count-1 are lit at once and the star
        // for the new count receives the flying star. For example, a count of 3 lights Star_1 and
        // Star_2 and flies to Star_3. Counts above 3 light the earlier stars but start no flight.
        if (countOfStars > 0)
        {
            // light on all stars from first to one before current
            for (int starIdx = 0; starIdx < countOfStars - 1; starIdx++)
            {
                GameObject oneStar = StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_" + (starIdx + 1));
                Usefull.Sprite.ChangeSprite(oneStar, "star01", "");
            }

            switch (countOfStars)
            {
                case 1:
                    FlyingStarControl.GetComponent<FlyingStarControl>().Init(StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_1"));
                    break;

                case 2:
                    FlyingStarControl.GetComponent<FlyingStarControl>().Init(StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_2"));
                    break;

                case 3:
                    FlyingStarControl.GetComponent<FlyingStarControl>().Init(StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_3"));
                    break;
            }
        }
    }

    private void OnDamageChange(int damageDealt)
    {
        // {0,5:0} right-aligns the integer in five characters. For example, 42 gives three spaces,
        // then 42%, then the localized BATTLEINFO text.
        string finalDamage = string.Format("{0,5:0}% " + Singleton.TextManager.GetText("BATTLEINFO"), damageDealt);
        DamageResult.SetTextOnLabel(finalDamage, false, false, false, false);
    }
    
    private void OnLootChange(int playerGold, int playerMana, int goldToSteal, int manaToSteal, int stolenGold, int stolenMana, Vector3 roomPos)
    {
        PlayerGold.SetResourceButton(playerGold, 0, false); 
        PlayerMana.SetResourceButton(playerMana, 0, false); 
        
        // Enemy counters show what is left to take. For example, goldToSteal 1000 and playerGold
        // 300 show 700.
        EnemyGold.SetResourceButton(goldToSteal - playerGold, 0, false); 
        EnemyMana.SetResourceButton(manaToSteal - playerMana, 0, false);

        // One flying resource is spawned at the room position on every call. The branches below
        // pick its target counter and sounds from which resource was stolen.
        FlyingResourceControl flyingResourceControl = Instantiate(FlyingResourcePrefabRef.gameObject).GetComponent<FlyingResourceControl>();
        flyingResourceControl.transform.position = roomPos;

        if (stolenGold > 0 && stolenMana == 0)
        {
            SoundManager.PlaySFX("fxGuiGoldCollect", false, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            flyingResourceControl.Init(PlayerGold.gameObject);
        }
        else if (stolenMana > 0 && stolenGold == 0)
        {
            SoundManager.PlaySFX("fxGuiManaCollect", false, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            flyingResourceControl.Init(PlayerMana.gameObject);
        }
        else if (stolenGold > 0 && stolenMana > 0)
        {
            // When both were stolen, both sounds play and the first instance flies to gold. A
            // second one, spawned at the same room, flies to mana.
            SoundManager.PlaySFX("fxGuiManaCollect", false, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            SoundManager.PlaySFX("fxGuiGoldCollect", false, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            flyingResourceControl.Init(PlayerGold.gameObject);

            FlyingResourceControl flyingResourceControl2 = Instantiate(FlyingResourcePrefabRef.gameObject).GetComponent<FlyingResourceControl>();
            flyingResourceControl2.transform.position = roomPos;
            flyingResourceControl2.Init(PlayerMana.gameObject);
        }
    }
	
	private void OnReplayPaused(bool paused)
	{
        // The paused argument is not read. The label follows Time.timeScale and
        // ReplayManager.IsPlaying instead.
        SetPlayButtonTextLabel(Time.timeScale);
	}

    /////////////////////////////////////////////////////////
    protected override void ShowInternal(float fadingTime)
    {
        base.ShowInternal(fadingTime);
    }

    /////////////////////////////////////////////////////////
    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }
    #endregion
	
    #region SceneLayoutBase
    /////////////////////////////////////////////////////////
	// Update is called once per frame
	protected override void Update() 
	{
        base.Update();
		
		// While playing, the timer label shows the remaining seconds as formatted by Usefull.Time,
		// every frame.
		if (Singleton.ReplayManager.IsPlaying == true)
		{
			float timerValue = Singleton.ReplayManager.GetReplayRemainingTimeInSeconds();
			ReplayTimer.SetTextOnLabel(Usefull.Time.GetTimeToShowFromSeconds(timerValue),false , false, false, false);
		}
		else if (Singleton.ReplayManager.GetReplayRemainingTimeInSeconds() == 0)
		{
			// When not playing with exactly zero time left, play and pause hide and restart shows.
			// This repeats every frame while in that state.
			buttonPlay.GetComponent<BaseControl>().Hide(0.2f);
			buttonPause.GetComponent<BaseControl>().Hide(0.2f);
			buttonRestart.GetComponent<BaseControl>().Show(0.2f);
		}
	}
	
    private void SetPlayButtonTextLabel(float timeScale)
    {
        // Not playing shows the icon. Playing shows the speed text, which changes only for scales
        // 1, 2 and 4; any other scale leaves the previous text in place.
        if (Singleton.ReplayManager.IsPlaying == false)
        {
            PlayButtonLabel.GetComponent<BaseControl>().Activate(false);
            PlayButtonIco.GetComponent<BaseControl>().Activate(true);
        }
        else
        {
            PlayButtonLabel.GetComponent<BaseControl>().Activate(true);
            PlayButtonIco.GetComponent<BaseControl>().Activate(false);

            if (timeScale == 1f)
                PlayButtonLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("1X", false, false, false, false);
            else if (timeScale == 2f)
                PlayButtonLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("2X", false, false, false, false);
            else if (timeScale == 4f)
                PlayButtonLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("4X", false, false, false, false);
        }
    }
    #endregion

    #region Gui
    /////////////////////////////////////////////////////////
    // update enemy banner
    private void UpdateEnemyInfo()
    {
        string sRankTitle = Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(Singleton.ReplayManager.EnemyTrophiesCount);

        EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyName").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.ReplayManager.EnemyDisplayName, true, false, false, false);
        EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyTitle").GetComponent<TextFieldExtension>().SetTextOnLabel(sRankTitle, false, false, false, false);
        EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyPagon").GetComponent<PagonControl>().SetPagon(Singleton.ReplayManager.EnemyTrophiesCount);
    }
    #endregion

    #region Actions
    /////////////////////////////////////////////////////////
    protected override void OnPageButtonClick(GameObject button)
	{
        base.OnPageButtonClick(button);

 		switch (button.name)
		{
			case "buttonPlay":
				// The first press starts the replay. Later presses while playing pass false to
				// ChangeTimeScale. Both branches use the returned scale for the label.
				if (Singleton.ReplayManager.IsPlaying == false)
				{
					Singleton.ReplayManager.StartReplaying();
                    SetPlayButtonTextLabel(Singleton.ReplayManager.ChangeTimeScale(true));
				}
				else
				{
                    SetPlayButtonTextLabel(Singleton.ReplayManager.ChangeTimeScale(false));
				}
				break;
				
			case "buttonPause":
				Singleton.ReplayManager.PauseReplaying();
                // The label goes through SetPlayButtonTextLabel, so what appears depends on
                // IsPlaying after the pause, not on the 1f alone.
                SetPlayButtonTextLabel(1f);
				break;
			case "buttonRestart":
				// Stop, restart, then InitializeLayout, which resets counters, damage, speed label
				// and buttons to their starting state.
				Singleton.ReplayManager.StopReplaying(false);
				Singleton.ReplayManager.RestartReplaying();
				InitializeLayout();
				break;
            case "buttonQuit":
                // Notification registration is skipped when that popup is null. The castle source
                // is set before returning to the base scene.
                Singleton.ReplayManager.StopReplaying(true);
                if( Singleton.GuiManager.Popups.NotificationPopup != null )
                    Singleton.GuiManager.Popups.NotificationPopup.RegisterOnSceneChangeToShowNotification();
                Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);
                Singleton.ScenesManager.ReturnToBaseScene();
                break;
        }
		// Runs after the switch for every button, including names not handled above.
		Singleton.GameManager.OnGuiButtonPressed(button);
	}

    #endregion
}
