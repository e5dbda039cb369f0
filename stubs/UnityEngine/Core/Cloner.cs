// Part of the Unity engine stand-in: Object.Instantiate. A GameObject is cloned with its children and copies of its
// components' serialized fields; references to objects inside the original are pointed at the clone's copies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Makes the copies Object.Instantiate returns.</summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            Check(original);
            if (!(original is GameObject) && !(original is Component))
            {
                return CloneAsset(original);
            }
            GameObject root = CloneTree(original, out Dictionary<Object, Object> map);
            Transform src = RootOf(original).transform;
            if (parent is null || worldPositionStays)
            {
                root.transform.localPosition = src.position;
                root.transform.localRotation = src.rotation;
            }
            if (!(parent is null))
            {
                root.transform.SetParent(parent, worldPositionStays);
            }
            Wake(root);
            return map[original];
        }

        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            Check(original);
            if (!(original is GameObject) && !(original is Component))
            {
                return CloneAsset(original);
            }
            GameObject root = CloneTree(original, out Dictionary<Object, Object> map);
            if (!(parent is null))
            {
                root.transform.SetParent(parent, false);
            }
            root.transform.position = position;
            root.transform.rotation = rotation;
            Wake(root);
            return map[original];
        }

        static void Check(Object original)
        {
            if (Object.IsNullOrDestroyed(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
        }

        static GameObject RootOf(Object original)
        {
            return original as GameObject ?? ((Component)original).gameObject;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = original.CloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Copies the object tree as templates (not in a scene, not woken) and fills the map original → copy.</summary>
        internal static GameObject CloneTree(Object original, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            GameObject srcRoot = RootOf(original);
            GameObject root = CopyObjects(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c)
                {
                    Serialization.CopyForClone(c, pair.Value, map);
                }
            }
            return root;
        }

        static GameObject CopyObjects(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(src.name, true);
            copy.m_Active = src.m_Active;
            copy.layer = src.layer;
            copy.tag = src.tag;
            copy.hideFlags = src.hideFlags;
            map[src] = copy;
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed)
                {
                    continue;
                }
                if (c is Transform)
                {
                    map[c] = copy.transform;
                    continue;
                }
                map[c] = EngineLoop.CreateComponent(c.GetType(), copy);
            }
            foreach (Transform child in src.transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyObjects(child.m_GameObject, map);
                childCopy.transform.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>Puts a template tree into the active scene (or its parent's) and wakes its scripts.</summary>
        internal static void Wake(GameObject root)
        {
            Register(root);
            EngineLoop.OnHierarchyActiveChanged(root, false);
        }

        static void Register(GameObject go)
        {
            go.m_IsTemplate = false;
            EngineLoop.RegisterGameObject(go);
            foreach (Transform child in go.transform.m_Children)
            {
                Register(child.m_GameObject);
            }
        }

        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object x, Object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
