using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records a battle as a replay and plays replays back, one fixed step a frame.
/// Recording (StartRecording at battle begin, StopRecording at its end): every registered
/// ReplayRecorder stores its object's frame each FixedUpdate, and the game registers events
/// (projectiles, particles, loot, score, stars) stamped with the current frame. StopRecording puts
/// the castle taken at the start, the frames and the events into DataManager.ReplayData.Data and
/// saves it, which also sends it.
/// Playback (InitializeReplayFromByteArray, then the replay scene): ReplayPlayers read their frames
/// from GetFramesForObject and follow CurrentFrame; this manager replays the events: it moves
/// projectiles and attached particles along their frames, spawns particles and raises the loot,
/// damage and star events the replay layout shows.
/// Recorders and players get their ids from GetUniqueNumber, which starts again at every battle or
/// replay scene load, so the castle's objects get the same ids in both.
/// </summary>
public class ReplayManager : BaseSingletonObject
{
    public enum EventTypeEnum
    {
        PROJECTILE_ARROW,
        PROJECTILE_CANNON,
        PROJECTILE_BIG,
        PROJECTILE_FAST,
        PROJECTILE_CLUSTER,
        PROJECTILE_SPONGE,
        PROJECTILE_CHAIN,
        PROJECTILE_ROCKET,
        PROJECTILE_DELAY_CLUSTER,
        PROJECTILE_DELAY_CLUSTER_DEBRIS,
        PROJECTILE_FIRE,
        PROJECTILE_BOOMERANG,
        PROJECTILE_CARPET,
        ATTACHED_PARTICLE,
        PARTICLE,
        RESOURCE,
        SCORE_CHANGE,
        STAR_GRANTED
    }

    #region Events
    /// <summary>
    /// An event of the battle; RegisterAndInitEvent stamps FrameNumber.
    /// </summary>
    public class BaseReplayEvent
    {
        public EventTypeEnum EventType;
        public int FrameNumber;

        public virtual DataManager.ReplayDataManager.BasicEventLog ToEventLog()
        {
            return FillLog(new DataManager.ReplayDataManager.BasicEventLog());
        }

        protected T FillLog<T>(T log) where T : DataManager.ReplayDataManager.BasicEventLog
        {
            log.EventType = EventType.ToString();
            log.FrameNumber = FrameNumber;
            return log;
        }
    }

    /// <summary>
    /// A projectile in flight; its ProjectileEventReplayRecorder adds one frame per fixed step.
    /// </summary>
    public class ProjectileReplayEvent : BaseReplayEvent
    {
        public float zPosition;
        public List<DataManager.ReplayDataManager.ReplayFrameWithHp> FramesList = new List<DataManager.ReplayDataManager.ReplayFrameWithHp>();

        /// <summary>
        /// The event type of a catapult projectile: PROJECTILE_ plus its generic type.
        /// </summary>
        public EventTypeEnum ResolveProjectileEventType(ProjectileManager.BaseProjectileData data)
        {
            EventTypeEnum eventType;
            if (Enum.TryParse("PROJECTILE_" + data.GetProjectileGenericType(), out eventType))
            {
                return eventType;
            }
            DebugUtils.LogError("No replay event type for projectile " + data.ID);
            return EventTypeEnum.PROJECTILE_FAST;
        }

        public override DataManager.ReplayDataManager.BasicEventLog ToEventLog()
        {
            DataManager.ReplayDataManager.ProjectileEventLog log = FillLog(new DataManager.ReplayDataManager.ProjectileEventLog());
            log.zPosition = zPosition;
            log.FramesList = FramesList;
            return log;
        }
    }

    /// <summary>
    /// A particle that follows an object; its ParticleEventReplayRecorder adds one frame per fixed
    /// step.
    /// </summary>
    public class AttachedParticleEvent : BaseReplayEvent
    {
        public float zPosition;
        public string ParticleName;
        public List<DataManager.ReplayDataManager.ReplayFrame> FramesList = new List<DataManager.ReplayDataManager.ReplayFrame>();

        public override DataManager.ReplayDataManager.BasicEventLog ToEventLog()
        {
            DataManager.ReplayDataManager.AttachedParticleEventLog log = FillLog(new DataManager.ReplayDataManager.AttachedParticleEventLog());
            log.zPosition = zPosition;
            log.ParticleName = ParticleName;
            log.FramesList = FramesList;
            return log;
        }
    }

    /// <summary>
    /// A particle played once at a world position.
    /// </summary>
    public class ParticleEvent : BaseReplayEvent
    {
        public string ParticleName;
        public Vector3 Position;

        public ParticleEvent(string particleId, Vector3 position)
        {
            EventType = EventTypeEnum.PARTICLE;
            ParticleName = particleId;
            Position = position;
        }

        public override DataManager.ReplayDataManager.BasicEventLog ToEventLog()
        {
            DataManager.ReplayDataManager.ParticleEventLog log = FillLog(new DataManager.ReplayDataManager.ParticleEventLog());
            log.ParticleName = ParticleName;
            log.PosX = Position.x;
            log.PosY = Position.y;
            log.PosZ = Position.z;
            return log;
        }
    }

    /// <summary>
    /// Gold and mana looted from the room at Position.
    /// </summary>
    public class ResourceReplayEvent : BaseReplayEvent
    {
        public int ResourceGold;
        public int ResourceMana;
        public Vector3 Position;

        public ResourceReplayEvent()
        {
            EventType = EventTypeEnum.RESOURCE;
        }

        public override DataManager.ReplayDataManager.BasicEventLog ToEventLog()
        {
            DataManager.ReplayDataManager.ResourceEventLog log = FillLog(new DataManager.ReplayDataManager.ResourceEventLog());
            log.ResourceGold = ResourceGold;
            log.ResourceMana = ResourceMana;
            log.PosX = Position.x;
            log.PosY = Position.y;
            log.PosZ = Position.z;
            return log;
        }
    }

    /// <summary>
    /// The battle's damage percentage after a room fell.
    /// </summary>
    public class ScoreChangeEvent : BaseReplayEvent
    {
        public int Score;

        public ScoreChangeEvent(int score)
        {
            EventType = EventTypeEnum.SCORE_CHANGE;
            Score = score;
        }

        public override DataManager.ReplayDataManager.BasicEventLog ToEventLog()
        {
            DataManager.ReplayDataManager.ScoreChangeEventLog log = FillLog(new DataManager.ReplayDataManager.ScoreChangeEventLog());
            log.Score = Score;
            return log;
        }
    }
    #endregion

    /// <summary>
    /// An object this manager moves along recorded frames during playback.
    /// </summary>
    private class PlaybackVisual
    {
        public GameObject gameObject;
        public int frameIndex = -1;
        public float zPosition;
        public List<DataManager.ReplayDataManager.ReplayFrame> frames;
        public List<DataManager.ReplayDataManager.ReplayFrameWithHp> framesWithHp;
    }

    public delegate void LootChangeHandler(int lootedGold, int lootedMana, int goldToLoot, int manaToLoot, int stolenGold, int stolenMana, Vector3 roomPosition);
    public delegate void BattleCountChangeHandler(int count);
    public delegate void PausedHandler(bool paused);

    public event LootChangeHandler OnLootChange = delegate { };
    public event BattleCountChangeHandler OnBattleStarsCountChange = delegate { };
    public event BattleCountChangeHandler OnBattleDamageCountChange = delegate { };
    public event PausedHandler OnPaused = delegate { };

    private const string PROJECTILES_PATH = "Prefabs/Castle/Projectiles/";

    private bool _isRecording = false;
    private bool _isPlaying = false;
    private int _currentFrame = 0;
    private int _maxFramesToRecord = 0;
    private int _uniqueNumber = 0;
    private float _timeScale = 1f;

    private List<ReplayRecorder> _recorders = new List<ReplayRecorder>();
    private List<BaseReplayEvent> _recordedEvents = new List<BaseReplayEvent>();
    private DataManager.ReplayDataManager.CastleData _recordedCastle;

    private DataManager.ReplayDataManager.ReplayData _replay;
    private List<DataManager.ReplayDataManager.BasicEventLog> _eventsToPlay = new List<DataManager.ReplayDataManager.BasicEventLog>();
    private int _nextEventToPlay = 0;
    private List<PlaybackVisual> _visuals = new List<PlaybackVisual>();
    private int _lootedGold = 0;
    private int _lootedMana = 0;
    private int _starsCount = 0;

    #region Properties
    public bool IsRecording { get { return _isRecording; } }
    public bool IsPlaying { get { return _isPlaying; } }

    /// <summary>
    /// The frame being recorded or played.
    /// </summary>
    public int CurrentFrame { get { return _currentFrame; } }

    public string EnemyDisplayName { get { return _replay != null ? _replay.EnemyDisplayName : string.Empty; } }
    public int EnemyTrophiesCount { get { return _replay != null ? _replay.enemyTrphies : 0; } }
    public int GoldToLoot { get { return _replay != null ? _replay.GoldToSteal : 0; } }
    public int ManaToLoot { get { return _replay != null ? _replay.ManaToSteal : 0; } }
    public int LootedGold { get { return _lootedGold; } }
    public int LootedMana { get { return _lootedMana; } }
    #endregion

    protected override void InitInternal()
    {
        base.InitInternal();

        _isRecording = false;
        _isPlaying = false;
        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
    }

    protected override void DeinitInternal()
    {
        if (Singleton.IsValid)
        {
            Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
        }
        _isRecording = false;
        _isPlaying = false;
        _recorders.Clear();
        _recordedEvents.Clear();
        ClearVisuals();

        base.DeinitInternal();
    }

    private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        if (phase != ScenesManager.LevelStatePhase.BEGIN)
        {
            return;
        }
        if (sceneType == ScenesManager.ESceneType.SCENE_BATTLE || sceneType == ScenesManager.ESceneType.SCENE_REPLAY)
        {
            _uniqueNumber = 0;
            _recorders.Clear();
        }
    }

    /// <summary>
    /// A new id for a recorder or player, counted from 0 since the scene began loading.
    /// </summary>
    public int GetUniqueNumber()
    {
        return _uniqueNumber++;
    }

    public void RegisterRecorder(ReplayRecorder recorder)
    {
        _recorders.Add(recorder);
    }

    #region Recording
    /// <summary>
    /// Starts recording a battle of battleSeconds; the castle is taken as it stands now. Frames
    /// stop being added after the battle's length (or the ushort frame limit).
    /// </summary>
    public void StartRecording(int battleSeconds)
    {
        _isRecording = true;
        _currentFrame = 0;
        _recordedEvents.Clear();
        float step = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
        _maxFramesToRecord = Mathf.Min(Mathf.CeilToInt(battleSeconds / step) + 1, ushort.MaxValue);
        _recordedCastle = TakeCastle();
    }

    /// <summary>
    /// Stamps the event with the current frame and keeps it. Ignored while not recording.
    /// </summary>
    public void RegisterAndInitEvent(BaseReplayEvent replayEvent)
    {
        if (!_isRecording)
        {
            return;
        }
        replayEvent.FrameNumber = _currentFrame;
        _recordedEvents.Add(replayEvent);
    }

    /// <summary>
    /// Puts the recording into DataManager.ReplayData.Data and saves it (saving collects the
    /// battle's own fields from its listeners and sends the replay).
    /// </summary>
    public void StopRecording()
    {
        if (!_isRecording)
        {
            return;
        }
        _isRecording = false;

        DataManager.ReplayDataManager.ReplayData data = Singleton.DataManager.ReplayData.Data;
        data.version = DataManager.ReplayDataManager.REPLAY_DATA_VERSION.ToString(System.Globalization.CultureInfo.InvariantCulture);
        data.FramesCount = _currentFrame;
        data.Castle = _recordedCastle;

        data.ReplayFramesDataList = new List<DataManager.ReplayDataManager.ReplayFramesData>();
        // Destroyed pieces count too: their frames end with the frame they went at.
        foreach (ReplayRecorder recorder in _recorders)
        {
            if (!ReferenceEquals(recorder, null))
            {
                data.ReplayFramesDataList.Add(recorder.GetReplayFramesData());
            }
        }

        data.EventsLogList = new List<DataManager.ReplayDataManager.BasicEventLog>();
        foreach (BaseReplayEvent replayEvent in _recordedEvents)
        {
            data.EventsLogList.Add(replayEvent.ToEventLog());
        }

        _recordedEvents.Clear();
        Singleton.DataManager.ReplayData.SaveReplayData();
    }

    /// <summary>
    /// The attacked castle's rooms in the order they stand in the castle, with their local
    /// positions; level and construction state come from the enemy castle data.
    /// </summary>
    private DataManager.ReplayDataManager.CastleData TakeCastle()
    {
        DataManager.ReplayDataManager.CastleData castle = new DataManager.ReplayDataManager.CastleData();
        castle.RoomsList = new List<DataManager.ReplayDataManager.CastleRoomData>();

        if (Singleton.CastleManager.myCastle == null)
        {
            return castle;
        }

        foreach (GameObject roomObject in Singleton.CastleManager.myCastle.Rooms)
        {
            BaseRoom room = roomObject.GetComponent<BaseRoom>();
            if (room == null)
            {
                continue;
            }
            DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetRoomByName(room.GetRoomName());

            DataManager.ReplayDataManager.CastleRoomData roomToSave = new DataManager.ReplayDataManager.CastleRoomData();
            roomToSave.Name = room.GetRoomName();
            roomToSave.RoomType = room.RoomType.ToString();
            roomToSave.Position = new Vector2Data(roomObject.transform.localPosition.x, roomObject.transform.localPosition.y);
            roomToSave.RoomLevel = roomData != null ? roomData.Level : 1;
            roomToSave.IsUnderConstruction = roomData != null && roomData.IsUnderConstruction;
            castle.RoomsList.Add(roomToSave);
        }
        return castle;
    }
    #endregion

    #region Playback
    /// <summary>
    /// Loads a replay received from the server; false when the bytes are no replay.
    /// </summary>
    public bool InitializeReplayFromByteArray(byte[] replayBytes)
    {
        if (replayBytes == null || replayBytes.Length == 0)
        {
            return false;
        }

        DataManager.ReplayDataManager.ReplayData replay;
        try
        {
            replay = Singleton.DataManager.ReplayData.LoadReplayDataFromByteArray(replayBytes);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Replay could not be read: " + e.Message);
            return false;
        }

        if (replay == null)
        {
            return false;
        }

        _replay = replay;
        _eventsToPlay = new List<DataManager.ReplayDataManager.BasicEventLog>();
        if (_replay.EventsLogList != null)
        {
            _eventsToPlay.AddRange(_replay.EventsLogList);
        }
        // Stable order by frame, so events of one frame play in the order they were recorded.
        for (int i = 1; i < _eventsToPlay.Count; i++)
        {
            DataManager.ReplayDataManager.BasicEventLog log = _eventsToPlay[i];
            int j = i - 1;
            while (j >= 0 && _eventsToPlay[j].FrameNumber > log.FrameNumber)
            {
                _eventsToPlay[j + 1] = _eventsToPlay[j];
                j--;
            }
            _eventsToPlay[j + 1] = log;
        }

        ResetPlayback();
        return true;
    }

    /// <summary>
    /// The recorded frames of one castle object, null when the replay has none for it.
    /// </summary>
    public List<DataManager.ReplayDataManager.ReplayFrame> GetFramesForObject(string objectId)
    {
        if (_replay == null || _replay.ReplayFramesDataList == null)
        {
            return null;
        }
        DataManager.ReplayDataManager.ReplayFramesData framesData = _replay.ReplayFramesDataList.Find(x => x.objectId == objectId);
        return framesData != null ? framesData.FramesList : null;
    }

    /// <summary>
    /// Starts or resumes playback at normal speed.
    /// </summary>
    public void StartReplaying()
    {
        if (_replay == null || _isPlaying)
        {
            return;
        }
        _isPlaying = true;
        _timeScale = 1f;
        Time.timeScale = _timeScale;
        OnPaused(false);
    }

    /// <summary>
    /// reset: back to 1x; otherwise the next speed of 1x, 2x, 4x. Returns the speed now in force.
    /// </summary>
    public float ChangeTimeScale(bool reset)
    {
        if (reset || _timeScale >= 4f)
        {
            _timeScale = 1f;
        }
        else
        {
            _timeScale *= 2f;
        }
        Time.timeScale = _timeScale;
        return _timeScale;
    }

    /// <summary>
    /// Holds playback where it is and freezes game time; StartReplaying resumes it.
    /// </summary>
    public void PauseReplaying()
    {
        if (!_isPlaying)
        {
            return;
        }
        _isPlaying = false;
        Time.timeScale = 0f;
        OnPaused(true);
    }

    /// <summary>
    /// Stops playback and restores normal time. quit: the replay screen is being left, so the
    /// moved objects are removed as well.
    /// </summary>
    public void StopReplaying(bool quit)
    {
        bool wasPlaying = _isPlaying;
        _isPlaying = false;
        _timeScale = 1f;
        Time.timeScale = 1f;
        if (quit)
        {
            ClearVisuals();
        }
        if (wasPlaying)
        {
            OnPaused(true);
        }
    }

    /// <summary>
    /// Plays the loaded replay again from its first frame.
    /// </summary>
    public void RestartReplaying()
    {
        ResetPlayback();
        OnBattleDamageCountChange(0);
        StartReplaying();
    }

    /// <summary>
    /// Seconds of replay left at normal speed; exactly 0 once the last frame has played or when no
    /// replay is loaded.
    /// </summary>
    public float GetReplayRemainingTimeInSeconds()
    {
        if (_replay == null || _currentFrame >= _replay.FramesCount)
        {
            return 0f;
        }
        return (_replay.FramesCount - _currentFrame) * Time.fixedDeltaTime;
    }

    private void ResetPlayback()
    {
        ClearVisuals();
        _isPlaying = false;
        _currentFrame = 0;
        _nextEventToPlay = 0;
        _lootedGold = 0;
        _lootedMana = 0;
        _starsCount = 0;
    }

    private void PlayFrame()
    {
        while (_nextEventToPlay < _eventsToPlay.Count && _eventsToPlay[_nextEventToPlay].FrameNumber <= _currentFrame)
        {
            PlayEvent(_eventsToPlay[_nextEventToPlay]);
            _nextEventToPlay++;
        }

        for (int i = _visuals.Count - 1; i >= 0; i--)
        {
            if (!MoveVisual(_visuals[i]))
            {
                if (_visuals[i].gameObject != null)
                {
                    UnityEngine.Object.Destroy(_visuals[i].gameObject);
                }
                _visuals.RemoveAt(i);
            }
        }
    }

    private void PlayEvent(DataManager.ReplayDataManager.BasicEventLog log)
    {
        if (log is DataManager.ReplayDataManager.ResourceEventLog)
        {
            DataManager.ReplayDataManager.ResourceEventLog resourceLog = (DataManager.ReplayDataManager.ResourceEventLog)log;
            _lootedGold += resourceLog.ResourceGold;
            _lootedMana += resourceLog.ResourceMana;
            OnLootChange(_lootedGold, _lootedMana, GoldToLoot, ManaToLoot, resourceLog.ResourceGold, resourceLog.ResourceMana,
                         new Vector3(resourceLog.PosX, resourceLog.PosY, resourceLog.PosZ));
        }
        else if (log is DataManager.ReplayDataManager.ScoreChangeEventLog)
        {
            OnBattleDamageCountChange(((DataManager.ReplayDataManager.ScoreChangeEventLog)log).Score);
        }
        else if (log is DataManager.ReplayDataManager.ParticleEventLog)
        {
            DataManager.ReplayDataManager.ParticleEventLog particleLog = (DataManager.ReplayDataManager.ParticleEventLog)log;
            Singleton.ParticleManager.SpawnParticleControl(particleLog.ParticleName, new Vector3(particleLog.PosX, particleLog.PosY, particleLog.PosZ));
        }
        else if (log is DataManager.ReplayDataManager.AttachedParticleEventLog)
        {
            DataManager.ReplayDataManager.AttachedParticleEventLog particleLog = (DataManager.ReplayDataManager.AttachedParticleEventLog)log;
            if (particleLog.FramesList == null || particleLog.FramesList.Count == 0)
            {
                return;
            }
            ParticleControl particle = Singleton.ParticleManager.SpawnParticleControl(particleLog.ParticleName, FramePosition(particleLog.FramesList[0].positionX, particleLog.FramesList[0].positionY, particleLog.zPosition), 0, 1f, false);
            if (particle != null)
            {
                PlaybackVisual visual = new PlaybackVisual();
                visual.gameObject = particle.gameObject;
                visual.zPosition = particleLog.zPosition;
                visual.frames = particleLog.FramesList;
                _visuals.Add(visual);
            }
        }
        else if (log is DataManager.ReplayDataManager.ProjectileEventLog)
        {
            DataManager.ReplayDataManager.ProjectileEventLog projectileLog = (DataManager.ReplayDataManager.ProjectileEventLog)log;
            GameObject projectile = SpawnProjectileVisual(projectileLog.EventType);
            if (projectile != null && projectileLog.FramesList != null)
            {
                PlaybackVisual visual = new PlaybackVisual();
                visual.gameObject = projectile;
                visual.zPosition = projectileLog.zPosition;
                visual.framesWithHp = projectileLog.FramesList;
                _visuals.Add(visual);
            }
        }
        else if (log.EventType == EventTypeEnum.STAR_GRANTED.ToString())
        {
            _starsCount++;
            OnBattleStarsCountChange(_starsCount);
        }
    }

    /// <summary>
    /// The projectile's prefab, stripped of its behaviour and physics so it only shows where the
    /// recording puts it: arrows and cannonballs by name, catapult projectiles as their generic
    /// type in PascalCase plus "Projectile" (as BigProjectile, DelayClusterProjectile).
    /// </summary>
    private GameObject SpawnProjectileVisual(string eventType)
    {
        string prefabName;
        if (eventType == EventTypeEnum.PROJECTILE_ARROW.ToString())
        {
            prefabName = "ArrowProjectile";
        }
        else if (eventType == EventTypeEnum.PROJECTILE_CANNON.ToString())
        {
            prefabName = "CannonballProjectile";
        }
        else
        {
            prefabName = string.Empty;
            foreach (string word in eventType.Replace("PROJECTILE_", string.Empty).Split('_'))
            {
                prefabName += word.Substring(0, 1) + word.Substring(1).ToLowerInvariant();
            }
            prefabName += "Projectile";
        }

        GameObject prefab = Resources.Load(PROJECTILES_PATH + prefabName) as GameObject;
        if (prefab == null)
        {
            return null;
        }

        GameObject projectile = UnityEngine.Object.Instantiate(prefab);
        foreach (BaseProjectile behaviour in projectile.GetComponentsInChildren<BaseProjectile>())
        {
            UnityEngine.Object.Destroy(behaviour);
        }
        foreach (ArrowProjectile behaviour in projectile.GetComponentsInChildren<ArrowProjectile>())
        {
            UnityEngine.Object.Destroy(behaviour);
        }
        foreach (CannonballProjectile behaviour in projectile.GetComponentsInChildren<CannonballProjectile>())
        {
            UnityEngine.Object.Destroy(behaviour);
        }
        foreach (Collider2D collider in projectile.GetComponentsInChildren<Collider2D>())
        {
            UnityEngine.Object.Destroy(collider);
        }
        foreach (Rigidbody2D body in projectile.GetComponentsInChildren<Rigidbody2D>())
        {
            UnityEngine.Object.Destroy(body);
        }
        return projectile;
    }

    /// <summary>
    /// Puts the visual at its latest recorded frame not after the current frame; false once it is
    /// gone: past its last frame, at a frame with no hit points left (a projectile that hit) or at
    /// a "gone" frame, or when its object was destroyed.
    /// </summary>
    private bool MoveVisual(PlaybackVisual visual)
    {
        if (visual.gameObject == null)
        {
            return false;
        }

        int count = visual.framesWithHp != null ? visual.framesWithHp.Count : visual.frames.Count;
        while (visual.frameIndex + 1 < count && RecordedFrameNumber(visual, visual.frameIndex + 1) <= _currentFrame)
        {
            visual.frameIndex++;
        }
        if (visual.frameIndex < 0)
        {
            return true;
        }
        if (visual.frameIndex == count - 1 && _currentFrame > RecordedFrameNumber(visual, visual.frameIndex))
        {
            return false;
        }

        ushort positionX, positionY, rotationZ;
        if (visual.framesWithHp != null)
        {
            DataManager.ReplayDataManager.ReplayFrameWithHp frame = visual.framesWithHp[visual.frameIndex];
            if (frame.hp == 0)
            {
                return false;
            }
            positionX = frame.positionX;
            positionY = frame.positionY;
            rotationZ = frame.rotationZ;
        }
        else
        {
            DataManager.ReplayDataManager.ReplayFrame frame = visual.frames[visual.frameIndex];
            if (ReplayRecorder.IsGoneFrame(frame.positionX, frame.positionY))
            {
                return false;
            }
            positionX = frame.positionX;
            positionY = frame.positionY;
            rotationZ = frame.rotationZ;
        }

        visual.gameObject.transform.position = FramePosition(positionX, positionY, visual.zPosition);
        visual.gameObject.transform.rotation = Quaternion.Euler(0f, 0f, ReplayRecorder.UnpackRotation(rotationZ));
        return true;
    }

    private static int RecordedFrameNumber(PlaybackVisual visual, int index)
    {
        return visual.framesWithHp != null ? visual.framesWithHp[index].frame : visual.frames[index].frame;
    }

    private static Vector3 FramePosition(ushort positionX, ushort positionY, float z)
    {
        return new Vector3(ReplayRecorder.UnpackPosition(positionX), ReplayRecorder.UnpackPosition(positionY), z);
    }

    private void ClearVisuals()
    {
        foreach (PlaybackVisual visual in _visuals)
        {
            if (visual.gameObject != null)
            {
                UnityEngine.Object.Destroy(visual.gameObject);
            }
        }
        _visuals.Clear();
    }
    #endregion

    /// <summary>
    /// One fixed step: while recording, every recorder stores the current frame; while playing,
    /// the current frame's events and moves play. Then the frame advances; playback stops after
    /// the last frame.
    /// </summary>
    public void FixedUpdate()
    {
        if (_isRecording)
        {
            if (_currentFrame >= _maxFramesToRecord)
            {
                return;
            }
            for (int i = _recorders.Count - 1; i >= 0; i--)
            {
                if (_recorders[i] == null)
                {
                    continue;
                }
                _recorders[i].RecordFrame((ushort)_currentFrame);
            }
            _currentFrame++;
        }
        else if (_isPlaying)
        {
            PlayFrame();
            if (_currentFrame + 1 >= _replay.FramesCount)
            {
                _currentFrame = _replay.FramesCount;
                StopReplaying(false);
                return;
            }
            _currentFrame++;
        }
    }
}
