using System;
using System.Diagnostics;

// USAGE EXAMPLE
//
//using(new StopwatchUtil("SomeCode")) {SomeCode}
//
//Debug Console log will then contain:
//[18:25:44] Profiled SomeCode: 12.84ms


public class StopwatchUtil : IDisposable
{
    private string _text;
    private Stopwatch _stopwatch;

    /// <summary>
    /// Timing starts at construction, so create it in a using block around the code being measured.
    /// </summary>
    public StopwatchUtil(string text = null)
    {
        _text = text;
        _stopwatch = Stopwatch.StartNew();
    }

    public virtual void Dispose()
    {
        _stopwatch.Stop();
        // ElapsedMilliseconds is a whole number, so the two decimals always show as zeros.
        UnityEngine.Debug.Log(string.Format("Profiled {0}: {1:0.00}ms", _text, _stopwatch.ElapsedMilliseconds));
    }
}
