// Part of the Unity engine stand-in: the engine's serialization rules (which fields Instantiate and JsonUtility copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Unity's rules: public or [SerializeField] instance fields, not [NonSerialized], readonly or const, of a
    /// serializable type (primitive, enum, string, engine object reference, engine struct/class, [Serializable]
    /// non-generic own class/struct, one-dimensional arrays and List&lt;T&gt; of those). No properties, no dictionaries.</summary>
    internal static class Serialization
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();
        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        /// <summary>True for the engine's own assembly and the plug-in stand-ins: their components keep state in
        /// private fields the engine copies, so Instantiate copies all their instance fields.</summary>
        internal static bool IsEngineSide(Assembly a)
        {
            return a == EngineAssembly || a.GetName().Name == "Plugins";
        }

        /// <summary>Serialized fields of the type, base class fields first; the engine's Object/Component/Behaviour/
        /// MonoBehaviour bookkeeping is left out.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] found))
                {
                    return found;
                }
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                    && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                List<FieldInfo> list = new List<FieldInfo>();
                foreach (Type t in chain)
                {
                    bool engineStruct = t.IsValueType && t.Assembly == EngineAssembly;
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(NotClonedAttribute), false))
                        {
                            continue;
                        }
                        if (!engineStruct && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                        {
                            continue;
                        }
                        if (IsSerializableType(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                found = list.ToArray();
                s_Fields[type] = found;
                return found;
            }
        }

        internal static bool IsListType(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static Type ElementType(Type t)
        {
            return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        }

        internal static bool IsSerializableType(Type t)
        {
            lock (s_Serializable)
            {
                if (s_Serializable.TryGetValue(t, out bool known))
                {
                    return known;
                }
                s_Serializable[t] = false;
                bool result;
                if (t.IsArray || IsListType(t))
                {
                    Type e = ElementType(t);
                    result = (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsListType(e) && IsSerializableType(e);
                }
                else
                {
                    result = IsLeafSerializable(t);
                }
                s_Serializable[t] = result;
                return result;
            }
        }

        static bool IsLeafSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            // Every generic type other than List<T> is rejected here, and List<T> is handled
            // before this call. Unity's serializer also accepts fields of a concrete generic
            // [Serializable] type such as Wrapper<int>.
            if (t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.Assembly == EngineAssembly)
            {
                return true;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- field copy for Instantiate ----

        /// <summary>Copies the fields Instantiate copies from src to dst (same type). References to objects inside the
        /// clone (in map) are pointed at the clone's copies.</summary>
        internal static void CopyForClone(object src, object dst, Dictionary<Object, Object> map)
        {
            Type type = src.GetType();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                if (!IsEngineSide(t.Assembly))
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NotClonedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    object value = CopyValue(f.GetValue(src), map, 0, true);
                    if (!ReferenceEquals(value, Skip))
                    {
                        f.SetValue(dst, value);
                    }
                }
            }
            foreach (FieldInfo f in SerializedFields(type))
            {
                if (!IsEngineSide(f.DeclaringType.Assembly))
                {
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, false));
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engineSide)
        {
            // Here a null value is copied into the clone as null. Unity's Instantiate serializes
            // and then deserializes, so a null field of a [Serializable] plain class comes back as
            // a new default instance instead.
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                return map != null && map.TryGetValue(o, out Object copy) ? copy : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType)
            {
                return v;
            }
            if (depth > 10)
            {
                return null;
            }
            if (v is Array arr)
            {
                if (arr.Rank != 1)
                {
                    return arr.Clone();
                }
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1, engineSide), i);
                }
                return copy;
            }
            if (IsListType(t))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    list.Add(CopyValue(item, map, depth + 1, engineSide));
                }
                return list;
            }
            if (IsLeafSerializable(t))
            {
                object copy = NewInstance(t);
                if (t.Assembly == EngineAssembly)
                {
                    CopyForClone(v, copy, map);
                }
                else
                {
                    foreach (FieldInfo f in SerializedFields(t))
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1, false));
                    }
                }
                return copy;
            }
            if (engineSide && depth == 0 && v is IEnumerable)
            {
                return Skip;
            }
            return engineSide && depth == 0 ? v : null;
        }

        /// <summary>CopyValue's answer for an engine-side field not to copy: a container other than an array or
        /// List (a cache such as a Dictionary) keeps the value the new component's constructor gave it.</summary>
        static readonly object Skip = new object();
    }
}
