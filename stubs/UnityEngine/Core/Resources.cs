// Stand-in for the Unity engine's Resources: loads from <output folder>/Resources/<path>.<ext>
// (src/Game.csproj copies src/Resources/** there).
//
// - Text files (.txt .xml .json .bytes .csv .html .htm .yaml .yml) load as TextAsset (bytes; text is the UTF-8 text).
// - A PREFAB is a description file <path>.prefab.json, in this plain format:
//     { "name": "Curtain", "active": true, "layer": 0, "tag": "Untagged",
//       "position": [0, 0, 0], "rotation": [0, 0, 0], "scale": [1, 1, 1],           (local; rotation as Euler angles; optional)
//       "components": [ { "type": "Curtain", "enabled": true,
//                         "fields": { "someFloat": 1.5, "someList": [1, 2], "someVector": { "x": 1, "y": 2, "z": 0 } or [1, 2, 0],
//                                     "someRef": { "$ref": "Child/Sub", "type": "tk2dSprite" },
//                                     "someAsset": { "$asset": "Textures/Icon", "type": "Texture2D" } } } ],
//       "children": [ { "name": "Child", "components": [ ... ], "children": [ ... ] } ] }
//   Every key but "name" is optional (active true, layer 0, tag "Untagged"). Component types are found by simple or full
//   name in the loaded assemblies (UnityEngine, Plugins, Game). Fields are set as JsonUtility sets them (public or
//   [SerializeField] fields, values in JsonUtility's form); a key that names no such field may name another instance
//   field or a settable property (engine components keep their state behind properties). {"$ref": path} is the
//   GameObject at that path below the prefab root ("" = the root itself), or, with "type" (or when the field's type is
//   a component type), that object's component of the type. {"$asset": path} is Resources.Load(path, field type or "type").
//   Resources.Load of a prefab gives an inactive template GameObject (in no scene, scripts not woken, found by no Find);
//   Instantiate clones it into the active scene and wakes the clone.
// - Missing art (Texture2D, Sprite, AudioClip, Material, Font, ... any engine asset type asked for) loads as a blank
//   placeholder of the asked type named after the path (a Texture2D with an image file next to it gets the image).
//   Load of a missing path of another type returns null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Text file loaded from Resources.</summary>
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes
        {
            get { return (byte[])m_Bytes.Clone(); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>An asynchronous Resources.LoadAsync; done at once (the file is read on the call).</summary>
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset
        {
            get { return m_Asset; }
        }
    }

    /// <summary>Loads assets from the Resources folder (see the file's top comment for formats).</summary>
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".yml" };
        static readonly Dictionary<string, string> s_ArtExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".jpeg", "Texture2D" }, { ".tga", "Texture2D" }, { ".psd", "Texture2D" },
            { ".wav", "AudioClip" }, { ".mp3", "AudioClip" }, { ".ogg", "AudioClip" },
            { ".mat", "Material" }, { ".ttf", "Font" }, { ".otf", "Font" }, { ".fontsettings", "Font" },
        };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

        /// <summary>The folder assets are read from.</summary>
        internal static string RootFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        internal static void ClearCache()
        {
            foreach (Object o in s_Cache.Values)
            {
                if (o is GameObject go)
                {
                    EngineLoop.DestroyNow(go);
                }
            }
            s_Cache.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            Type type = systemTypeInstance ?? typeof(Object);
            string key = path.Replace('\\', '/').Trim('/');
            string basePath = Path.Combine(RootFolder, key);

            bool wantsObject = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface;
            string prefabFile = Existing(basePath + ".prefab.json");
            if (wantsObject && prefabFile != null)
            {
                GameObject template = LoadPrefab(key, prefabFile);
                if (template == null)
                {
                    return null;
                }
                if (type == typeof(Object) || type == typeof(GameObject))
                {
                    return template;
                }
                return template.GetComponent(type);
            }

            if (type == typeof(Object) || typeof(TextAsset).IsAssignableFrom(type))
            {
                string textFile = FindFile(basePath, s_TextExtensions);
                if (textFile != null)
                {
                    return Cached("text:" + key, () => new TextAsset(File.ReadAllBytes(textFile)) { name = Path.GetFileName(key) });
                }
            }

            if (type == typeof(Object))
            {
                foreach (KeyValuePair<string, string> art in s_ArtExtensions)
                {
                    string artFile = Existing(basePath + art.Key);
                    if (artFile != null)
                    {
                        Type artType = FindType(art.Value);
                        return artType != null ? Placeholder(key, artType, artFile) : null;
                    }
                }
                return null;
            }

            if (IsArtType(type))
            {
                string file = null;
                foreach (string ext in s_ArtExtensions.Keys)
                {
                    file = Existing(basePath + ext);
                    if (file != null)
                    {
                        break;
                    }
                }
                return Placeholder(key, type, file);
            }
            // A type outside the engine assembly that is neither a component nor a TextAsset, such
            // as a game-defined ScriptableObject subclass, always ends here with null. Nothing in
            // this format can describe such an asset, whereas Unity would load one.
            return null;
        }

        static string FindFile(string basePath, string[] extensions)
        {
            foreach (string ext in extensions)
            {
                string file = Existing(basePath + ext);
                if (file != null)
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>The file, found as the engine finds it: names compared without regard to case.</summary>
        static string Existing(string path)
        {
            if (File.Exists(path))
            {
                return path;
            }
            string root = RootFolder;
            if (!path.StartsWith(root, StringComparison.Ordinal) || !Directory.Exists(root))
            {
                return null;
            }
            string current = root;
            string[] parts = path.Substring(root.Length).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                string match = null;
                IEnumerable<string> entries = last ? Directory.EnumerateFiles(current) : Directory.EnumerateDirectories(current);
                foreach (string entry in entries)
                {
                    if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        match = entry;
                        break;
                    }
                }
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return current;
        }

        static bool IsArtType(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(GameObject)
                && !typeof(Component).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type)
                && type.Assembly == Serialization.EngineAssembly;
        }

        static Object Cached(string key, Func<Object> make)
        {
            if (s_Cache.TryGetValue(key, out Object o) && !Object.IsNullOrDestroyed(o))
            {
                return o;
            }
            o = make();
            s_Cache[key] = o;
            return o;
        }

        static Object Placeholder(string key, Type type, string file)
        {
            return Cached(type.FullName + ":" + key, () =>
            {
                Object o = (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileName(key);
                if (file != null)
                {
                    MethodInfo loadImage = type.GetMethod("LoadImage", new[] { typeof(byte[]) });
                    if (loadImage != null)
                    {
                        try
                        {
                            loadImage.Invoke(o, new object[] { File.ReadAllBytes(file) });
                        }
                        catch (TargetInvocationException)
                        {
                            // An image the codec cannot read stays a blank texture.
                        }
                    }
                }
                return o;
            });
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        /// <summary>
        /// This typed overload is private here, so game code can only call the untyped LoadAsync.
        /// Unity also offers LoadAsync(path, type) and LoadAsync&lt;T&gt; publicly.
        /// </summary>
        static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.m_Asset = Load(path, type);
            request.SetDone();
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded: the cache keeps every loaded asset, and the operation is done
            // before it is returned. Unity frees unreferenced assets over later frames.
            AsyncOperation op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_Cache))
            {
                // This only drops the cache entry, so a later Load builds a fresh object; the
                // object itself is neither destroyed nor emptied. Entries holding a prefab
                // template are skipped without any message, whereas Unity rejects a GameObject
                // here with an error.
                if (ReferenceEquals(pair.Value, assetToUnload) && !(pair.Value is GameObject))
                {
                    s_Cache.Remove(pair.Key);
                }
            }
        }

        /// <summary>A built-in engine asset: a blank placeholder of the type with that name.</summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            return Placeholder("builtin:" + path, type, null);
        }

        /// <summary>Every live object of the type: scene objects active or not, prefab templates, loaded assets.
        /// The array's element type is the asked type.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (Object o in EngineLoop.AllObjects())
            {
                if (type.IsInstanceOfType(o))
                {
                    found.Add(o);
                }
            }
            foreach (Object o in s_Cache.Values)
            {
                if (Object.IsNullOrDestroyed(o))
                {
                    continue;
                }
                if (o is GameObject template)
                {
                    foreach (Object part in TemplateObjects(template))
                    {
                        if (type.IsInstanceOfType(part))
                        {
                            found.Add(part);
                        }
                    }
                }
                else if (type.IsInstanceOfType(o))
                {
                    found.Add(o);
                }
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                result.SetValue(found[i], i);
            }
            return (Object[])result;
        }

        static IEnumerable<Object> TemplateObjects(GameObject go)
        {
            yield return go;
            foreach (Component c in go.m_Components)
            {
                yield return c;
            }
            foreach (Transform child in go.transform.m_Children)
            {
                foreach (Object o in TemplateObjects(child.m_GameObject))
                {
                    yield return o;
                }
            }
        }

        // ---- prefabs ----

        static GameObject LoadPrefab(string key, string file)
        {
            if (s_Cache.TryGetValue("prefab:" + key, out Object cached) && !Object.IsNullOrDestroyed(cached))
            {
                return (GameObject)cached;
            }
            GameObject template;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), JsonUtility.ReaderOptions))
                {
                    List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
                    template = BuildObject(doc.RootElement, null, pending, file);
                    foreach (KeyValuePair<Component, JsonElement> p in pending)
                    {
                        SetFields(p.Key, p.Value, template, file);
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException || e is KeyNotFoundException)
            {
                Debug.LogError("Resources: prefab description " + file + " cannot be read: " + e.Message);
                return null;
            }
            s_Cache["prefab:" + key] = template;
            return template;
        }

        static GameObject BuildObject(JsonElement e, GameObject parent, List<KeyValuePair<Component, JsonElement>> pending, string file)
        {
            string name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject";
            GameObject go = new GameObject(name, true);
            if (e.TryGetProperty("active", out JsonElement active))
            {
                go.m_Active = active.GetBoolean();
            }
            if (e.TryGetProperty("layer", out JsonElement layer))
            {
                go.layer = layer.GetInt32();
            }
            if (e.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (parent != null)
            {
                go.transform.m_Parent = parent.transform;
                parent.transform.m_Children.Add(go.transform);
            }
            if (e.TryGetProperty("position", out JsonElement pos))
            {
                go.transform.localPosition = ReadVector(pos, Vector3.zero);
            }
            if (e.TryGetProperty("rotation", out JsonElement rot))
            {
                go.transform.localRotation = Quaternion.Euler(ReadVector(rot, Vector3.zero));
            }
            if (e.TryGetProperty("scale", out JsonElement scale))
            {
                go.transform.localScale = ReadVector(scale, Vector3.one);
            }
            if (e.TryGetProperty("components", out JsonElement comps))
            {
                foreach (JsonElement ce in comps.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogWarning("Resources: " + file + ": no component type " + typeName);
                        continue;
                    }
                    Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type);
                    if (c == null || !(c is Transform))
                    {
                        c = EngineLoop.CreateComponent(type, go);
                    }
                    if (ce.TryGetProperty("enabled", out JsonElement en) && c is Behaviour b)
                    {
                        b.m_Enabled = en.GetBoolean();
                    }
                    if (ce.TryGetProperty("fields", out JsonElement fields))
                    {
                        pending.Add(new KeyValuePair<Component, JsonElement>(c, fields.Clone()));
                    }
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildObject(child, go, pending, file);
                }
            }
            return go;
        }

        static Vector3 ReadVector(JsonElement e, Vector3 fallback)
        {
            if (e.ValueKind == JsonValueKind.Array)
            {
                float[] v = { fallback.x, fallback.y, fallback.z };
                int i = 0;
                foreach (JsonElement x in e.EnumerateArray())
                {
                    if (i < 3)
                    {
                        v[i++] = x.GetSingle();
                    }
                }
                return new Vector3(v[0], v[1], v[2]);
            }
            object boxed = fallback;
            JsonUtility.Overwrite(e, boxed, 0);
            return (Vector3)boxed;
        }

        static void SetFields(Component c, JsonElement fields, GameObject root, string file)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo field = null;
                PropertyInfo property = null;
                for (Type t = c.GetType(); t != null && field == null; t = t.BaseType)
                {
                    field = t.GetField(p.Name, flags | BindingFlags.DeclaredOnly);
                }
                if (field == null)
                {
                    property = c.GetType().GetProperty(p.Name, flags);
                    if (property == null || !property.CanWrite)
                    {
                        Debug.LogWarning("Resources: " + file + ": " + c.GetType().Name + " has no field " + p.Name);
                        continue;
                    }
                }
                Type valueType = field != null ? field.FieldType : property.PropertyType;
                object current = field != null ? field.GetValue(c) : (property.CanRead ? property.GetValue(c) : null);
                object value = ReadValue(p.Value, valueType, current, root, file);
                if (field != null)
                {
                    field.SetValue(c, value);
                }
                else
                {
                    property.SetValue(c, value);
                }
            }
        }

        static object ReadValue(JsonElement e, Type type, object current, GameObject root, string file)
        {
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("$ref", out JsonElement refPath))
            {
                Transform target = refPath.GetString() == "" ? root.transform : root.transform.Find(refPath.GetString());
                if (target is null)
                {
                    Debug.LogWarning("Resources: " + file + ": no object at " + refPath.GetString());
                    return null;
                }
                Type wanted = e.TryGetProperty("type", out JsonElement tn) ? FindType(tn.GetString()) : null;
                if (wanted == null && typeof(Component).IsAssignableFrom(type))
                {
                    wanted = type;
                }
                if (wanted == null || wanted == typeof(GameObject))
                {
                    return typeof(Component).IsAssignableFrom(type) ? null : target.gameObject;
                }
                return target.gameObject.GetComponent(wanted);
            }
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("$asset", out JsonElement assetPath))
            {
                Type wanted = e.TryGetProperty("type", out JsonElement tn) ? FindType(tn.GetString()) : type;
                return Load(assetPath.GetString(), wanted ?? type);
            }
            if (e.ValueKind == JsonValueKind.Array && type.IsValueType && type.Assembly == Serialization.EngineAssembly)
            {
                object boxed = current ?? Activator.CreateInstance(type);
                FieldInfo[] parts = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    if (i < parts.Length && parts[i].FieldType == typeof(float))
                    {
                        parts[i].SetValue(boxed, item.GetSingle());
                    }
                    i++;
                }
                return boxed;
            }
            if (e.ValueKind == JsonValueKind.Array && (type.IsArray || Serialization.IsListType(type)))
            {
                Type elementType = Serialization.ElementType(type);
                List<object> items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    items.Add(ReadValue(item, elementType, null, root, file));
                }
                if (type.IsArray)
                {
                    Array arr = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        arr.SetValue(items[i], i);
                    }
                    return arr;
                }
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object item in items)
                {
                    list.Add(item);
                }
                return list;
            }
            if (e.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(type))
            {
                object target = current ?? Serialization.NewInstance(type);
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    PropertyInfo prop = f == null ? type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                    if (f != null)
                    {
                        f.SetValue(target, ReadValue(p.Value, f.FieldType, f.GetValue(target), root, file));
                    }
                    else if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                    {
                        prop.SetValue(target, ReadValue(p.Value, prop.PropertyType, prop.CanRead ? prop.GetValue(target) : null, root, file));
                    }
                }
                return target;
            }
            return JsonUtility.ReadValue(e, type, current, 0);
        }

        static int s_AssembliesSeen;

        /// <summary>Loads the assemblies the loaded game assemblies reference (e.g. Plugins before any of its types ran).</summary>
        static void LoadReferencedAssemblies()
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (loaded.Length == s_AssembliesSeen)
            {
                return;
            }
            foreach (Assembly a in loaded)
            {
                if (a.IsDynamic)
                {
                    continue;
                }
                AssemblyName[] refs = a.GetReferencedAssemblies();
                if (!Array.Exists(refs, r => r.Name == "UnityEngine"))
                {
                    continue;
                }
                foreach (AssemblyName r in refs)
                {
                    try
                    {
                        Assembly.Load(r);
                    }
                    catch (IOException)
                    {
                        // An assembly that is not shipped next to the program is not needed for prefab types.
                    }
                    catch (BadImageFormatException)
                    {
                    }
                }
            }
            s_AssembliesSeen = AppDomain.CurrentDomain.GetAssemblies().Length;
        }

        /// <summary>A type by full or simple name in the loaded assemblies (engine first).</summary>
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_TypesByName)
            {
                if (s_TypesByName.TryGetValue(name, out Type known))
                {
                    return known;
                }
                Type found = Serialization.EngineAssembly.GetType(name) ?? Serialization.EngineAssembly.GetType("UnityEngine." + name);
                if (found == null)
                {
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        found = a.GetType(name);
                        if (found != null)
                        {
                            break;
                        }
                    }
                }
                if (found == null)
                {
                    LoadReferencedAssemblies();
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (a.IsDynamic)
                        {
                            continue;
                        }
                        Type[] types;
                        try
                        {
                            types = a.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            types = ex.Types;
                        }
                        foreach (Type t in types)
                        {
                            if (t != null && t.Name == name && typeof(Object).IsAssignableFrom(t))
                            {
                                found = t;
                                break;
                            }
                        }
                        if (found != null)
                        {
                            break;
                        }
                    }
                }
                if (found != null)
                {
                    s_TypesByName[name] = found;
                }
                return found;
            }
        }
    }
}
