// Stand-in for the Unity engine's Android bridge (AndroidJavaClass/Object), TouchScreenKeyboard, Profiler, the
// UnityEngine.SocialPlatforms interfaces and a placeholder for the imported UnityEngine.UI namespace.
// There is no Java VM and no on-screen keyboard here: Android calls do nothing; a call asked for a Java object answers an
// inert AndroidJavaObject (its raw handle is zero, its calls do nothing), any other answer is the type's default value.
using System;

namespace UnityEngine
{
    /// <summary>Code run on the Android UI thread; never run here.</summary>
    public delegate void AndroidJavaRunnable();

    /// <summary>A Java object on Android. There is no Java VM here: calls do nothing (see the file's top comment).</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>();
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Answer<FieldType>();
        }

        static T Answer<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("java.lang.Object");
            }
            return default(T);
        }

        /// <summary>The Java object's handle: always zero (no Java object) here.</summary>
        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A Java class on Android; see AndroidJavaObject.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>The on-screen keyboard of phones. None here: Open gives a keyboard that is never shown or typed in
    /// (its text stays what it was opened with; the host may set text and active).</summary>
    public class TouchScreenKeyboard
    {
        static bool s_HideInput;

        public static bool hideInput
        {
            get { return s_HideInput; }
            set { s_HideInput = value; }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            TouchScreenKeyboard k = new TouchScreenKeyboard();
            k.text = text ?? "";
            k.active = true;
            return k;
        }

        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; set; }
    }

    /// <summary>Kinds of on-screen keyboard.</summary>
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Memory figures of the process.</summary>
    public static class Profiler
    {
        public static uint usedHeapSize
        {
            get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
        }

        /// <summary>An estimate: textures by their pixel count, other objects a small fixed size.</summary>
        public static int GetRuntimeMemorySize(Object o)
        {
            if (o == null)
            {
                return 0;
            }
            System.Reflection.PropertyInfo w = o.GetType().GetProperty("width");
            System.Reflection.PropertyInfo h = o.GetType().GetProperty("height");
            if (w != null && h != null && w.PropertyType == typeof(int) && h.PropertyType == typeof(int))
            {
                return (int)w.GetValue(o) * (int)h.GetValue(o) * 4;
            }
            return 64;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>An achievement of the platform's game service.</summary>
    public interface IAchievement
    {
        string id { get; set; }
        bool completed { get; }
    }

    /// <summary>A leaderboard of the platform's game service.</summary>
    public interface ILeaderboard
    {
        string id { get; set; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Placeholder: the game imports this namespace but uses none of its types.</summary>
    public static class NamespacePlaceholder
    {
    }
}
