/*
 * Runs one attack on an enemy castle, from the battle scene loading to the result. Once the scene
 * has loaded, Update counts down the pre-battle timer, and BeginBattle then records the enemy's
 * non-fortification rooms and starts the battle clock. During the fight, room-destroyed events
 * recompute the percentage destroyed and the stars earned. Loot callbacks track gold, mana and
 * production-room takings, and fired projectiles are counted for a combo achievement. Outside TEST
 * battles, progress is posted to the server every ten seconds. EndBattle turns the final
 * percentage and throne state into stars and trophies, settles resources, posts the result,
 * updates profile stats and achievements, and shows the summary popup after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleManager : BaseSingletonObject
{
    public delegate void BattleEndConditionDetectedEvent();

    public delegate void BattleBeginEvent();

    public delegate void BattleDamageCountChange(float result);

    public delegate void BattleStarsCountChange(int stars);

    public delegate void ChangeBattleSceneLayout();

    public delegate void BattleManagerShowSummaryPopup();

    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event BattleEndConditionDetectedEvent OnBattleEndConditionDetected = delegate { };

    public event BattleBeginEvent OnBattleBegin = delegate { };

    public event BattleManagerShowSummaryPopup OnBattleManagerShowSummaryPopup = delegate { };

    public event BattleDamageCountChange OnBattleDamageCountChange = delegate { };

    public event BattleStarsCountChange OnBattleStarsCountChange = delegate { };

    public event ChangeBattleSceneLayout ChangeBattleLayout = delegate { };

    public event ChangeBattleSceneEnemyPlayerData ChangeBattleData = delegate { };

    public delegate void ChangeBattleSceneEnemyPlayerData(BasicEnemyUserData data);

    /// <summary>
    /// Pairs a target object with its current and maximum hit points.
    /// </summary>
    public struct HealthBarEvent
    {
        public GameObject HealthBarTarget;
        public float currHp;
        public float maxHp;

        public HealthBarEvent(GameObject target, float curr, float max)
        {
            HealthBarTarget = target;
            currHp = curr;
            maxHp = max;
        }
    }

    public enum ScoutTypeEnum
    {
        VISIT_SCOUT,
        RANDOM_USER_SCOUT,
        MAP_SCOUT,
    }

    public enum BattleTypeEnum
    {
        NORMAL,
        TEST,
        REVENGE,
        RANDOM,
    }

    /// <summary>
    /// One entry per looted tax collector or alchemical workshop, keyed by room name, adding up
    /// what was taken from that room. The list is sent to the server, and its amounts are
    /// subtracted from the loot totals to split production-room loot from the rest.
    /// </summary>
    [Serializable]
    public class BattleProductionRoomData
    {
        public string roomId = string.Empty;
        public DataManager.CastleDataManager.CastleData.RoomType roomType = DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR;
        public int resourcesQuantity = 0;
    }

    /// <summary>
    /// Length of the battle in seconds. OnBalconomyChange overwrites it from the balance config,
    /// and ResetBattleData copies it into fElapsedBattleTime.
    /// </summary>
    public float fBattleTime = 120;

    /// <summary>
    /// Length of the pre-battle countdown in seconds, copied into fElapsedTimeToBattle by
    /// ResetBattleData.
    /// </summary>
    public float fToBattleTime = 30;

    /// <summary>
    /// Despite its name, this holds the battle time remaining: it starts at fBattleTime, counts
    /// down in BattleUpdate, and the battle ends once it drops below zero.
    /// </summary>
    public float fElapsedBattleTime = 0;
    /// <summary>
    /// Pre-battle time remaining, counted down in Update while the scene is loaded but the battle
    /// has not begun.
    /// </summary>
    public float fElapsedTimeToBattle = 0;
    public bool bMediumDamage = false;
    public bool bFullDamage = false;
    /// <summary>
    /// Cleared when a THRONE room is destroyed; a dead throne is worth one star, both live and at
    /// the end.
    /// </summary>
    public bool bThroneRoomAlive = true;
    /// <summary>
    /// Replay payload; SendReplay does nothing while it is null.
    /// </summary>
    public byte[] bReplay;
    public Vector2 MAX_WORLD_BOUNDS = new Vector2(150, 150);
    public Vector2 MIN_WORLD_BOUNDS = new Vector2(0, 0);

    public ScoutTypeEnum ScoutType = ScoutTypeEnum.MAP_SCOUT;

    public BasicEnemyUserData ScoutEnemyPlayerData = null;

    /// <summary>
    /// Set by SetEnemyProfileData. ChangeBattleData, OnCollectReplayDataToSave and EndBattle read
    /// its members without a null check, so it must be set before the battle scene finishes
    /// loading.
    /// </summary>
    private BasicEnemyUserData enemyPlayerData;
    /// <summary>
    /// Last combo-achievement threshold reached; it is sent with every shot posted to the server.
    /// </summary>
    private int _currentProgress = 0;

    /// <summary>
    /// True from a successful BeginBattle until EndBattle or DisableBattleManager; while false,
    /// Update runs only the pre-battle countdown.
    /// </summary>
    private bool _bIsEnabled = false;
    /// <summary>
    /// Set when the battle scene reaches END and cleared by EndBattle and DisableBattleManager; it
    /// gates the pre-battle countdown.
    /// </summary>
    private bool _bIsSceneLoaded = false;
    /// <summary>
    /// Set when the game enters CHECK_BATTLE_RESULT. It switches BattleUpdate from checking end
    /// conditions to waiting for the last projectile to be gone.
    /// </summary>
    private bool _bCheckBattleResult = false;
    /// <summary>
    /// Gates the server posts for shots, loot, damage and stars, and locks the BattleType setter.
    /// </summary>
    private bool _bBattleInProgress = false;
    /// <summary>
    /// Ensures EndBattle runs its work once per scene load; OnSceneLoad clears it at BEGIN.
    /// </summary>
    private bool _bBattleEnded = false;
    /// <summary>
    /// Adds up scaled frame time only on frames when no fired projectile exists; compared against
    /// _fDelayToCheck.
    /// </summary>
    private float _fElapsedTimeToCheck = 0;
    /// <summary>
    /// Percentage of the counted rooms destroyed, from 0 to 100, recomputed on each room-destroyed
    /// event.
    /// </summary>
    private float _fBattleResult = 0;
    /// <summary>
    /// Countdown to the next periodic server update. It starts at zero, so the first timed frame of
    /// the first battle sends at once, and ResetBattleData leaves it untouched.
    /// </summary>
    private float _fBattleUpdateTimer = 0;
    /// <summary>
    /// Latest running loot totals reported by OnLootChange, posted by SendBattleUpdate.
    /// </summary>
    private int _iGoldToSend = 0;
    private int _iManaToSend = 0;
    /// <summary>
    /// Number of non-fortification rooms when the battle began; it is the divisor for
    /// _fBattleResult.
    /// </summary>
    private int _iRoomCountAtBegin = 0;
    /// <summary>
    /// Stars already announced during the fight, so OnRoomBattleEvent raises star events only for
    /// newly gained stars.
    /// </summary>
    private int _previousStarCount = 0;
    /// <summary>
    /// Final star count, computed in EndBattle and read later by OnCollectReplayDataToSave.
    /// </summary>
    private int _iStarsCount = 0;
    /// <summary>
    /// Base trophy reward; a win adds the star count to it.
    /// </summary>
    private int _iTrophiesToEarn = 0;
    private bool _bTimerEnabled = true;
    /// <summary>
    /// Seconds with no live projectile that must pass in CHECK_BATTLE_RESULT before EndBattle is
    /// called.
    /// </summary>
    private float _fDelayToCheck = 3.0f;

    /// <summary>
    /// Shots fired this battle, with one entry per projectile id and level pair and a running
    /// count.
    /// </summary>
    private List<DataManager.CastleDataManager.CastleData.AmmoStoredData> ProjectilesUsed;
    private List<BattleProductionRoomData> _productionRoomsLooted;
    private List<string> _roomsDestroyed;
    List<BaseRoom> _enemyCastleRooms = new List<BaseRoom>();

    private BattleTypeEnum _currentBattleType = BattleTypeEnum.NORMAL;

    /// <summary>
    /// Most recent projectile fired. A destroyed Unity object compares equal to null, which is how
    /// BattleUpdate tells that it has finished.
    /// </summary>
    private GameObject _lastShootedProjectile;

    const float PERCENT_RESOURCES_BEFORE_SEND = 5.0f;
    const int MAX_STARS_COUNT = 3;

    const float TIME_TO_SEND_BATTLE_UPDATE = 10.0f;
    const float SHOW_SUMMARY_POPUP_DELAY = 1.0f;

    string _sFightHistoryId;

    SummaryPopup.SummaryPopupParams summaryPopupParams;

    /// <summary>
    /// One counter per projectile type currently in flight, so the list length is the number of
    /// distinct types alive at once.
    /// </summary>
    List<ProjectileComboCounter> _projectilesMultiFireComboList = new List<ProjectileComboCounter>();
    /// <summary>
    /// List length needed for the next combo achievement step; it is -1 until BeginBattle fetches
    /// it.
    /// </summary>
    int _achievProgressNeed = -1;

    /// <summary>
    /// The battle type can only change while no battle is in progress; during a battle an attempt
    /// is logged and ignored.
    /// </summary>
    public BattleTypeEnum BattleType
    {
        get { return _currentBattleType; }
        set
        {
            if (!_bBattleInProgress) _currentBattleType = value;
            else DebugUtils.LogError("You can't change battle type while it's in progress!");
        }
    }

    /// <summary>
    /// When a projectile is destroyed, decrements the counter for its type and removes the entry at
    /// zero. It stops after the first match because each type has at most one entry.
    /// </summary>
    private void OnProjectileEvent(BaseProjectile.ProjectilleEvents evt)
    {
        if (evt.eventType == BaseProjectile.ProjectilleEvents.EventType.PROJECTILE_DESTROYED)
        {
            for (var i = 0; i < _projectilesMultiFireComboList.Count; i++)
            {
                if (_projectilesMultiFireComboList[i].projType == evt.projectileReference.projectileType)
                {
                    _projectilesMultiFireComboList[i].count--;
                    if (_projectilesMultiFireComboList[i].count <= 0)
                        _projectilesMultiFireComboList.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// An already listed type only bumps its count and returns, so only the arrival of a new type
    /// can reach the threshold. Example: with a threshold of 3, firing a third distinct type while
    /// two others are still in flight sets the achievement progress to 3, records it in
    /// _currentProgress, and fetches the next threshold.
    /// </summary>
    private void TryToAddFiredProjectileToComboList(BaseProjectile proj)
    {
        for (var i = 0; i < _projectilesMultiFireComboList.Count; i++)
        {
            if (_projectilesMultiFireComboList[i].projType == proj.projectileType)
            {
                _projectilesMultiFireComboList[i].count++;
                return;
            }
        }
        _projectilesMultiFireComboList.Add(new ProjectileComboCounter(proj.projectileType));
        if (_projectilesMultiFireComboList.Count >= _achievProgressNeed)
        {
            Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivDestruction,_achievProgressNeed);
            _currentProgress = _achievProgressNeed;
            _achievProgressNeed = GetProjectileComboAchievProgressNeed();
        }
    }

    /// <summary>
    /// Looks up the requirement for the achievement step after the current one, capped at step 2.
    /// Example: current step 0 asks for step 1, while current step 2 or higher keeps asking for
    /// step 2.
    /// </summary>
    private int GetProjectileComboAchievProgressNeed()
    {
        var towerComboAchievNameCache = Singleton.AppAchievementManager.AchievementsNameResolver(AppAchievementManager.Achievements.achivDestruction);
        var progressStep = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(towerComboAchievNameCache) + 1;
        if (progressStep > 2) progressStep = 2;
        return Singleton.DataManager.BalconomyManager.Viewer.GetAchievementProgressNeedForStep(towerComboAchievNameCache, progressStep);
    }


    /// <summary>
    /// Starts at a count of 1 because an entry is created only when its first projectile is fired.
    /// </summary>
    private class ProjectileComboCounter
    {
        public BaseProjectile.ProjectileType projType;
        public int count;

        public ProjectileComboCounter(BaseProjectile.ProjectileType type, int initCount = 1)
        {
            projType = type;
            count = initCount;
        }
    }

    /// <summary>
    /// Subscribes to scene, game-state, replay and balance events, and creates the tracking lists;
    /// ResetBattleData replaces the loot and destroyed-room lists again for each battle.
    /// </summary>
    protected override void InitInternal()
    {
        base.InitInternal();

        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
        Singleton.ScenesManager.OnSceneClose += OnSceneClose;

        Singleton.GameManager.OnGameStateChange += OnGameManagerChangeState;
        Singleton.DataManager.ReplayData.OnCollectReplayDataToSave += OnCollectReplayDataToSave;
        Singleton.DataManager.BalconomyManager.OnBalconomyDataChange += OnBalconomyChange;

        ProjectilesUsed = new List<DataManager.CastleDataManager.CastleData.AmmoStoredData>();

        _productionRoomsLooted = new List<BattleProductionRoomData>();

        _roomsDestroyed = new List<string>();
    }

    /// <summary>
    /// Unsubscribing is skipped when Singleton is not valid, but the lists are always released.
    /// </summary>
    protected override void DeinitInternal()
    {
        if (Singleton.IsValid)
        {
            Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
            Singleton.ScenesManager.OnSceneClose -= OnSceneClose;

            Singleton.GameManager.OnGameStateChange -= OnGameManagerChangeState;
            Singleton.DataManager.ReplayData.OnCollectReplayDataToSave -= OnCollectReplayDataToSave;
            Singleton.DataManager.BalconomyManager.OnBalconomyDataChange -= OnBalconomyChange;
        }

        ProjectilesUsed = null;
        _productionRoomsLooted = null;

        _roomsDestroyed = null;

        base.DeinitInternal();
    }

    /// <summary>
    /// Ignores its argument and rereads both timings from the current balance data. The new values
    /// take effect at the next ResetBattleData, when they are copied into the countdowns.
    /// </summary>
    public void OnBalconomyChange(DataManager.BalconomyDataManager.BalconomyData balconomy)
    {
        fBattleTime = Singleton.DataManager.BalconomyManager.Data.config.battleData.TimeBattle;
        fToBattleTime = Singleton.DataManager.BalconomyManager.Data.config.battleData.TimeBeforeBattle;
    }

    /// <summary>
    /// Posts the shot, tagged with the current achievement progress, only in a non-TEST battle in
    /// progress. It always adds the shot to ProjectilesUsed; ownerId comes from the first shot of
    /// each id and level pair.
    /// </summary>
    void BattleManager_SaveProjectile(ProjectileManager.BaseProjectileData ProjectileData)
    {
        // Don't send Shoot if Battle is over or Test.
        if (_currentBattleType != BattleTypeEnum.TEST && isBattleInProgress())
        {
            Usefull.Request.PostFightShootProjectile(ProjectileData.ID, ProjectileData.Level, _currentProgress);
        }

        foreach (DataManager.CastleDataManager.CastleData.AmmoStoredData curAmmoStored in ProjectilesUsed)
        {
            if ((ProjectileData.ID == curAmmoStored.projectileId)
                && (ProjectileData.Level == curAmmoStored.projectileLevel))
            {
                curAmmoStored.projectileAmount++;
                return;
            }
        }
       
        DataManager.CastleDataManager.CastleData.AmmoStoredData addAmmoStored = new DataManager.CastleDataManager.CastleData.AmmoStoredData();
        addAmmoStored.projectileId = ProjectileData.ID;
        addAmmoStored.projectileLevel = ProjectileData.Level;
        addAmmoStored.projectileAmount = 1;
        addAmmoStored.ownerId = ProjectileData.OwnerID;
        ProjectilesUsed.Add(addAmmoStored);
    }

    //############################################################
    void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        // BEGIN resets the battle state. END, once the scene exists, wires up room, catapult and
        // loot handlers.
        if (sceneType == ScenesManager.ESceneType.SCENE_BATTLE && phase == ScenesManager.LevelStatePhase.BEGIN)
        {
            ResetBattleData();
            _bBattleEnded = false;
            
        }

        if (sceneType == ScenesManager.ESceneType.SCENE_BATTLE && phase == ScenesManager.LevelStatePhase.END)
        {
            // Raised with the enemy data before any battle handlers are registered.
            ChangeBattleData(enemyPlayerData);

            _bIsSceneLoaded = true;
            Singleton.SiEventManager.RegisterEventHandler<BaseRoomBattle.RoomBatlleEvent>(OnRoomBattleEvent);

            // Without a catapult, neither the shot and fire handlers nor the projectile-destroyed
            // handler is registered, so the combo list is never filled.
            if (Singleton.CatapultManager.Catapult != null)
            {
                Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().SaveProjectile += BattleManager_SaveProjectile;
                Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired += OnProjectileFired;
                Singleton.SiEventManager.RegisterEventHandler<BaseProjectile.ProjectilleEvents>(OnProjectileEvent);
            }

            // TEST battles return here, so they never subscribe to loot changes.
            if (_currentBattleType == BattleTypeEnum.TEST)
            { return; }

            ClearReplayDataAfterSend();

            // Removed again in DisableBattleManager.
            Singleton.ResourceManager.OnLootChange += OnLootChange;
        }
    }

    /// <summary>
    /// Keeps the newest projectile for the end-of-battle wait and counts its type toward the combo.
    /// </summary>
    void OnProjectileFired(GameObject projectileRef)
    {
        _lastShootedProjectile = projectileRef;
        TryToAddFiredProjectileToComboList(projectileRef.GetComponent<BaseProjectile>());
    }

    /// <summary>
    /// When the battle scene starts closing, detaches the room and catapult handlers that
    /// OnSceneLoad attached.
    /// </summary>
    void OnSceneClose(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        if (sceneType == ScenesManager.ESceneType.SCENE_BATTLE && phase == ScenesManager.LevelStatePhase.BEGIN)
        {
            Singleton.SiEventManager.UnregisterEventHandler<BaseRoomBattle.RoomBatlleEvent>(OnRoomBattleEvent);
            if (Singleton.CatapultManager.Catapult != null)
            {
                Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().SaveProjectile -= BattleManager_SaveProjectile;
                Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired -= OnProjectileFired;
            }
        }
    }

    /// <summary>
    /// Must be called before the battle scene reaches END, because that step passes enemyPlayerData
    /// to ChangeBattleData.
    /// </summary>
    public void SetEnemyProfileData(BasicEnemyUserData enemyData, int trophiesToEarn, string fightHistoryId)
    {
        enemyPlayerData = enemyData;
        _iTrophiesToEarn = trophiesToEarn;
        _sFightHistoryId = fightHistoryId;
    }

    /// <summary>
    /// Uses the same trophy rule as EndBattle: zero without stars, otherwise the base plus the
    /// stars. Example: a base of 10 with 2 stars records 12.
    /// </summary>
    void OnCollectReplayDataToSave(DataManager.ReplayDataManager.ReplayData replayData)
    {
        replayData.EnemyDisplayName = enemyPlayerData.username;
        replayData.EnemyID = enemyPlayerData._id;
        replayData.enemyTrphies = enemyPlayerData.trophies;
        replayData.userTrphies = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
        replayData.ScoreCount = (int)_fBattleResult;
        replayData.StarsGained = _iStarsCount;
        int trophiesGained = 0;
        if (_iStarsCount > 0) trophiesGained = _iTrophiesToEarn + _iStarsCount;
        replayData.TrophiesGained = trophiesGained;
    }

    /// <summary>
    /// goldLooted and manaLooted are running totals, so each call replaces the values to send.
    /// Production-room takings are merged by room name: a tax collector looted for 40 and then 25
    /// ends up as one entry of 65.
    /// </summary>
    void OnLootChange(int playerGold, int playerMana, int playerGoldMax, int playerManaMax, int goldToSteal, int manaToSteal, int goldLooted, int manaLooted, BaseRoomBattle roomRef, int resourcesLootedFromRoom)
    {
        if (_currentBattleType != BattleTypeEnum.TEST && isBattleInProgress())
        {
            if (roomRef != null)
            {
                if (roomRef.RoomType == DataManager.CastleDataManager.CastleData.RoomType.ALCHEMICAL_WORKSHOP
                    || roomRef.RoomType == DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR)
                {
                    BattleProductionRoomData looted = _productionRoomsLooted.Find(x => x.roomId == roomRef.GetRoomName());
                    if (looted != null) looted.resourcesQuantity += resourcesLootedFromRoom;
                    else
                    {
                        looted = new BattleProductionRoomData();
                        looted.roomId = roomRef.GetRoomName();
                        looted.resourcesQuantity = resourcesLootedFromRoom;
                        looted.roomType = roomRef.RoomType;
                        _productionRoomsLooted.Add(looted);
                    }
                }
            }
            _iGoldToSend = goldLooted;
            _iManaToSend = manaLooted;
        }
    }

    /// <summary>
    /// Full stop used on GAME_END: drops the loot subscription, clears every running flag and
    /// freezes the battle timer.
    /// </summary>
    public void DisableBattleManager()
    {
        Singleton.ResourceManager.OnLootChange -= OnLootChange;

        _bIsSceneLoaded = false;
        _bIsEnabled = false;
        _bCheckBattleResult = false;
        _bBattleInProgress = false;
        EnableTimer(false);
    }

    /// <summary>
    /// Does nothing until the castle is fully initialised. Update keeps calling it each frame after
    /// the countdown expires, until it succeeds. The reset must come before the room snapshot, and
    /// the room snapshot fixes the divisor for the damage percentage.
    /// </summary>
    public void BeginBattle()
    {
        if (Singleton.CastleManager.IsFullyInitialized())
        {
            ResetBattleData();
            PrepareCastleRoomList();
            ChangeBattleLayout();
            _bIsEnabled = true;
            _bBattleInProgress = true;
            EnableTimer(true);
            _achievProgressNeed = GetProjectileComboAchievProgressNeed();
            _projectilesMultiFireComboList.Clear();
            OnBattleBegin();
            if (_currentBattleType != BattleTypeEnum.TEST)
                Singleton.ReplayManager.StartRecording((int)fBattleTime);
        }
    }

    void OnGameManagerChangeState(GameManager.EGameState state, StateMachine.StateMachinePhase phase)
    {
        // Reacts only in the INIT phase of a state change.
        if (phase != StateMachine.StateMachinePhase.INIT)
        { return; }

        // CHECK_BATTLE_RESULT only switches BattleUpdate into its wait mode; GAME_END shuts the
        // manager down.
        switch (state)
        {
            case GameManager.EGameState.CHECK_BATTLE_RESULT:
                _bCheckBattleResult = true;
                break;
            case GameManager.EGameState.GAME_END:
                DisableBattleManager();
                break;
        }
    }

    /// <summary>
    /// Restarts both countdowns from the configured lengths and replaces the loot and
    /// destroyed-room lists. It does not touch _iStarsCount or the periodic update timer.
    /// </summary>
    void ResetBattleData()
    {
        _previousStarCount = 0;
        _iGoldToSend = 0;
        _iManaToSend = 0;
        _fBattleResult = 0;
        _fElapsedTimeToCheck = 0;
        fElapsedBattleTime = fBattleTime;
        fElapsedTimeToBattle = fToBattleTime;
        bThroneRoomAlive = true;
        _productionRoomsLooted = new List<BattleProductionRoomData>();
        _roomsDestroyed = new List<string>();
    }

    public void Update()
    {
        // Before the battle starts, only the countdown runs, and only once the scene has loaded.
        if (!_bIsEnabled)
        {
            if (_bIsSceneLoaded)
            {
                fElapsedTimeToBattle -= Singleton.TimeMachine.deltaTimeRealWithBackgroundCounting;
                if (fElapsedTimeToBattle < 0)
                {
                    // The overshoot is read before BeginBattle, because its reset overwrites
                    // fElapsedTimeToBattle. Example: a countdown ending at -0.04 with fBattleTime
                    // 120 leaves 119.96 seconds of battle.
                    float diffTime = fElapsedTimeToBattle;
                    BeginBattle();
                    fElapsedBattleTime += diffTime;
                }
            }
            return;
        }
        if (_bBattleInProgress)
        {
            BattleUpdate();
        }
    }

    /// <summary>
    /// Called every frame while a battle is in progress.
    /// </summary>
    public void BattleUpdate()
    {
        // EnableTimer(false) pauses both the battle clock and the periodic server updates, but the
        // end-condition checks below keep running.
        if (_bTimerEnabled)
        {
            fElapsedBattleTime -= Singleton.TimeMachine.deltaTimeRealWithBackgroundCounting;
            // Send update every X seconds.
            _fBattleUpdateTimer -= Singleton.TimeMachine.deltaTimeRealWithBackgroundCounting;
            if (_fBattleUpdateTimer < 0)
            {
                SendBattleUpdate();
                _fBattleUpdateTimer = TIME_TO_SEND_BATTLE_UPDATE;
            }

            if (fElapsedBattleTime < 0)
            {
                Usefull.ShortCalls.ShowSimpleMessageText(
                Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_14"), Color.white, true);
                EndBattle();
            }
        }
        if (_bCheckBattleResult)
        {
            // The wait counts only frames with no live projectile, using scaled time, and ends the
            // battle once the total exceeds _fDelayToCheck.
            if (_lastShootedProjectile == null)
            {
                _fElapsedTimeToCheck += Time.deltaTime;
                if (_fElapsedTimeToCheck > _fDelayToCheck)
                {
                    EndBattle();
                    _fElapsedTimeToCheck = 0;
                }
            }
        }
        else
        {
            // Each end condition is checked every frame and raises OnBattleEndConditionDetected on
            // every frame it holds, until CHECK_BATTLE_RESULT switches this branch off.
            if (_fBattleResult == 100)
            {
                Usefull.ShortCalls.ShowSimpleMessageText(
                Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_15"), Color.white, true);
                OnBattleEndConditionDetected();
            }
            if (Singleton.CatapultManager.GetHpLeft() <= 0)
            {
                Usefull.ShortCalls.ShowSimpleMessageText(
                Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_17"), Color.white, true);
                OnBattleEndConditionDetected();
            }
            if (Singleton.DataManager.CastleManager.Viewer.GetAmmoStoredList().Count == 0)
            {
                Usefull.ShortCalls.ShowSimpleMessageText(
                Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_16"), Color.white, true);
                OnBattleEndConditionDetected();
            }
        }
    }

    /// <summary>
    /// Handles room destruction: updates throne state, damage percentage, replay score and stars.
    /// </summary>
    void OnRoomBattleEvent(BaseRoomBattle.RoomBatlleEvent battleRoomEvent)
    {
        if (battleRoomEvent.roomEventType == BaseRoomBattle.RoomBatlleEvent.RoomBattleEventType.DESTROYED)
        {
            if (battleRoomEvent.roomType == DataManager.CastleDataManager.CastleData.RoomType.THRONE)
            {
                bThroneRoomAlive = false;
            }

            // Fortification rooms were never added to the list, so removing one changes nothing,
            // yet the percentage is still recomputed and the room type is still recorded. Example:
            // 20 rooms at the start with 5 left gives 100 - 500 / 20 = 75.
            _enemyCastleRooms.Remove(battleRoomEvent.room);
            _fBattleResult = 100.0f - ((100.0f * _enemyCastleRooms.Count) / _iRoomCountAtBegin);
            _roomsDestroyed.Add(battleRoomEvent.roomType.ToString());

            OnBattleDamageCountChange(_fBattleResult);

            // Record score change to replay
            if (Singleton.ReplayManager.IsRecording)
            {
                Singleton.ReplayManager.RegisterAndInitEvent(new ReplayManager.ScoreChangeEvent((int)_fBattleResult));
            }

            // One star each for at least 50 percent, a destroyed throne, and 100 percent.
            int starCount = 0;
            if (_fBattleResult >= 50)
                starCount++;
            if (!bThroneRoomAlive)
                starCount++;
            if (_fBattleResult == 100)
                starCount++;

            // One event is raised per newly earned star, numbered from the previous count.
            // Example: going from 1 to 3 stars raises events for star 2 and star 3.
            if (_previousStarCount != starCount)
            {
                for (var i = 0; i < starCount - _previousStarCount; i++)
                {
                    OnBattleStarsCountChange ( (_previousStarCount + i + 1) );

                    if (Singleton.ReplayManager.IsRecording)
                    {
                        ReplayManager.BaseReplayEvent tmpEvent = new ReplayManager.BaseReplayEvent();
                        tmpEvent.EventType = ReplayManager.EventTypeEnum.STAR_GRANTED;
                        Singleton.ReplayManager.RegisterAndInitEvent(tmpEvent);
                    }
                }
                if (_currentBattleType != BattleTypeEnum.TEST && isBattleInProgress()) Usefull.Request.PostFightStars(starCount);
               _previousStarCount = starCount;
            }
        }
    }

    /// <summary>
    /// Settles the battle once per scene load. Stars, resources and trophies are finalised and,
    /// outside TEST, posted to the server; then the popup, replay and statistics follow.
    /// </summary>
    public void EndBattle()
    {
        if (_bBattleEnded) return;

        _bBattleEnded = true;
        _bIsSceneLoaded = false;

        _iStarsCount = 0;

        //Send calculate star count, sounds and resources count.
        if (_fBattleResult >= 50)
        {
            _iStarsCount++;
        }
        // At 100 percent, all resources are stolen before the looted totals are read below.
        if (_fBattleResult == 100)
        {
            _iStarsCount++;
            Singleton.ResourceManager.StealAllResources();
        }
        if (!bThroneRoomAlive)
        {
            _iStarsCount++;
        }

        // Read before the tutorial star and the loss reset, so the summary and loot achievements
        // use what was actually taken.
        int goldLootedBeforeRank = Singleton.ResourceManager.GoldLooted;
        int manaLootedBeforeRank = Singleton.ResourceManager.ManaLooted;

        // During the tutorial, a battle with no stars still counts as a one-star win.
        if (_iStarsCount == 0 && Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
        {
            _iStarsCount++;
        }

        int trophiesGained = 0;
        if (_iStarsCount > 0)
        { // Won
            trophiesGained = _iTrophiesToEarn + _iStarsCount;
            SoundManager.PlaySFX("fxGameBattleWin", false, false, 0.5f);
        }
        else
        { // Loss
            // A loss discards all loot and production-room takings, so the amounts posted below
            // are the reset values.
            Singleton.ResourceManager.ResetLootedResources();
            _productionRoomsLooted.Clear();
            SoundManager.PlaySFX("fxGameBattleLose", false, false, 0.5f);
        }

        int goldLooted = Singleton.ResourceManager.GoldLooted;
        int manaLooted = Singleton.ResourceManager.ManaLooted;

        // Don't send Battle-End if Test.
        if (_currentBattleType != BattleTypeEnum.TEST)
        {
            Singleton.ResourceManager.CollectStolenResources();
            Singleton.DataManager.ProfileManager.Writer.ChangeYourTrophies(trophiesGained);
            Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

            // On a win, grants a rank reward based on the trophies after the change, added equally
            // to gold and to mana.
            if (_iStarsCount > 0)
            {
                int myRank = Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                int rankReward = Singleton.DataManager.BalconomyManager.Viewer.GetRankReward(myRank);
                Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.GOLD, rankReward);
                Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.MANA, rankReward);
            }

            Singleton.SystemAchievementManager.CheckRankAchievementProgress(Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies()));

            // The end-of-battle post is sent only when the enemy has an id.
            if (!string.IsNullOrEmpty(enemyPlayerData._id))
            {
                Debug.LogWarning("LOG: " + enemyPlayerData._id);

                List<DataManager.CastleDataManager.CastleData.StorageResorcesData> resourceStoragesData = new List<DataManager.CastleDataManager.CastleData.StorageResorcesData>();
                List<DataManager.CastleDataManager.CastleData.StorageResorcesData> resourcesDataInTax = new List<DataManager.CastleDataManager.CastleData.StorageResorcesData>();

                DataManager.CastleDataManager.CastleData.StorageResorcesData tmpResourceData = new DataManager.CastleDataManager.CastleData.StorageResorcesData();

                tmpResourceData.ResourceType = "GOLD";
                tmpResourceData.Quantity = goldLooted;

                resourceStoragesData.Add(tmpResourceData);
                // Gold looted minus what came from tax collectors. Example: 500 looted with 120
                // from tax collectors posts 500 in total and 380 in the second list.
                int goldBeforeTax = goldLooted;

                foreach (BattleProductionRoomData curProdRoom in _productionRoomsLooted)
                {
                    if (curProdRoom.roomType == DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR)
                        goldBeforeTax -= curProdRoom.resourcesQuantity;
                }
                tmpResourceData = new DataManager.CastleDataManager.CastleData.StorageResorcesData();

                tmpResourceData.ResourceType = "GOLD";
                tmpResourceData.Quantity = goldBeforeTax;

                resourcesDataInTax.Add(tmpResourceData);

                tmpResourceData = new DataManager.CastleDataManager.CastleData.StorageResorcesData();

                tmpResourceData.ResourceType = "MANA";
                tmpResourceData.Quantity = manaLooted;

                resourceStoragesData.Add(tmpResourceData);
                // Same split for mana, subtracting what came from alchemical workshops.
                int manaBeforeWorkshop = manaLooted;

                foreach (BattleProductionRoomData curProdRoom in _productionRoomsLooted)
                {
                    if (curProdRoom.roomType == DataManager.CastleDataManager.CastleData.RoomType.ALCHEMICAL_WORKSHOP)
                        manaBeforeWorkshop -= curProdRoom.resourcesQuantity;
                }

                tmpResourceData = new DataManager.CastleDataManager.CastleData.StorageResorcesData();

                tmpResourceData.ResourceType = "MANA";
                tmpResourceData.Quantity = manaBeforeWorkshop;

                resourcesDataInTax.Add(tmpResourceData);

                Usefull.Request.PostEndBattle(resourceStoragesData,
                                                resourcesDataInTax,
                                                _iStarsCount,
                                                (int)_fBattleResult,
                                                _productionRoomsLooted,
                                                _roomsDestroyed);

                Usefull.Request.GetFightHistory(FightNotificationLogic.OnGetFightHistoryComplete);

                if (_iStarsCount > 0)
                {
                    Singleton.DataManager.ProfileManager.Writer.DefeatEnemy(enemyPlayerData._id);
                }
            }
        }

        Singleton.StoryManager.BattleEnded(enemyPlayerData, _iStarsCount, _currentBattleType);

        // The summary values are captured before ResetBattleData clears the score. The popup
        // itself appears after SHOW_SUMMARY_POPUP_DELAY seconds.
        summaryPopupParams = new SummaryPopup.SummaryPopupParams(_iStarsCount, (int)_fBattleResult, goldLootedBeforeRank, manaLootedBeforeRank, trophiesGained, 0.5f);
        OnBattleManagerShowSummaryPopup();
        Singleton.Instance.StartCoroutine(ShowSummaryAfterTime(SHOW_SUMMARY_POPUP_DELAY));

        Singleton.GameManager.DisableGameManager();
        Singleton.ProjectileManager.ResetAllProjectileCooldown();


        ResetBattleData();
        _bIsEnabled = false;
        if (Singleton.ReplayManager.IsRecording)
            Singleton.ReplayManager.StopRecording();

        Singleton.BIManager.LogEvent(BIManager.RESOURCE_COLLECT_BAEVENT.ATTACK_LOOT,
                                     "GOLD_AMOUNT", goldLooted.ToString(),
                                     "MANA_AMOUNT", manaLooted.ToString());
        if (_iStarsCount > 0)
        {
            Singleton.AppAchievementManager.IncrementAchievementProgres(AppAchievementManager.Achievements.achivElixirRaid, manaLootedBeforeRank);
            Singleton.AppAchievementManager.IncrementAchievementProgres(AppAchievementManager.Achievements.achivGoldJaunt, goldLootedBeforeRank);
            Singleton.BIManager.LogEvent(BIManager.USER_ATTACK_RESULT_BAEVENT.ATTACK_WON);
            Singleton.DataManager.TemporaryManager.Writer.SetLastDefeatedUserId(enemyPlayerData.userId);
            Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
            // The win streak counts consecutive wins; reaching exactly 3 sets the rate-this-app
            // flag, and a loss resets the streak to zero.
            Singleton.DataManager.ProfileManager.JSONData.stats.winsStreak++;
            if (Singleton.DataManager.ProfileManager.JSONData.stats.winsStreak == 3)
            {
                Singleton.DataManager.TemporaryManager.Writer.SetAskUserToRateThisApp(true);
                Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
            }

            if (_iStarsCount == MAX_STARS_COUNT)
                Singleton.AppAchievementManager.IncrementAchievementProgres(AppAchievementManager.Achievements.achivEffort, 1);

            // Wins against enemies whose profile type contains BOSS count toward the boss
            // achievement; the 3rd and 6th boss win also set the rate-this-app flag.
            if (enemyPlayerData.profileType.Contains("BOSS"))
            {
                Singleton.AppAchievementManager.IncrementAchievementProgres(AppAchievementManager.Achievements.achivGraysons, 1);
                Singleton.DataManager.ProfileManager.JSONData.stats.bossesDefeated++;
                if (Singleton.DataManager.ProfileManager.JSONData.stats.bossesDefeated == 3 ||
                    Singleton.DataManager.ProfileManager.JSONData.stats.bossesDefeated == 6)
                {
                    Singleton.DataManager.TemporaryManager.Writer.SetAskUserToRateThisApp(true);
                    Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
                }
            }
        }
        else
        {
            Singleton.DataManager.ProfileManager.JSONData.stats.winsStreak = 0;
            Singleton.BIManager.LogEvent(BIManager.USER_ATTACK_RESULT_BAEVENT.ATTACK_LOST);
        }

        if (Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress() == true)
        {
            Singleton.BIManager.LogEvent(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_FINISH_BATTLE,
                                         "STARS", _iStarsCount.ToString());
        }
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so the delay follows Time.timeScale.
    /// </summary>
    IEnumerator ShowSummaryAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SUMMARY_POPUP, summaryPopupParams, true);
    }

	void OnPostStartBattleComplete(ServerRequest request)
	{
		// Stores the fight history id returned by the server, which SendReplay needs.
		FightHistoryResponse response = request.GetData<FightHistoryResponse> ();
		_sFightHistoryId = response.fightHistory;
	}

    /// <summary>
    /// Sends only when both the fight history id and the replay bytes are present.
    /// </summary>
    public void SendReplay()
    {
        if (_sFightHistoryId == null)
        { return; }

        if (bReplay == null)
        { return; }

        ReplayWebData replayDataToSend = new ReplayWebData(_sFightHistoryId, bReplay);

        ClearReplayDataAfterSend();

        Usefull.Request.PostReplay(replayDataToSend, OnPostReplayComplete);
    }

    /// <summary>
    /// After a replay upload, fetches the fight history again.
    /// </summary>
    void OnPostReplayComplete(ServerRequest request)
    {
        Usefull.Request.GetFightHistory(FightNotificationLogic.OnGetFightHistoryComplete);
    }

    void ClearReplayDataAfterSend()
    {
    }

    /// <summary>
    /// Periodic progress post: the damage percentage, the destroyed room types, and gold and mana
    /// with their production-room share subtracted, as in EndBattle but based on the running totals
    /// from OnLootChange.
    /// </summary>
    void SendBattleUpdate()
    {
        // Don't send update if Battle is over or Test.
        if (_currentBattleType != BattleTypeEnum.TEST && isBattleInProgress())
        {
            Usefull.Request.PostFightDealedDamage((int)_fBattleResult, _roomsDestroyed);

			int goldBeforeTax = _iGoldToSend;

			foreach (BattleProductionRoomData curProdRoom in _productionRoomsLooted) {
				if (curProdRoom.roomType == DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR)
					goldBeforeTax -= curProdRoom.resourcesQuantity;
			}

			Usefull.Request.PostFightStealResources ("GOLD", _iGoldToSend, goldBeforeTax, _productionRoomsLooted);

			int manaBeforeWorkshop = _iManaToSend;

			foreach (BattleProductionRoomData curProdRoom in _productionRoomsLooted) {
				if (curProdRoom.roomType == DataManager.CastleDataManager.CastleData.RoomType.ALCHEMICAL_WORKSHOP)
					manaBeforeWorkshop -= curProdRoom.resourcesQuantity;
			}

			Usefull.Request.PostFightStealResources ("MANA", _iManaToSend, manaBeforeWorkshop, _productionRoomsLooted);

        }
    }

    /// <summary>
    /// Builds the room list from the castle's rooms, skipping those the enemy castle data marks as
    /// fortifications by room name, and keeps the count as the starting total.
    /// </summary>
    void PrepareCastleRoomList()
    {
        _enemyCastleRooms = new List<BaseRoom>();
        for (int i = 0; i < Singleton.CastleManager.myCastle.Rooms.Count; i++)
        {
            BaseRoomBattle castleRoomBattle = Singleton.CastleManager.myCastle.Rooms[i].GetComponent<BaseRoomBattle>();
            if (Singleton.DataManager.CastleManager.EnemyCastleViewer.IsThisRoomFortification(castleRoomBattle.GetRoomName()))
                continue;
            _enemyCastleRooms.Add(castleRoomBattle);
        }
        _iRoomCountAtBegin = _enemyCastleRooms.Count;
    }

    /// <summary>
    /// Without enemy data, logs a warning and returns a fallback name.
    /// </summary>
    public string GetEnemyPlayerName()
    {
        if (enemyPlayerData != null)
            return enemyPlayerData.username;
        else
        {
            Debug.LogWarning("No enemyPlayerData in BattleManager");
            return "Not Found Name";
        }
    }
    /// <summary>
    /// Without enemy data, logs a warning and returns a fallback clan name.
    /// </summary>
    public string GetEnemyPlayerClanName()
    {
        if (enemyPlayerData != null)
            return enemyPlayerData.clan_name;
        else
        {
            Debug.LogWarning("No enemyPlayerData in BattleManager");
            return "Not Found Clan Name";
        }
    }

    /// <summary>
    /// Without enemy data, logs a warning and returns zero.
    /// </summary>
    public int GetEnemyPlayerTrophies()
    {
        if (enemyPlayerData != null)
            return enemyPlayerData.trophies;
        else
        {
            Debug.LogWarning("No enemyPlayerData in BattleManager");
            return 0;
        }
    }

    /// <summary>
    /// Example: a base of 10 gives a maximum of 13.
    /// </summary>
    public int GetMaxTrophiesToEarn()
    {
        // The base offer plus the largest star count.
        return _iTrophiesToEarn + MAX_STARS_COUNT;
    }

    /// <summary>
    /// Stays true after EndBattle; only DisableBattleManager clears it.
    /// </summary>
    public bool isBattleInProgress()
    {
        return _bBattleInProgress;
    }

    /// <summary>
    /// Only affects the countdown and periodic posts inside BattleUpdate.
    /// </summary>
    public void EnableTimer(bool enabled)
    {
        _bTimerEnabled = enabled;
    }
}
