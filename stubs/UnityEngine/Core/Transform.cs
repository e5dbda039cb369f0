// Stand-in for the Unity engine's Transform (position, rotation, scale and the parent/child tree), so the game's code runs here.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Where a GameObject is, relative to its parent, and its children.</summary>
    public partial class Transform : Component, IEnumerable
    {
        [NotCloned] internal Transform m_Parent;
        [NotCloned] internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        // ---- local values ----

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        // ---- space conversions ----

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + m_LocalPosition;
            return m_Parent is null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent is null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        static float Divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        // ---- moving ----

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World)
            {
                position += translation;
            }
            else
            {
                position += TransformDirection(translation);
            }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent))
            {
                return;
            }
            for (Transform p = parent; !(p is null); p = p.m_Parent)
            {
                if (ReferenceEquals(p, this))
                {
                    Debug.LogError("Cannot make a Transform a child of itself or of its own child.");
                    return;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;
            SceneManagement.SceneData scene = root.m_GameObject.m_Scene;
            if (!(m_Parent is null))
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if (!(parent is null))
            {
                parent.m_Children.Add(this);
                scene = parent.root.m_GameObject.m_Scene;
            }
            m_GameObject.m_Scene = scene;
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = parent is null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            EngineLoop.OnHierarchyActiveChanged(m_GameObject, wasActive);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!(t.m_Parent is null))
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An out-of-range index throws the List's ArgumentOutOfRangeException here, while
            // Unity throws a UnityException saying the child is out of bounds.
            return m_Children[index];
        }

        /// <summary>Finds a child by name, or by a path "a/b" below this transform (inactive children too).</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.m_Children)
                {
                    if (child.m_GameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public IEnumerator GetEnumerator()
        {
            // This enumerates a copy of the child list, so children reparented during a foreach
            // are still visited. Unity's enumerator reads the live child list by index, so there
            // such a loop skips the child that follows each one that leaves.
            return m_Children.ToArray().GetEnumerator();
        }
    }

    /// <summary>The coordinate space to move or rotate in.</summary>
    public enum Space
    {
        World = 0,
        Self = 1,
    }
}
