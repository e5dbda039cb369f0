// Stand-in for the Unity engine's coroutine types (Coroutine, yield instructions, AsyncOperation), so the game's code runs here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the values a coroutine may yield to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yield it from another coroutine to wait until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal WaitKind m_WaitKind;
        internal object m_WaitOn;
        internal float m_WaitUntil;
        internal int m_YieldFrame;

        internal Coroutine()
        {
        }
    }

    /// <summary>Waits the given number of seconds of scaled game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Waits until the end of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>An operation that ends after some frames (scene loads, resource loads).</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        bool m_AllowSceneActivation = true;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_IsDone ? 1f : m_Progress; }
        }

        public bool allowSceneActivation
        {
            get { return m_AllowSceneActivation; }
            set { m_AllowSceneActivation = value; }
        }

        internal void SetDone()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }

    internal enum WaitKind
    {
        NextFrame,
        Seconds,
        EndOfFrame,
        Routine,
        Operation,
    }

    /// <summary>Runs coroutines: each is stepped at once on start, then when what it yielded is over.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Clear()
        {
            s_Running.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            owner.m_Coroutines.Add(c);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            Finish(c, false);
        }

        static void Finish(Coroutine c, bool resumeWaiters)
        {
            if (c.m_Done)
            {
                return;
            }
            c.m_Done = true;
            s_Running.Remove(c);
            c.m_Owner.m_Coroutines.Remove(c);
            if (!resumeWaiters)
            {
                return;
            }
            foreach (Coroutine waiter in s_Running.ToArray())
            {
                if (!waiter.m_Done && waiter.m_WaitKind == WaitKind.Routine && ReferenceEquals(waiter.m_WaitOn, c))
                {
                    Step(waiter);
                }
            }
        }

        static void Step(Coroutine c)
        {
            if (c.m_Done)
            {
                return;
            }
            if (Object.IsNullOrDestroyed(c.m_Owner))
            {
                Finish(c, false);
                return;
            }
            bool more;
            try
            {
                more = c.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Finish(c, true);
                EngineLoop.ReportException(e);
                return;
            }
            if (!more)
            {
                Finish(c, true);
                return;
            }
            SetWait(c, c.m_Routine.Current);
        }

        static void SetWait(Coroutine c, object current)
        {
            c.m_YieldFrame = Time.frameCount;
            c.m_WaitOn = current;
            switch (current)
            {
                case null:
                    c.m_WaitKind = WaitKind.NextFrame;
                    break;
                case WaitForSeconds ws:
                    c.m_WaitKind = WaitKind.Seconds;
                    c.m_WaitUntil = Time.time + ws.m_Seconds;
                    break;
                // With no rendering here, the loop runs this phase right after LateUpdate, where
                // Unity resumes such waits only after cameras and GUI have rendered.
                case WaitForEndOfFrame _:
                    c.m_WaitKind = WaitKind.EndOfFrame;
                    break;
                case Coroutine other:
                    c.m_WaitKind = other.m_Done ? WaitKind.NextFrame : WaitKind.Routine;
                    break;
                case AsyncOperation _:
                    c.m_WaitKind = WaitKind.Operation;
                    break;
                case IEnumerator nested:
                    Coroutine child = Start(c.m_Owner, nested);
                    c.m_WaitOn = child;
                    c.m_WaitKind = child.m_Done ? WaitKind.NextFrame : WaitKind.Routine;
                    break;
                default:
                    c.m_WaitKind = WaitKind.NextFrame;
                    break;
            }
        }

        /// <summary>Steps the coroutines whose wait of the given phase is over.</summary>
        internal static void RunPhase(WaitKind phase)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Done)
                {
                    continue;
                }
                if (Object.IsNullOrDestroyed(c.m_Owner))
                {
                    Finish(c, false);
                    continue;
                }
                if (IsReady(c, phase))
                {
                    Step(c);
                }
            }
        }

        static bool IsReady(Coroutine c, WaitKind phase)
        {
            switch (c.m_WaitKind)
            {
                case WaitKind.EndOfFrame:
                    return phase == WaitKind.EndOfFrame;
                case WaitKind.NextFrame:
                    return phase == WaitKind.NextFrame && c.m_YieldFrame < Time.frameCount;
                case WaitKind.Seconds:
                    return phase == WaitKind.NextFrame && c.m_YieldFrame < Time.frameCount && Time.time >= c.m_WaitUntil;
                case WaitKind.Routine:
                    return phase == WaitKind.NextFrame && ((Coroutine)c.m_WaitOn).m_Done;
                case WaitKind.Operation:
                    return phase == WaitKind.NextFrame && c.m_YieldFrame < Time.frameCount && ((AsyncOperation)c.m_WaitOn).isDone;
            }
            return false;
        }
    }
}
