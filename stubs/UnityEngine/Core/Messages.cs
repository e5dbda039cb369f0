// Part of the Unity engine stand-in: finds and calls script messages (Update, OnDestroy, SendMessage targets) by name, at any access level, as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Looks up message methods by name on a script's type chain and calls them.</summary>
    internal static class Messages
    {
        /// <summary>
        /// Finds methods of a given name on a script's type chain and calls them, caching each
        /// (type, name) lookup under a lock. Call prefers a one-parameter method whose type accepts
        /// the value, then a parameterless one, and for a null value a one-parameter method given
        /// its type's default. Send runs Call on every live MonoBehaviour in a copy of the object's
        /// component list, and exceptions thrown inside a message go to EngineLoop.ReportException.
        /// </summary>
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>All methods of that name on the type chain (most derived first), stopping below MonoBehaviour.</summary>
        internal static MethodInfo[] Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out MethodInfo[] found))
                {
                    return found;
                }
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        // Overrides share a base definition, so only the most derived one is kept.
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                            && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition() || SameSignature(x, m)))
                        {
                            list.Add(m);
                        }
                    }
                }
                found = list.ToArray();
                s_Cache[(type, name)] = found;
                return found;
            }
        }

        static bool SameSignature(MethodInfo a, MethodInfo b)
        {
            ParameterInfo[] pa = a.GetParameters();
            ParameterInfo[] pb = b.GetParameters();
            return pa.Length == pb.Length && (pa.Length == 0 || pa[0].ParameterType == pb[0].ParameterType);
        }

        /// <summary>The parameterless method of that name, or null.</summary>
        internal static MethodInfo FindParameterless(Type type, string name)
        {
            foreach (MethodInfo m in Find(type, name))
            {
                if (m.GetParameters().Length == 0)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>Calls the method of that name on the script, passing the value when it takes one. Exceptions are logged.</summary>
        internal static object Call(MonoBehaviour target, string name, object value, bool passValue, out bool found)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            MethodInfo chosen = null;
            object[] args = null;
            if (passValue && value != null)
            {
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value))
                    {
                        chosen = m;
                        args = new object[] { value };
                        break;
                    }
                }
            }
            if (chosen == null)
            {
                foreach (MethodInfo m in methods)
                {
                    if (m.GetParameters().Length == 0)
                    {
                        chosen = m;
                        break;
                    }
                }
            }
            if (chosen == null && value == null)
            {
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1)
                    {
                        chosen = m;
                        Type pt = ps[0].ParameterType;
                        args = new object[] { pt.IsValueType ? Activator.CreateInstance(pt) : null };
                        break;
                    }
                }
            }
            found = chosen != null;
            if (chosen == null)
            {
                return null;
            }
            return Invoke(target, chosen, args);
        }

        internal static object Invoke(object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.ReportException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Sends a message to every script on the object; true when one of them had the method.</summary>
        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !c.m_Destroyed)
                {
                    Call(mb, name, value, true, out bool found);
                    received |= found;
                }
            }
            return received;
        }
    }
}
