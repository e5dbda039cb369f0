// Stand-in for the Unity engine's GameObject, so the game's code runs here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An object in a scene: a Transform, a list of components, an active flag, layer and tag.</summary>
    public sealed partial class GameObject : Object
    {
        [NotCloned] internal readonly List<Component> m_Components = new List<Component>();
        [NotCloned] internal Transform m_Transform;
        [NotCloned] internal bool m_Active = true;
        [NotCloned] internal bool m_IsTemplate;
        [NotCloned] internal SceneManagement.SceneData m_Scene;
        [NotCloned] int m_Layer;
        [NotCloned] string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool template)
        {
            this.name = name;
            m_IsTemplate = template;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!template)
            {
                EngineLoop.RegisterGameObject(this);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return m_Layer; }
            // Any int is stored in this stub, while Unity reports an error when the layer lies
            // outside 0 to 31.
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted in this stub, and null or empty becomes "Untagged"; Unity
            // throws for a tag that is not defined in its tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag)
        {
            // This stub only compares strings and accepts a tag that is not defined, where Unity
            // reports an error.
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_IsTemplate || m_Destroyed)
                {
                    return false;
                }
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    GameObject go = t.m_GameObject;
                    if (!go.m_Active || go.m_IsTemplate)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            m_Active = value;
            EngineLoop.OnHierarchyActiveChanged(this, before);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return EngineLoop.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            // Any T is accepted in this stub, and a T that no component matches gives default(T);
            // Unity throws an ArgumentException when T is neither a Component type nor an
            // interface.
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            CollectComponents(found, false);
            return found.ToArray();
        }

        void CollectComponents<T>(List<T> into, bool first)
        {
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    into.Add(t);
                    if (first)
                    {
                        return;
                    }
                }
            }
        }

        void CollectInChildren<T>(List<T> into, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeInHierarchy && !m_IsTemplate)
            {
                return;
            }
            if (!includeInactive && !m_Active)
            {
                return;
            }
            CollectComponents(into, first);
            if (first && into.Count > 0)
            {
                return;
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                child.m_GameObject.CollectInChildren(into, includeInactive, first);
                if (first && into.Count > 0)
                {
                    return;
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (t.m_GameObject.activeInHierarchy || t.m_GameObject.m_IsTemplate)
                {
                    T found = t.m_GameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- finding ----

        /// <summary>Finds an active object by name, or by a path "a/b/c" from a root object ("/a/b" must start at a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool rooted = name.StartsWith("/", StringComparison.Ordinal);
            string path = rooted ? name.Substring(1) : name;
            string[] parts = path.Split('/');
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                Transform t = go.m_Transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.m_Parent;
                    if (t == null || t.m_GameObject.name != parts[i])
                    {
                        match = false;
                        break;
                    }
                }
                if (match && (!rooted || t.m_Parent == null))
                {
                    return go;
                }
            }
            return null;
        }

    }
}
