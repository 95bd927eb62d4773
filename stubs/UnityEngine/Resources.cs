// Stand-in for Unity's UnityEngine.Resources and ScriptableObject (Unity is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        /// <summary>The host's part: makes an asset (a prefab, a sprite...) loadable under a path.</summary>
        public static void Register(string path, Object asset) => registered[path] = asset;

        internal static void Clear()
        {
            registered.Clear();
            loaded.Clear();
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out var asset) && As(asset, type) is Object found) return found;
            if (loaded.TryGetValue((path, type), out asset) && asset) return asset;
            asset = FromFile(path, type);
            if (asset != null) loaded[(path, type)] = asset;
            return asset;
        }

        /// <summary>
        /// Only assets that were registered under the folder are returned here; files on disk are
        /// never read, unlike Unity's LoadAll, which loads from the Resources folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object =>
            registered.Where(p => p.Key.StartsWith(path.TrimEnd('/') + "/")).Select(p => As(p.Value, typeof(T))).OfType<T>().ToArray();

        static Object As(Object asset, Type type) =>
            type.IsInstanceOfType(asset) ? asset : asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;

        /// <summary>Data assets come from the files under Assets/Resources; art nobody holds is a blank placeholder (missing art).</summary>
        static Object FromFile(string path, Type type)
        {
            var full = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            var name = Path.GetFileName(path);
            Object asset = null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                if (!File.Exists(full + ".json")) return null;
                asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(full + ".json"), asset);
            }
            else if (type == typeof(Texture2D) || type == typeof(Sprite))
            {
                var texture = new Texture2D(2, 2);
                if (file != null) texture.Decode(File.ReadAllBytes(file));
                texture.name = name;
                asset = type == typeof(Texture2D) ? texture : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(Font)) asset = new Font();
            else if (type == typeof(AudioClip)) asset = new AudioClip();
            if (asset != null) asset.name = name;
            return asset;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillNulls(so, 0);
            return so;
        }
    }
}
