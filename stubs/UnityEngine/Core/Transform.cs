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

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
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

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 up
        {
            get { return rotation * new Vector3(0f, 1f, 0f); }
            set { rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), value); }
        }

        public Vector3 right
        {
            get { return rotation * new Vector3(1f, 0f, 0f); }
            set { rotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), value); }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // ---- space conversions ----

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + m_LocalPosition;
            return m_Parent is null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent is null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z)
        {
            return InverseTransformPoint(new Vector3(x, y, z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return TransformPoint(vector) - TransformPoint(Vector3.zero);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);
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

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z), Space.Self);
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo is null ? translation : relativeTo.TransformDirection(translation);
        }

        public void Rotate(Vector3 eulerAngles)
        {
            Rotate(eulerAngles, Space.Self);
        }

        public void Rotate(Vector3 eulerAngles, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulerAngles);
            if (relativeTo == Space.Self)
            {
                m_LocalRotation = m_LocalRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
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

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, new Vector3(0f, 1f, 0f));
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, new Vector3(0f, 1f, 0f));
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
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
            return m_Children[index];
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !(t is null); t = t.m_Parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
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

        public int GetSiblingIndex()
        {
            return m_Parent is null ? 0 : m_Parent.m_Children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent is null)
            {
                return;
            }
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(System.Math.Max(0, System.Math.Min(index, m_Parent.m_Children.Count)), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void DetachChildren()
        {
            foreach (Transform child in m_Children.ToArray())
            {
                child.SetParent(null, true);
            }
        }

        public IEnumerator GetEnumerator()
        {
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
