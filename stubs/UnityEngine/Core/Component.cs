// Stand-in for the Unity engine's Component and Behaviour, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject; its name, tag and lookups are the GameObject's.</summary>
    public partial class Component : Object
    {
        [NotCloned] internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject?.transform; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        internal override string GetNameInternal()
        {
            return m_GameObject != null ? m_GameObject.name : base.GetNameInternal();
        }

        internal override void SetNameInternal(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.name = value;
            }
            else
            {
                base.SetNameInternal(value);
            }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

    }

    /// <summary>A component that can be switched on and off.</summary>
    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                EngineLoop.OnEnabledChanged(this);
            }
        }

    }

    /// <summary>Options for SendMessage.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    /// <summary>Bit mask that controls object destruction, saving and visibility.</summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }
}
