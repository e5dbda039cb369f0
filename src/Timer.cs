using System.Collections;
using UnityEngine;

/// <summary>
/// Countdown on startup-relative time run by a coroutine on the singleton; OnTimeElapsed fires once
/// at the end.
/// </summary>
public class Timer
{
    public delegate void OnTimeElapsedHandler();

    public event OnTimeElapsedHandler OnTimeElapsed = delegate {}; 

    private float _startTimeStamp;

    private IEnumerator _timerCoroutine;

    public Timer()
    {
        IsTimerRunning = false;
        ResetTimeCounters();
    }

    public float TimeToCount { private set; get; }// in sec
    public float TimeFromStart { private set; get; }// in sec
    public bool IsTimerRunning { private set; get; }

    private void ResetTimeCounters()
    {
        _startTimeStamp = 0;
        TimeToCount = 0;
        TimeFromStart = 0;
    }

    private IEnumerator UpdateTimerCoroutine()
    {
        IsTimerRunning = true;
        // Checked once per frame at end of frame, so the event can fire up to a frame late; a time
        // of zero or less ends at once.
        while(TimeFromStart < TimeToCount)
        {
            TimeFromStart = Singleton.TimeMachine.timeSinceStartup - _startTimeStamp;
            yield return new WaitForEndOfFrame();
        }

        IsTimerRunning = false;
        OnTimeElapsed();
    }

    /// <summary>
    /// Starts the timer coroutine, if timer is not running before. Note, that method doesn't reset TimeToCount and TimeFromStart.
    /// </summary>
    public void Start(float timeToCount)
    {
        // Stops a previous run so two coroutines never count at once.
        StopTimerCoroutine();   // --- If Timer Already Stopped
        
        TimeToCount = timeToCount;
        TimeFromStart = 0;
        _startTimeStamp = Singleton.TimeMachine.timeSinceStartup;
        _timerCoroutine = UpdateTimerCoroutine();
        Singleton.Instance.StartCoroutine(_timerCoroutine);// weird, but no matter when timer used only as start reference
    }

    /// <summary>
    /// Stops the coroutine, if Timer Isn't Running.
    /// </summary>
    private void StopTimerCoroutine()
    {
        if(IsTimerRunning)
        {
            // A stopped coroutine never reaches OnTimeElapsed.
            Singleton.Instance.StopCoroutine(_timerCoroutine);
            IsTimerRunning = false;
        }
    }
    /// <summary>
    /// Immediately stops the timer, no OnComplete event is called/
    /// </summary>
    public void Terminate()
    {
        ResetTimeCounters();
        StopTimerCoroutine();
    }

    /// <summary>
    /// Gets  internal time count > 0
    /// </summary>
    public float GetTimeToEnd()
    {
        // Clamped at zero; after Terminate the timestamp and target are zero, so this returns
        // zero.
        float res = TimeToCount - (Singleton.TimeMachine.timeSinceStartup - _startTimeStamp);
        if(res < 0) res = 0;
        return res;
    }
}
