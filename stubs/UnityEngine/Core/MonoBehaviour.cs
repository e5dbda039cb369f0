// Stand-in for the Unity engine's MonoBehaviour (script base: coroutines, Invoke), so the game's code runs here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the game's scripts: the player loop calls their Awake, OnEnable, Start, Update... by name.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        [NotCloned] internal bool m_Awoken;
        [NotCloned] internal bool m_Started;
        [NotCloned] internal bool m_OnEnableCalled;
        [NotCloned] internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        [NotCloned] internal readonly List<InvokeEntry> m_Invokes = new List<InvokeEntry>();

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
            {
                if (c.m_Routine == routine)
                {
                    Coroutines.Stop(c);
                }
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
            {
                Coroutines.Stop(c);
            }
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            m_Invokes.Add(new InvokeEntry(methodName, Time.time + Math.Max(0f, time), -1f));
        }

    }

    /// <summary>A pending Invoke/InvokeRepeating call.</summary>
    internal sealed class InvokeEntry
    {
        public readonly string MethodName;
        public float DueTime;
        public readonly float RepeatRate;
        public int AddedFrame;

        public InvokeEntry(string methodName, float dueTime, float repeatRate)
        {
            MethodName = methodName;
            DueTime = dueTime;
            RepeatRate = repeatRate;
            AddedFrame = Time.frameCount;
        }
    }
}
