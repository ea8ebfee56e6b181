// Stand-in for the Unity engine: plain objects, components and an asset bundle read from the
// placeholder's list of asset paths. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Equality here is plain reference equality; Unity overloads == so that a destroyed object
    /// also compares equal to null.
    /// </summary>
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        internal readonly List<GameObject> children = new List<GameObject>();
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>Adds the component and, as the engine does, runs its Awake.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { name = name, gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(component, null);
            return component;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            var found = GetComponentsInChildren<T>(true);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>This object's components, then each child's, depth first, in order.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        void Collect<T>(List<T> found) where T : Component
        {
            foreach (var component in components)
                if (component is T match)
                    found.Add(match);
            foreach (var child in children)
                child.Collect(found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class Renderer : Component { }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name yields a shader, created on the first request and shared afterwards; Unity's
        /// Shader.Find gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Sprite : Object { }

    public class Mesh : Object { }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);

        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    /// <summary>An asset bundle whose data is one asset path a line.</summary>
    public class AssetBundle
    {
        readonly HashSet<string> paths = new HashSet<string>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Unity reads binary bundle data here; this stub keeps only the trimmed, non-blank lines
        /// as paths and holds no asset content.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    if (line.Trim().Length > 0)
                        bundle.paths.Add(line.Trim());
            return bundle;
        }

        /// <summary>The listed asset, the same instance each call, named by its file name; else null.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!paths.Contains(name))
                return null;
            if (!loaded.TryGetValue(name, out var asset))
            {
                var fileName = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);
                // Makes an empty asset of whatever type is asked for instead of reading stored
                // data, so a type mismatch never gives null here.
                asset = (Object)Activator.CreateInstance(typeof(T));
                asset.name = fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf('.')) : fileName;
                loaded[name] = asset;
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
}
