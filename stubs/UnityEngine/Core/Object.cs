// Stand-in for the Unity engine's Object (base of every engine object), so the game's code runs here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Marks an engine bookkeeping field that Instantiate must not copy.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NotClonedAttribute : Attribute
    {
    }

    /// <summary>Base of every engine object; a destroyed object compares equal to null (Unity's null rule).</summary>
    public partial class Object
    {
        static int s_NextInstanceId;

        [NotCloned] internal int m_InstanceID;
        [NotCloned] internal bool m_Destroyed;
        [NotCloned] internal bool m_DestroyPending;
        [NotCloned] string m_Name;
        [NotCloned] HideFlags m_HideFlags;

        public Object()
        {
            // Ids here count up from 1 for every object, and clones take the next number too,
            // whereas Unity gives objects created at runtime negative ids.
            m_InstanceID = ++s_NextInstanceId;
        }

        public string name
        {
            get { return GetNameInternal(); }
            set { SetNameInternal(value); }
        }

        internal virtual string GetNameInternal()
        {
            return m_Name ?? "";
        }

        internal virtual void SetNameInternal(string value)
        {
            m_Name = value;
        }

        public HideFlags hideFlags
        {
            get { return m_HideFlags; }
            set { m_HideFlags = value; }
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        internal static bool IsNullOrDestroyed(Object o)
        {
            return o is null || o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNullOrDestroyed(x);
            bool yNull = IsNullOrDestroyed(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNullOrDestroyed(exists);
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && m_Destroyed;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Hook for Instantiate of a plain (non-GameObject) object: a copy with a new id.
        /// Engine types holding arrays or lists may override it to copy them.</summary>
        internal protected virtual Object CloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextInstanceId;
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            return copy;
        }

        /// <summary>Hook called when the object is really destroyed (end of frame or DestroyImmediate).</summary>
        internal protected virtual void OnObjectDestroyed()
        {
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            if (IsAssetObject(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (t > 0f)
            {
                EngineLoop.ScheduleDestroy(obj, t);
                return;
            }
            EngineLoop.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            if (!allowDestroyingAssets && IsAssetObject(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>True for a prefab template (a loaded prefab or a part of one).</summary>
        static bool IsAssetObject(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.m_GameObject;
            return go != null && go.transform.root.m_GameObject.m_IsTemplate;
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DestroyObject(Object obj, float t)
        {
            Destroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNullOrDestroyed(target))
            {
                return;
            }
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
            }
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindActiveObjects(type, true))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EngineLoop.FindActiveObjects(typeof(T), false))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(EngineLoop.FindActiveObjects(type, false)).ToArray();
        }

        // ---- instantiation ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, position, rotation, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Instantiate(original, position, rotation, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, position, rotation, parent);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, worldPositionStays);
        }
    }
}
