/*
 * Fills one row of the notification popup's list from the FightNotificationLogic entry matching
 * the row index for the popup's current tab. The row shows result text and colors by attack or
 * defence and by win or loss. It also shows the player, loot, trophies, elapsed time, stars and
 * used projectiles, and chooses which replay or revenge buttons or "not available" markers appear.
 * It stores the notification id, player id and replay id for the click handlers. Those handlers
 * fetch a replay, start a revenge battle, or open the player's profile. Server callbacks hide the
 * waiting curtain, then change scene or push the enemy castle data to the profile manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationControl : BaseSlideControl
{
	public Color winColor;
	public Color winSecondaryColor;
	public Color loseColor;
	public Color loseSecondaryColor;
	public Color colorBackgroundEven;
	public Color colorBackgroundOdd;
	public GameObject ResultColorBackground;
	public GameObject ResultColorBackgroundGradient;
	
	public TextFieldExtension ResultMainLabel;
	public TextFieldExtension PlayerNameLabel;
	public TextFieldExtension PlayerClanLabel;
	public TextFieldExtension LootedGoldLabel;
	public TextFieldExtension LootedManaLabel;
	public TextFieldExtension PlayerTrophiesLabel;
	public TextFieldExtension ResultTrophiesLabel;
	public TextFieldExtension ResultPrcentageLabel;
	public TextFieldExtension TimeSinceLabel;
	
	public GameObject ProjectileListElementPrefab;
	public GameObject RevengeButton;
	public GameObject ReplayButton;
	public GameObject ReplayNotAvaliable;
	public GameObject RevengeNotAvaliable;
	public GameObject RightContainer;
	
	public GameObject AmmoContainer;
	public GameObject PagonControl;
	public GameObject NotificationBackground;
	
	/// <summary>
	/// Set by SetButtonID and read by the revenge and profile handlers; both stay empty until a row
	/// has been filled.
	/// </summary>
	private string NotificationPlayerID = string.Empty;
	private string NotificationId = string.Empty;
	public List<GameObject> ResultStars;
	
	/// <summary>
	/// Only assigned when a notification has a replay id. In any other case the replay button is
	/// hidden, so this value is never requested.
	/// </summary>
	private string _replayID;
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override void SetButtonID(int iButton)
	{
		base.SetButtonID(iButton);
		// An index past the end of the current tab's list deactivates the row. For example, with 5
		// rows and 3 notifications, rows 3 and 4 are hidden.
		if(iButton >= FightNotificationLogic.GetList(Singleton.GuiManager.Popups.NotificationPopup.GetCurrentTab()).Count)
		{
			this.Activate(false);
		}
		else
		{
			FightNotificationLogic.SingleNotification tempSingleNoti = FightNotificationLogic.GetList(Singleton.GuiManager.Popups.NotificationPopup.GetCurrentTab())[iButton];
			// All four right-side controls start hidden so nothing from an earlier SetButtonID
			// call carries over. The category branches then enable what applies.
			this.ReplayNotAvaliable.GetComponent<BaseControl>().Activate(false);
			this.RevengeNotAvaliable.GetComponent<BaseControl>().Activate(false);
			this.RevengeButton.GetComponent<BaseControl>().Activate(false);
			this.ReplayButton.GetComponent<BaseControl>().Activate(false);
			switch(tempSingleNoti.NotificationType)
			{
			case NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK:
			{
				switch(tempSingleNoti.ResultType)
				{
				case NotificationPopup.EResult.WIN:
					this.ResultMainLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("ATTACKWIN"), true, false, false, false);
					this.ResultColorBackground.GetComponent<BaseGraphicControl>().SetColor(this.winColor, true, true, false);
					this.ResultColorBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(this.winSecondaryColor, true, true, false);
					break;
				case NotificationPopup.EResult.LOSS:
					this.ResultMainLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("ATTACKLOSE"), true, false, false, false);
					this.ResultColorBackground.GetComponent<BaseGraphicControl>().SetColor(this.loseColor, true, true, false);
					this.ResultColorBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(this.loseSecondaryColor, true, true, false);
					break;
				default:
					break;
				}
				// Attack rows never offer revenge.
				this.RevengeButton.GetComponent<BaseControl>().Activate(false);
				this.RevengeNotAvaliable.GetComponent<BaseControl>().Activate(false);
				this.RightContainer.GetComponent<BaseControlContainer>().AlignControls(false);
				break;
			}
			case NotificationPopup.ENotificationCategory.NOTIFICATION_DEFENCE:
			{
				switch(tempSingleNoti.ResultType)
				{
				case NotificationPopup.EResult.WIN:
					this.ResultMainLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("DEFENCEKWIN"), true, false, false, false);
					this.ResultColorBackground.GetComponent<BaseGraphicControl>().SetColor(this.winColor, true, true, false);
					this.ResultColorBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(this.winSecondaryColor, true, true, false);
					break;
				case NotificationPopup.EResult.LOSS:
					this.ResultMainLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("DEFENCELOSE"), true, false, false, false);
					this.ResultColorBackground.GetComponent<BaseGraphicControl>().SetColor(this.loseColor, true, true, false);
					this.ResultColorBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(this.loseSecondaryColor, true, true, false);
					break;
				default:
					break;
				}
				// Defence rows show the revenge button by default. The already-done check further
				// down can swap it for the not-available marker.
				this.RevengeButton.GetComponent<BaseControl>().Activate(true);
				this.RightContainer.GetComponent<BaseControlContainer>().AlignControls(false);
				break;
			}
			default:
				break;
			}
			this.NotificationId = tempSingleNoti.NotificationId;
			this.NotificationPlayerID = tempSingleNoti.PlayerID;
			this.PlayerNameLabel.SetTextOnLabel(tempSingleNoti.PlayerName, true, false, false, false);
			this.PlayerClanLabel.SetTextOnLabel(tempSingleNoti.PlayerClan, true, false, false, false);
			this.LootedGoldLabel.SetTextOnLabel(tempSingleNoti.Gold.ToString(), true, false, false, false);
			this.LootedManaLabel.SetTextOnLabel(tempSingleNoti.Mana.ToString(), true, false, false, false);
			this.PlayerTrophiesLabel.SetTextOnLabel(tempSingleNoti.PlayerTrophies.ToString(), true, false, false, false);
			this.ResultTrophiesLabel.SetTextOnLabel(tempSingleNoti.TrophiesGet.ToString(), true, false, false, false);
			// Elapsed time is real UTC now minus the notification timestamp.
			this.SetTime(Singleton.TimeMachine.GetRealUtcTime().Subtract(tempSingleNoti.Timestamp));
			this.LightUpStars(tempSingleNoti.StarCount);
			this.ResultPrcentageLabel.SetTextOnLabel(tempSingleNoti.Percentage.ToString() + "%", true, false, false, false);
			this.PagonControl.GetComponent<PagonControl>().SetPagon(tempSingleNoti.PlayerTrophies);
			this.RefreshProjectileList(tempSingleNoti.UsedProjectiles);
			// A null or empty replay id shows the replay-not-available marker instead of the
			// replay button.
			if(string.IsNullOrEmpty(tempSingleNoti.Replay))
			{
				this.ReplayButton.GetComponent<BaseControl>().Activate(false);
				this.ReplayNotAvaliable.GetComponent<BaseControl>().Activate(true);
				this.RightContainer.GetComponent<BaseControlContainer>().AlignControls(false);
			}
			else
			{
				this._replayID = tempSingleNoti.Replay;
				this.ReplayButton.GetComponent<BaseControl>().Activate(true);
				this.ReplayNotAvaliable.GetComponent<BaseControl>().Activate(false);
				this.RightContainer.GetComponent<BaseControlContainer>().AlignControls(false);
			}
			// Overrides the revenge state set above when revenge was already taken and the current
			// tab is defences.
			if(tempSingleNoti.IsRevengeAlreadyDone && Singleton.GuiManager.Popups.NotificationPopup.GetCurrentTab() == NotificationPopup.ENotificationCategory.NOTIFICATION_DEFENCE)
			{
				this.RevengeButton.GetComponent<BaseControl>().Activate(false);
				this.RevengeNotAvaliable.GetComponent<BaseControl>().Activate(true);
				this.RightContainer.GetComponent<BaseControlContainer>().AlignControls(false);
			}
			// Alternates row backgrounds by index: rows 0, 2, 4 use the even color and rows 1, 3
			// use the odd color.
			if(this._iButtonID % 2 == 0)
			{
				this.NotificationBackground.GetComponent<BaseGraphicControl>().SetColor(this.colorBackgroundEven, true, true, false);
			}
			else
			{
				this.NotificationBackground.GetComponent<BaseGraphicControl>().SetColor(this.colorBackgroundOdd, true, true, false);
			}
			this.RefreshParentVieprort();
		}
	}
	
	/// <summary>
	/// Always activates the first three entries of ResultStars, so the list must hold at least
	/// three. The first HowMany use "star01" and the rest use "star02". With HowMany=2 the stars
	/// are star01, star01, star02; values of 3 or more light all three, and 0 or less light none.
	/// </summary>
	private void LightUpStars(int HowMany)
	{
		for(int i=0; i<3; i++)
		{
			this.ResultStars[i].GetComponent<BaseControl>().Activate(true);
			if(i < HowMany)
			{
				Usefull.Sprite.ChangeSprite(this.ResultStars[i], "star01", string.Empty);
			}
			else
			{
				Usefull.Sprite.ChangeSprite(this.ResultStars[i], "star02", string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Shows the time elapsed since the battle, followed by a suffix text.
	/// </summary>
	private void SetTime(TimeSpan timeSinceBattle)
	{
		string timeLabelString = Usefull.Time.GetFormattedTimeWith2SignificantUnitsForCounter(timeSinceBattle);
		timeLabelString += " " + Singleton.TextManager.GetText("NOTIFTIMESTAMP");
		this.TimeSinceLabel.SetTextOnLabel(timeLabelString, true, false, false, false);
	}
	
	/// <summary>
	/// The slot count comes from the container's alignedControls. Slots beyond the list are hidden,
	/// and projectiles beyond the slot count are not shown. With 4 slots and 2 projectiles, slots 0
	/// and 1 are filled and slots 2 and 3 are hidden.
	/// </summary>
	private void RefreshProjectileList(List<PlayerJSONProfile.CastleData.AmmoStoredData> projectilesUsedList)
	{
		int childNumber = this.AmmoContainer.GetComponent<BaseControlContainer>().alignedControls.Length;
		for(int i=0; i<childNumber; i++)
		{
			if(i >= projectilesUsedList.Count)
			{
				this.AmmoContainer.GetComponent<BaseControlContainer>().alignedControls[i].GetComponent<BaseControl>().Activate(false);
			}
			else
			{
				this.AmmoContainer.GetComponent<BaseControlContainer>().alignedControls[i].GetComponent<BaseControl>().Activate(true);
				this.AmmoContainer.GetComponent<BaseControlContainer>().alignedControls[i].GetComponent<NotificationProjectileElementControl>().SetProjectile(projectilesUsedList[i]);
			}
		}
		this.AmmoContainer.GetComponent<BaseControlContainer>().AlignControls(false);
	}
	
	/// <summary>
	/// Does nothing unless the player has some projectile in storage. BattleType is set to REVENGE
	/// before the request goes out, and the search curtain covers the wait. Errors go to
	/// BattleUserLogic's handler.
	/// </summary>
	private void OnRevengeClicked()
	{
		if (Singleton.ProjectileManager.HasPlayerAnyProjectilesInStorage())
		{
			Debug.Log("User Name = " + NotificationPlayerID);
			Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.REVENGE;
			Usefull.Request.PostStartBattle(this.NotificationPlayerID, this.NotificationId, this.OnBattleRevangeUserDataComplete, BattleUserLogic.OnBattleUserDataError);
			Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
			
			// Log BI Start battle from notification
			Singleton.BIManager.LogEvent(BIManager.USER_ATTACK_BAEVENT.ATTACK_FROM_REVENGE);
			Singleton.BIManager.LogEvent(BIManager.USER_ATTACK_MASTER_BAEVENT.ATTACK);
		}
	}
	
	protected override void OnInternalButtonClick(GameObject button)
	{
		base.OnInternalButtonClick(button);
		// Dispatches on the clicked child's GameObject name, so these strings must match the
		// object names in the row.
		switch(button.name)
		{
		case "ReplayButton":
			Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.WAIT_FOR_REPLAY);
			Usefull.Request.GetReplay(this._replayID, this.OnGetReplayComplete, this.OnGetReplayError);
			break;
		case "RevengeButton":
			this.OnRevengeClicked();
			break;
		case "Player":
			{
				// Opening a profile is blocked while the tutorial runs. The notification popup is
				// hidden first, using the same 0.2 duration the profile popup receives.
				if(!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
				{
					if (Singleton.GuiManager.Popups.NotificationPopup.IsShowOrShowInProgress())
					{
						Singleton.GuiManager.Popups.NotificationPopup.Hide(0.2f);
					}
					Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROFILE_POPUP, new ProfilePopup.ProfilePopupParams(null, this.NotificationPlayerID, 0.2f), true);
				}
			}
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// The curtain is hidden whether or not the replay bytes decode. On success, the castle source
	/// is switched to replay before the scene change.
	/// </summary>
	private void OnGetReplayComplete(ServerRequest request)
	{
		ReplayWebData data = request.GetData<ReplayWebData>();
		if(Singleton.ReplayManager.InitializeReplayFromByteArray(data.replay))
		{
			Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.WAIT_FOR_REPLAY);
			Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_REPLAY);	
			Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_REPLAY);
		}
		else
		{
			Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.WAIT_FOR_REPLAY);
			Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_4"), Color.red, true);
		}
	}
	
	private void OnGetReplayError(ErrorDataJSON error)
	{
		Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.WAIT_FOR_REPLAY);
		Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_4"), Color.red, true);
	}
	
	/// <summary>
	/// Builds the enemy data with the clan fixed to "No clan" and hands it, with trophies to earn
	/// and fight history, to BattleManager. When the user is present, it plays the enter sound and
	/// pushes the rooms, the layout at index activeLayout, and the resources as a BATTLE-usage
	/// successful sync pull.
	/// </summary>
	public void OnBattleRevangeUserDataComplete(ServerRequest request)
	{
		StartBattleResponse tempGetEnemyResponse = request.GetData<StartBattleResponse>();
		BasicEnemyUserData enemyUserData = BasicEnemyUserData.FabricateBaseEnemyUserData(tempGetEnemyResponse.enemy.defenderID, tempGetEnemyResponse.enemy.user.userId, tempGetEnemyResponse.enemy.user.username, "No clan", tempGetEnemyResponse.enemy.user.profileType, tempGetEnemyResponse.enemy.user.trophies, tempGetEnemyResponse.enemy.user.gold, tempGetEnemyResponse.enemy.user.mana, tempGetEnemyResponse.enemy.user.level, tempGetEnemyResponse.enemy.user.throneLevel);
				
		Singleton.BattleManager.SetEnemyProfileData(enemyUserData, tempGetEnemyResponse.enemy.trophiesToEarn, tempGetEnemyResponse.fightHistory);	

		if(tempGetEnemyResponse.enemy.user != null)
		{
			SoundManager.PlaySFX(SoundManager.Load("fxGuiEnterBattle"), false, false, 0f, float.MaxValue, float.MaxValue, new Vector3(), (SoundManager.SongCallBack)null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
			List<PlayerJSONProfile.CastleData.RoomData> rooms = tempGetEnemyResponse.enemy.user.castle.roomsList;
			Singleton.DataManager.ProfileManager.CallOnCastleDataSyncPullEvent(rooms, tempGetEnemyResponse.enemy.user.castle.layout[tempGetEnemyResponse.enemy.user.castle.activeLayout], tempGetEnemyResponse.enemy.user.castle.resourcesList, DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_SUCCESSFUL, DataManager.ProfileDataManager.ProfileDataPullUsage.BATTLE);
		}
	}
}
