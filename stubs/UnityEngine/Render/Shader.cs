// Stand-in for the Unity engine's Shader, so the game's code runs here.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader known by name; every shader asked for runs here.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();

        public Shader()
        {
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            if (!_byName.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                _byName[name] = shader;
            }
            return shader;
        }

        public bool isSupported { get { return true; } }

        public int renderQueue { get; internal set; } = 2000;
    }
}
