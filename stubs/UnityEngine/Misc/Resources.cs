// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): text assets come from <dataPath>/Resources, art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public static class Resources
    {
        static readonly string[] _exts = { "txt", "csv", "xml", "json", "bytes" };
        static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        // Driver entry (not Unity API): the host registers the prefabs that Load returns for a path.
        public static void RegisterPrefab(string path, GameObject prefab) { _prefabs[path] = prefab; }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>
        /// Without a registered prefab this yields a RuntimeAnimatorController, a blank one when no
        /// file exists; Unity's yields the asset of any type at the path, or null.
        /// </summary>
        public static Object Load(string path)
        {
            GameObject prefab;
            if (_prefabs.TryGetValue(path, out prefab)) return prefab;
            return Load(path, typeof(RuntimeAnimatorController));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(GameObject))
            {
                GameObject prefab;
                _prefabs.TryGetValue(path, out prefab);
                return prefab;
            }
            string key = systemTypeInstance.Name + ":" + path;
            Object asset;
            if (_cache.TryGetValue(key, out asset)) return asset;
            asset = Create(path, systemTypeInstance);
            if (asset != null) { asset.name = path.Substring(path.LastIndexOf('/') + 1); _cache[key] = asset; }
            return asset;
        }

        /// <summary>
        /// Only Sprite gives results here, one per listed line; Unity's loads every asset of the
        /// type in the folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> all = new List<T>();
            string sheet = typeof(T) == typeof(Sprite) ? ReadText(path) : null;
            if (sheet != null)
                foreach (string line in sheet.Split('\n'))
                    if (line.Trim().Length > 0) all.Add(Load<T>(path + "/" + line.Trim()));
            return all.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { }

        static Object Create(string path, Type t)
        {
            if (t == typeof(TextAsset)) { string s = ReadText(path); return s == null ? null : new TextAsset(s); }
            if (t == typeof(RuntimeAnimatorController)) { string s = ReadText(path); return s == null ? new RuntimeAnimatorController() : RuntimeAnimatorController.Parse(s); }
            // These types are made for any path, so they never give null; Unity's gives null for a
            // missing asset.
            if (t == typeof(Sprite)) return new Sprite();
            if (t == typeof(Texture) || t == typeof(Texture2D)) return new Texture2D(1, 1, default(TextureFormat), false);
            if (t == typeof(AudioClip)) return new AudioClip();
            if (t == typeof(Material)) return new Material((Shader)null);
            if (t == typeof(PhysicsMaterial2D)) return new PhysicsMaterial2D();
            return null;
        }

        static string ReadText(string path)
        {
            foreach (string ext in _exts)
            {
                string file = Application.dataPath + "/Resources/" + path + "." + ext;
                if (File.Exists(file)) return File.ReadAllText(file);
            }
            return null;
        }
    }
}
