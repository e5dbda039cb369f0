/*
 * Keeps the game's clocks. A stopwatch gives seconds since init, and each Update turns the gap
 * since the previous call into scaled deltas and running totals for real, game and physics time.
 * It also tracks UTC time from the server: it resyncs on resume and discards a reply that was in
 * flight during a pause. When a pause lasts longer than five minutes of stopwatch time, it
 * restarts the application.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class TimeMachine : BaseSingletonObject
{
    public enum UTCSyncState
    {
        UTC_TIME_LOCAL,
        UTC_TIME_SERWER
    }

    public enum TimeMode
    {
        TIME_GAME,
        TIME_ENGINE
    }

	/// <summary>
	/// Holds one clock's latest delta and running total, where each delta is real seconds times the
	/// current scale.
	/// </summary>
	private class TimeTriple
	{
		public float totalTime;
		public float deltaTime;
        private float _currentScale = 1.0f;
        private float _constantScale = 1.0f;

        public TimeTriple(float constantScale)
        {
            _constantScale = constantScale;
            _currentScale = constantScale;
        }

        public float currentScale
        {
            get { return this._currentScale; }
            // The value set is multiplied by the constant scale, so on the physics clock (constant
            // 1.5) setting 2 stores 3.
            set { this._currentScale = value * _constantScale; }
        }

        public float constantScale
        {
            get { return _constantScale; }
            set { _constantScale = value; }
        }

		public void Update(float deltaTimeReal)
		{
			deltaTime = deltaTimeReal * _currentScale;
			totalTime += deltaTime;
		}
	}
    public UTCSyncState UTCTimeState { get; private set; }
    public static bool IsApideprecated { get; private set; }
    /// <summary>
    /// Stopwatch reading at the moment the last server time arrived; GetRealUtcTime adds the
    /// seconds elapsed since then.
    /// </summary>
    private float _timeSinceStartupToGetServerTime = 0.0f;
    private DateTime _serverTimeUTC = DateTime.UtcNow;
    
    private bool _synchronizationInProgress = false;
    /// <summary>
    /// Cleared when the app pauses during a request, which marks the pending reply as stale.
    /// </summary>
    private bool _synchronizationIsValid = true;

    private void UtcOnInitialized()
    {
        UTCTimeState = UTCSyncState.UTC_TIME_LOCAL;
        _serverTimeUTC = DateTime.UtcNow;
        _timeSinceStartupToGetServerTime = 0.0f;
        _synchronizationInProgress = false;
        _synchronizationIsValid = true;
    }

    private void UtcOnApplicationPause(bool pause)
    {
        if (pause)
        {
            UTCTimeState = UTCSyncState.UTC_TIME_LOCAL;
            if (_synchronizationInProgress)
            {
                _synchronizationIsValid = false;
            }
        }
        else
        {
            Debug.Log("Unpause application: Synchonize UTC Time start");
            SynchronizeUtcTime();
        }
    }

    public void SynchronizeUtcTime()
    {
        // Only one server-time request is outstanding at a time; further calls return until it
        // answers.
        if (_synchronizationInProgress == true)
            return;

        _synchronizationInProgress = true;

        Debug.Log("Unpause application: Synchonize UTC Time call GetServerTime");
        Usefull.Request.GetServerTime(new ServerRequestComplete(this.OnGetServerTime));
    }

    private void OnGetServerTime(ServerRequest request)
    {
        ServerTimeData serverTimeData = request.GetData<ServerTimeData>();
        _synchronizationInProgress = false;

        Debug.Log("OnGetServerTime response: check synchronization Is Valid");

        // A pause happened while waiting, so this answer is dropped and a fresh request is sent.
        if (_synchronizationIsValid == false)
        {
            _synchronizationIsValid = true;
            SynchronizeUtcTime();
            return;
        }

        Debug.Log("OnGetServerTime response: Done");

        _serverTimeUTC = serverTimeData.ServerTimeUTC;
        _timeSinceStartupToGetServerTime = timeSinceStartup;
        UTCTimeState = UTCSyncState.UTC_TIME_SERWER;
    }

    public DateTime GetRealUtcTime()
    {
        // For example, server time T received at stopwatch 10 s gives T plus 60 s when read at 70
        // s. Before any reply arrives, it counts from the local UTC time taken at init.
        return _serverTimeUTC + TimeSpan.FromSeconds(timeSinceStartup - _timeSinceStartupToGetServerTime);
    }

    public int frameSinceLastUnpause {get; private set;}

	TimeTriple _real = new TimeTriple(1.0f);
	TimeTriple _game = new TimeTriple(1.0f);

	public float deltaTimeReal  {  get { return _real.deltaTime; } }
	public float deltaTimeGame  {  get { return _game.deltaTime; } }

    public float deltaTimeRealWithBackgroundCounting {get; private set;}

	public float totalTimeReal  {  get { return _real.totalTime; } }
    public float totalTimeGame  {  get { return _game.totalTime; } }

    /// <summary>
    /// Physics time advances 1.5 times as fast as real time: one real second adds 1.5 to
    /// totalTimePhysics.
    /// </summary>
    TimeTriple _physics = new TimeTriple(EARTH_PHYSICS_SPEED);

    float _timeScale = 1.0f;
    public float timeScale
    {
        get { return _timeScale; }
        private set{}
    }


    Stopwatch stopwatchStart;
    public float timeSinceStartup
    {
        // Whole milliseconds divided by 1000, so the value moves in steps of 0.001 s.
        get { return stopwatchStart.ElapsedMilliseconds / 1000.0f; }
        private set {}
    }

    const float         PHYSYCS_WARMUP_SCALE        = 0.02f;

    const float         EARTH_PHYSICS_SPEED = 1.5f;
    const float         WATER_PHYSICS_SPEED = 1.13f;


    float               _previousTimeReal           = 0.0f;
    float               _timeBeforePause            = 0.0f;


    public float totalTimePhysics { get { return _physics.totalTime; } }
    public float deltaTimePhysics { get { return _physics.deltaTime; } }

    const float         TIME_TO_CALL_RESTART                = 300f;

    public TimeMachine()
    {
        stopwatchStart = Stopwatch.StartNew();
    }

	~TimeMachine()
	{
        stopwatchStart = null;
	}
    protected override void InitInternal()
    {
        base.InitInternal();

        _real = new TimeTriple(1.0f);
        _game = new TimeTriple(1.0f);
        _physics = new TimeTriple(EARTH_PHYSICS_SPEED);

        _timeScale = 1.0f;

        _previousTimeReal = 0.0f;
        _timeBeforePause = 0.0f;

        // Restarting the stopwatch makes timeSinceStartup count from this init, which matches the
        // zeroed previous-time fields.
        stopwatchStart = Stopwatch.StartNew();

        UtcOnInitialized();
    }

    protected override void DeinitInternal()
    {

        _real = null;
        _game = null;
        _physics = null;

        base.DeinitInternal();
    }

	public void OnApplicationPause(bool pause)
	{
        if (!pause)
        {
            // If more than 300 s of stopwatch time passed since the pause, the app is reset and
            // the rest of this method is skipped.
            if (timeSinceStartup - _timeBeforePause > TIME_TO_CALL_RESTART)
            {
                Singleton.ScenesManager.ResetApplication();
                return;
            }
        }
        else if (pause)
        {
            _timeBeforePause = timeSinceStartup;
            // The background-counting mark is set only here, so the first Update after resume
            // includes the paused gap in deltaTimeRealWithBackgroundCounting.
            _previousTimeRealBackgroundCounting = timeSinceStartup;
        }

        // Set on both pause and resume so the paused gap is left out of the next deltaTimeReal.
        _previousTimeReal = timeSinceStartup;

        UtcOnApplicationPause(pause);
    }

    float _previousTimeRealBackgroundCounting = 0.0f;

    public void Update()
    {
        

        // The same real delta feeds all three clocks, and each clock scales it by its own factor.
        float deltaTimeReal = timeSinceStartup - _previousTimeReal;
        _previousTimeReal = timeSinceStartup;

        _real.Update(deltaTimeReal);
        _game.Update(deltaTimeReal);
		_physics.Update(deltaTimeReal);


        // If no Update runs while paused, pausing at 100 s, resuming at 160 s and updating at
        // 160.02 s gives deltaTimeReal 0.02 but 60.02 here.
        deltaTimeRealWithBackgroundCounting = timeSinceStartup - _previousTimeRealBackgroundCounting;
        _previousTimeRealBackgroundCounting = timeSinceStartup;

        frameSinceLastUnpause++;
	}

}
