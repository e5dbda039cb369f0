/*
 * Shows one-off tutorial story popups while the profile's tutorial state is 1, driven by game
 * events and by direct calls from other code. Handlers subscribed in InitInternal react to ammo
 * research, castle room construction and scene loads. BattleEnded shows nothing itself: it raises
 * per-event counters in the profile or queues a boss-win line. The scene-load handler later reads
 * those counters and shows the matching hint. Most hints are guarded by a story-event flag in the
 * profile and marked once shown, so they appear at most once per profile. The end of the map scene
 * load also drives a two-step rate-the-app prompt.
 */
using UnityEngine;
using static DataManager.CastleDataManager;
using Valvatix.SocialEngine;

public class StoryManager : BaseSingletonObject
{
    /// <summary>
    /// Keys for the profile's per-event occurred flags and counters. FIRST_LOOSE_TO_BOSS,
    /// NO_PROJECTILES_UPGRADED and WE_CLAIM_THIS_LAND_BACK also serve as counters that BattleEnded
    /// increments.
    /// </summary>
    public enum StoryEvent
    {
        ALL_INITIAL_CLOUDS_BOUGHT = 0,
        FIRST_LOOSE_TO_BOSS,
        NO_PROJECTILES_UPGRADED,
        FIRST_PROJECTILE_UPGRADE,
        NEW_PROJECTILES_UNLOCKED,
        WE_CLAIM_THIS_LAND_BACK,
        OUR_FIRST_DEFENCE_LOG,
    }

    /// <summary>
    /// Armory level that triggers the new-projectiles hint. It is compared with == when an armory
    /// finishes construction, so only the build that reaches exactly level 2 shows it.
    /// </summary>
    static int ARMORY_ROOM_LEVEL_UNLOCKING_NEW_PROJECTILES = 2;

    /// <summary>
    /// Set by BattleEnded after a boss win and cleared at the next map scene END. The queued boss
    /// line waits until the map scene finishes loading.
    /// </summary>
    bool _bShowBossWinEventAfterSceneChange = false;
	/// <summary>
	/// Text ID for the deferred boss-win popup, built in BattleEnded from the boss throne level.
	/// </summary>
	string currentBossWinTextLockitID = string.Empty;

	#region Singleton implementation
	public StoryManager(){}
	~StoryManager(){}
	#endregion

    /// <summary>
    /// Subscribes the three handlers; each one must be removed again in DeinitInternal.
    /// </summary>
    protected override void InitInternal()
    {
        base.InitInternal();

        Singleton.ProjectileManager.OnAmmoResearchEvent += ProjectileManager_OnAmmoResearchEvent;
        Singleton.CastleManager.OnCastleRoomEvent += CastleManager_OnCastleRoomEvent;

        Singleton.ScenesManager.OnSceneLoad += ScenesManager_OnSceneLoad;
    }

    protected override void DeinitInternal()
    {
        // Unsubscribing happens only while Singleton reports itself valid, so the managers are not
        // touched after the container has become invalid.
        if (Singleton.IsValid)
        {
            Singleton.ProjectileManager.OnAmmoResearchEvent -= ProjectileManager_OnAmmoResearchEvent;
            Singleton.CastleManager.OnCastleRoomEvent -= CastleManager_OnCastleRoomEvent;
            Singleton.ScenesManager.OnSceneLoad -= ScenesManager_OnSceneLoad;
        }

        base.DeinitInternal();
    }

    /// <summary>
    /// Acts only at the END phase of the main or map scene and only while the tutorial state is 1.
    /// It returns early before the profile JSON exists, since every check below reads it.
    /// </summary>
    void ScenesManager_OnSceneLoad(ScenesManager.ESceneType scene, ScenesManager.LevelStatePhase phase)
    {
        if (Singleton.DataManager.ProfileManager.JSONData == null)
        {
            return;
        }

        if (Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == 1)
        {
            if (scene == ScenesManager.ESceneType.SCENE_MAIN && phase == ScenesManager.LevelStatePhase.END)
            {
                // Re-runs the upgrade check so that an upgrade made outside a research event still
                // yields the first-upgrade hint. It runs before the no-upgrade check below.
                ProjectileManager_OnAmmoResearchEvent();

                // The counter rises with each won NORMAL battle against a non-boss enemy, so this
                // hint shows after the fifth such win (counter 5 > 4).
                if (!Singleton.DataManager.ProfileManager.Viewer.HasStoryEventOccured(StoryManager.StoryEvent.WE_CLAIM_THIS_LAND_BACK) &&
                    Singleton.DataManager.ProfileManager.Viewer.GetStoryCounterValue(StoryEvent.WE_CLAIM_THIS_LAND_BACK) > 4)
                {
                    Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                        new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.GRANDALF_ANDRZEJ, StoryCharacterTextPopup.CharacterSide.LEFT, "HINT_TEXT8", 0.2f),
                        false);
                    Singleton.DataManager.ProfileManager.Writer.MarkStoryEventAsOccured(StoryEvent.WE_CLAIM_THIS_LAND_BACK);
                }

                // The counter rises with every non-boss battle that is lost or is not NORMAL.
                // After three of them (counter 3 > 2) the projectile levels are inspected.
                if (!Singleton.DataManager.ProfileManager.Viewer.HasStoryEventOccured(StoryManager.StoryEvent.NO_PROJECTILES_UPGRADED) && 
                    Singleton.DataManager.ProfileManager.Viewer.GetStoryCounterValue(StoryEvent.NO_PROJECTILES_UPGRADED) > 2) 
                {
                    System.Collections.Generic.List<CastleData.AmmoLevelsData> ammoList = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
                    bool bHasUpgradedProjectiles = false;
                    // A level above 1 on any ammo entry counts as upgraded; an empty list counts
                    // as not upgraded.
                    foreach (CastleData.AmmoLevelsData ammoData in ammoList)
                    {
                        if (ammoData.ProjectileLevel > 1)
                        {
                            bHasUpgradedProjectiles = true;
                            break;
                        }
                    }
                    // Both branches mark the event, so this inspection runs at most once whatever
                    // it finds.
                    if (!bHasUpgradedProjectiles)
                    {
                        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                            new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.GRANDALF_ANDRZEJ, StoryCharacterTextPopup.CharacterSide.LEFT, "HINT_TEXT5", 0.2f),
                            false);
                        Singleton.DataManager.ProfileManager.Writer.MarkStoryEventAsOccured(StoryManager.StoryEvent.NO_PROJECTILES_UPGRADED);
                    }
                    else
                    {
                        //by pass mark Story event if have up graded a projectile without our interference
                        Singleton.DataManager.ProfileManager.Writer.MarkStoryEventAsOccured(StoryManager.StoryEvent.NO_PROJECTILES_UPGRADED);
                    }
                }
            }
            else if (scene == ScenesManager.ESceneType.SCENE_MAP && phase == ScenesManager.LevelStatePhase.END)
            {
                // The counter rises with each boss loss in BattleEnded, so the first loss is
                // enough to show this hint.
                if (!Singleton.DataManager.ProfileManager.Viewer.HasStoryEventOccured(StoryManager.StoryEvent.FIRST_LOOSE_TO_BOSS) &&
                    Singleton.DataManager.ProfileManager.Viewer.GetStoryCounterValue(StoryEvent.FIRST_LOOSE_TO_BOSS) > 0)
                {
                    Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                        new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.SHIELDMAIDEN_GRAZYNKA, StoryCharacterTextPopup.CharacterSide.LEFT, "HINT_TEXT4", 0.2f),
                        false);
                    Singleton.DataManager.ProfileManager.Writer.MarkStoryEventAsOccured(StoryEvent.FIRST_LOOSE_TO_BOSS);
                }

				// The ask flag is cleared and saved first, so one map load consumes it whether or
				// not the prompt is shown.
				if( Singleton.DataManager.TemporaryManager.Viewer.AskUserToRateThisApp() == true )
				{
					Singleton.DataManager.TemporaryManager.Writer.SetAskUserToRateThisApp(false);
					Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();

					// Prompts only if the user has not rated and the ask count is below the
					// balance limit. For example, with a limit of 3, counts 0, 1 and 2 allow a
					// prompt. The count is raised and saved before the popup appears, so a
					// dismissed prompt still counts.
					if(Singleton.DataManager.ProfileManager.Viewer.DidUserRateThisApp() == false && 
						Singleton.DataManager.TemporaryManager.Viewer.GetAskUserToRateThisAppCounter() < Singleton.DataManager.BalconomyManager.Viewer.GetMaxRateUsRequests())
					{
						Singleton.DataManager.TemporaryManager.Writer.IncreaseAskUserToRateThisAppCounter(1);
						Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();

						// Declared as null first so the lambda can refer to itself and unsubscribe
						// on its first answer. Without that it would keep firing for later yes/no
						// popups that raise the same MessagePopup event.
						MessagePopup.YesNoChoosen AskIfEnjoyingApp = null;
						AskIfEnjoyingApp = ( bool bResult ) =>
						{
							Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= AskIfEnjoyingApp;
							if(bResult == true)
							{
								Singleton.BIManager.LogEvent<BIManager.ASK_USER_IF_ENJOYING_CASTLE>(BIManager.ASK_USER_IF_ENJOYING_CASTLE.ANSWER_YES);

								// The second question is asked only after a yes and uses the same
								// self-removing handler pattern.
								MessagePopup.YesNoChoosen AskToRateApp = null;
								AskToRateApp = ( bool answer ) =>
								{
									Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= AskToRateApp;
									if(answer == true)
									{
										Singleton.BIManager.LogEvent<BIManager.ASK_USER_TO_RATE_US>(BIManager.ASK_USER_TO_RATE_US.ANSWER_YES);
										// Opens the store page from GetReviewLink and records the
										// user as having rated. That stops all later prompts
										// through the DidUserRateThisApp check.
										Application.OpenURL(GetReviewLink());

										Singleton.DataManager.ProfileManager.Writer.SetUserRateThisApp();
									}
									else
									{
										Singleton.BIManager.LogEvent<BIManager.ASK_USER_TO_RATE_US>(BIManager.ASK_USER_TO_RATE_US.ANSWER_NO);
									}
								};

								// The handler is attached before ShowPopup so the answer to this
								// popup is caught.
								Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += AskToRateApp;

								Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,  
								                             new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_CUSTOM, MessagePopup.EMessegeType.MESSAGE_QUESTION, "", Singleton.TextManager.GetText("RATE_FEEDBACK"), true, 0.2f), false);
							}
							else
							{
								Singleton.BIManager.LogEvent<BIManager.ASK_USER_IF_ENJOYING_CASTLE>(BIManager.ASK_USER_IF_ENJOYING_CASTLE.ANSWER_NO);
							}
						};

						// Attached before the first popup is shown, for the same reason as the
						// inner handler.
						Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += AskIfEnjoyingApp;
						
						Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,  
						                             new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_CUSTOM, MessagePopup.EMessegeType.MESSAGE_QUESTION, "", Singleton.TextManager.GetText("RATE_ENJOYING"), true, 0.2f), false);	
					}
				}

				// Shows the boss line queued by BattleEnded once, then clears the flag.
				if( _bShowBossWinEventAfterSceneChange )
				{
					_bShowBossWinEventAfterSceneChange = false;
                    Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                       new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.ZLY_KROL, StoryCharacterTextPopup.CharacterSide.RIGHT, currentBossWinTextLockitID, 0.2f),
                       false);
				}
			}
        }
    }

    /// <summary>
    /// Shows the new-projectiles hint once, when an object with an ArmoryRoomEdit component
    /// finishes construction and the armory level equals
    /// ARMORY_ROOM_LEVEL_UNLOCKING_NEW_PROJECTILES. Other room events and levels leave the event
    /// unmarked, so a later build can still trigger it.
    /// </summary>
    void CastleManager_OnCastleRoomEvent(CastleManager.RoomEventType roomEventState, GameObject roomRef)
    {
        if (Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == 1)
        {
            if (roomRef != null && roomRef.GetComponent<ArmoryRoomEdit>() != null && roomEventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED)
            {
                if (!Singleton.DataManager.ProfileManager.Viewer.HasStoryEventOccured(StoryEvent.NEW_PROJECTILES_UNLOCKED))
                {
                    Debug.LogWarning(Singleton.DataManager.CastleManager.Viewer.GetArmoryRoomLevel());
                    if (Singleton.DataManager.CastleManager.Viewer.GetArmoryRoomLevel() == ARMORY_ROOM_LEVEL_UNLOCKING_NEW_PROJECTILES)
                    {
                        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                            new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.KOWAL_JUZEK, StoryCharacterTextPopup.CharacterSide.LEFT, "HINT_TEXT7", 0.2f),
                            false);
                        Singleton.DataManager.ProfileManager.Writer.MarkStoryEventAsOccured(StoryEvent.NEW_PROJECTILES_UNLOCKED);
                    }
                } 
            }
        }
    }

    /// <summary>
    /// Shows the first-upgrade hint once any ammo entry is above level 1. It is called on research
    /// events and at the end of each main scene load. While nothing is upgraded the event stays
    /// unmarked and the check repeats.
    /// </summary>
    void ProjectileManager_OnAmmoResearchEvent()
    {
        if (Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == 1)
        {
            if (!Singleton.DataManager.ProfileManager.Viewer.HasStoryEventOccured(StoryEvent.FIRST_PROJECTILE_UPGRADE))
            {
                System.Collections.Generic.List<CastleData.AmmoLevelsData> ammoList = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
                bool bHasUpgradedProjectiles = false;
                foreach (CastleData.AmmoLevelsData ammoData in ammoList)
                {
                    if (ammoData.ProjectileLevel > 1)
                    {
                        bHasUpgradedProjectiles = true;
                        break;
                    }
                }
                if (bHasUpgradedProjectiles)
                {
                    Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                    new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.KOWAL_JUZEK, StoryCharacterTextPopup.CharacterSide.LEFT, "HINT_TEXT6", 0.2f),
                    false);
                    Singleton.DataManager.ProfileManager.Writer.MarkStoryEventAsOccured(StoryEvent.FIRST_PROJECTILE_UPGRADE);
                }
            } 
        }
    }

    public void InitialCloudsBoughtCheck()
    {
        // Public check for the cloud hint. It shows the hint once, when every cloud from the first
        // radar range down to 1 is uncovered and the explorer room is still at level 0.
        if (Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == 1)
        {
            if (!Singleton.DataManager.ProfileManager.Viewer.HasStoryEventOccured(StoryEvent.ALL_INITIAL_CLOUDS_BOUGHT))
            {
                bool bIsEveryCloudBought = true;
                int range = Singleton.DataManager.BalconomyManager.Viewer.GetRadarCloudRange(0);
                // Counts down from range to 1, so cloud 0 is not checked; for example, range 3
                // checks clouds 3, 2 and 1. A range of 0 or less skips the loop and leaves the
                // flag true.
                for (int i = range; i > 0; --i)
                {
                    if (!Singleton.DataManager.ProfileManager.Viewer.IsCloudUncovered(i))
                    {
                        bIsEveryCloudBought = false;
                    }
                }
                // If the explorer room is above level 0, the event is not marked and later calls
                // check again.
                if (bIsEveryCloudBought && Singleton.DataManager.ProfileManager.Viewer.GetExplorerRoomLevel() == 0)
                {
                    Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                        new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.SHIELDMAIDEN_GRAZYNKA, StoryCharacterTextPopup.CharacterSide.LEFT, "HINT_TEXT1", 0.2f),
                        false);
                    Singleton.DataManager.ProfileManager.Writer.MarkStoryEventAsOccured(StoryEvent.ALL_INITIAL_CLOUDS_BOUGHT);
                }
            } 
        }
    }

    public void UncoverBossCloud()
    {
        // Shows the boss line on every call during the tutorial. No story event is marked, so it
        // can repeat.
        if (Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == 1)
        {
            Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.ZLY_KROL, StoryCharacterTextPopup.CharacterSide.RIGHT, "HINT_BOSS_TEXT1", 0.2f),
                false);
        }
    }

    public void ClickBossHiddenCastle()
    {
        // Like UncoverBossCloud, this marks no story event and shows the hint on every call during
        // the tutorial.
        if (Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == 1)
        {
            Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP,
                new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.SHIELDMAIDEN_GRAZYNKA, StoryCharacterTextPopup.CharacterSide.LEFT, "HINT_TEXT3", 0.2f),
                false);
        }
    }

    public void BattleEnded(BasicEnemyUserData enemyData, int EndStarCount, BattleManager.BattleTypeEnum battleType)
    {
        if (Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == 1)
        {
            // Boss enemies are recognised by "BOSS" in their profile type. Any EndStarCount above
            // 0 counts as a win.
            if (enemyData.profileType.Contains("BOSS"))
            {
                if (EndStarCount > 0)
                {
                    // For example, throne level 1 gives HINT_BOSS_TEXT2. The popup itself waits
                    // for the next map scene END.
                    currentBossWinTextLockitID = "HINT_BOSS_TEXT" + (int)(enemyData.throneLevel + 1);
                    _bShowBossWinEventAfterSceneChange = true;
                }
                else
                {
                    Singleton.DataManager.ProfileManager.Writer.IncreaseStoryCounterValue(StoryEvent.FIRST_LOOSE_TO_BOSS);
                }
            }
            else
            {
                // Non-boss wins count only in NORMAL battles. Every loss, and every non-NORMAL
                // battle won or not, raises the no-upgrade counter instead.
                if (EndStarCount > 0 && battleType == BattleManager.BattleTypeEnum.NORMAL)
                {
                    Singleton.DataManager.ProfileManager.Writer.IncreaseStoryCounterValue(StoryEvent.WE_CLAIM_THIS_LAND_BACK);

                }
                else
                {
                    Singleton.DataManager.ProfileManager.Writer.IncreaseStoryCounterValue(StoryEvent.NO_PROJECTILES_UPGRADED);
                }
            }
        }
    }

	public string GetReviewLink()
	{
		// Store page URI that the rate prompt opens when the user answers yes.
		return "market://details?id=com.Valvatix.CastleRevenge";
	}
}
