// Stand-in for Unity's Shader (UnityEngine): shaders by name and global property values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        Shader(string name) { this.name = name; }

        // The same shader object for the same name, as Unity returns.
        public static Shader Find(string name)
        {
            lock (byName)
            {
                Shader s;
                // Any name yields a shader here, made on first request or when the cached one was
                // destroyed; Unity's Find returns null for an unknown name.
                if (!byName.TryGetValue(name, out s) || !s) byName[name] = s = new Shader(name);
                return s;
            }
        }

        static void SetGlobal(string name, object value) { lock (globals) globals[name] = value; }
        static T GetGlobal<T>(string name) { lock (globals) { object v; return globals.TryGetValue(name, out v) && v is T t ? t : default(T); } }
        public static void SetGlobalFloat(string name, float value) { SetGlobal(name, value); }
        public static void SetGlobalColor(string name, Color value) { SetGlobal(name, value); }
        public static void SetGlobalTexture(string name, Texture value) { SetGlobal(name, value); }
        public static float GetGlobalFloat(string name) { return GetGlobal<float>(name); }
        public static Color GetGlobalColor(string name) { return GetGlobal<Color>(name); }
        public static Texture GetGlobalTexture(string name) { return GetGlobal<Texture>(name); }
    }
}
