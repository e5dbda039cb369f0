/*
 * Static logging and assertion helpers. Most methods carry Conditional attributes, so calls to
 * them, together with their argument expressions, are removed at compile time unless the calling
 * code defines DEBUG_UTILS, or DEBUG_UTILS_CHECK_FOR_TROUBLES for RunInCheckMode.
 */
using System.Diagnostics;
using System;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DebugUtils
{
    /// <summary>
    /// When compiled in, a false condition throws and stops the caller; SoftAssert below only logs
    /// a warning.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void Assert(bool condition, object msg = null)
    {
        if (!condition)
        {
            throw new Exception("ASSERT: " + msg);
        }
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void SoftAssert(bool condition, object msg = null)
    {
        if (!condition)
        {
            UnityEngine.Debug.LogWarning(msg);
        }
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void Panic(object msg = null)
    {
        throw new Exception("PANIC: " + msg);
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void NotImplemented()
    {
        throw new NotImplementedException();
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void Warrning(object msg = null)
    {
        Debug.Log("WARRNING: " + msg);
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void TimeStamp(object msg = null)
    {
        Debug.Log("T: " + Time.realtimeSinceStartup + " " + msg);
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void FrameStamp(object msg = null, object prefix = null)
    {
        Debug.Log(prefix + "F: " + Time.frameCount + " " + msg);
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void Function(object msg = null)
    {
        // Frame 1 is the method that called Function, so the log shows the caller's name rather
        // than "Function".
        StackFrame frame = new StackFrame(1, true);
        Debug.Log(frame.GetMethod().Name + " " + msg);
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void CallStack(object msg = null, int depth = 3, object prefix = null)
    {
        string calls = string.Empty;
        // Walks frames 1 through depth, nearest caller first, joined with " < ". For example,
        // depth 3 from C, called by B, called by A, gives "C < B < A". Frames past the top of the
        // stack have no method and are skipped.
        for (int i = 1; i <= depth; i++)
        {
            StackFrame frame = new StackFrame(i, true);
            if (frame == null) continue;
            if (frame.GetMethod() == null) continue;
            if (!string.IsNullOrEmpty(calls))
            {
                calls += " < ";
            }
            calls += frame.GetMethod().Name;
        }
        Debug.Log(prefix + "F: " + Time.frameCount + " " + calls + " " + msg);
    }

    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void RunInDebug(object obj)
    {
    }


    [System.Diagnostics.Conditional("DEBUG_UTILS")]
    public static void ConditionalWarning(bool condition, object msg = null)
    {
        if (condition)
            UnityEngine.Debug.LogWarning(msg);
    }

    /// <summary>
    /// Uses its own symbol, so check-mode code can be switched on separately from the DEBUG_UTILS
    /// helpers.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_UTILS_CHECK_FOR_TROUBLES")]
    public static void RunInCheckMode(System.Action method)
    {
        method();
    }

    public static void Log(object msg)
    {
    }

    public static void LogError(object msg)
    {
    }

    public static void LogWarning(object msg)
    {
    }

    /// <summary>
    /// Recurses up to the root, whose null parent adds an empty string, so the result starts with
    /// the separator: a child "Arm" under root "Body" yields "-&gt;Body-&gt;Arm".
    /// </summary>
    public static string GetFullPathForObject(Transform t, string separator = "->")
    {
        if (t == null)
            return string.Empty;

        return GetFullPathForObject(t.parent, separator) + separator + t.name;
    }
}
