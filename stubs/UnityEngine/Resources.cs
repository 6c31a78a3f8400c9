// Stand-in for the Unity engine: not the engine. Loads assets from a folder named Resources beside the program:
// a .png file as a Texture2D, any other file as a TextAsset. Anything else (prefabs, materials, sounds) is not
// there, so loading it gives null, as the engine gives null for an asset that does not exist, unless the
// program's part of the engine has added it (Add).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.Ordinal);
        private static readonly Dictionary<string, Object> added = new Dictionary<string, Object>(StringComparer.Ordinal);

        private static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        /// <summary>The asset at a path under Resources, given without extension; null when there is none.</summary>
        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            lock (loaded)
            {
                if (added.TryGetValue(path, out Object addedAsset) && addedAsset is T)
                {
                    return (T)addedAsset;
                }
                foreach (string file in FilesAt(path))
                {
                    T asset = LoadFile(file) as T;
                    if (asset != null)
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Every asset of the type in a folder under Resources and its subfolders, the added ones
        /// (Add) with them.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, path);
            lock (loaded)
            {
                IEnumerable<Object> files = !Directory.Exists(folder) ? Enumerable.Empty<Object>() :
                    Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .OrderBy(file => file, StringComparer.Ordinal)
                    .Select(file => LoadFile(file));
                IEnumerable<Object> addedAssets = added
                    .Where(pair => pair.Key.StartsWith(path.TrimEnd('/') + "/", StringComparison.Ordinal))
                    .OrderBy(pair => pair.Key, StringComparer.Ordinal)
                    .Select(pair => pair.Value);
                return files.Concat(addedAssets)
                    .Select(asset => asset as T)
                    .Where(asset => asset != null)
                    .ToArray();
            }
        }

        /// <summary>
        /// Makes the object the asset Load finds at a path under Resources, given without extension, as
        /// the engine's imported assets are. A game object (a prefab) leaves the scene: it and its scripts
        /// get no messages and are not found in the scene; Instantiate makes live copies of it.
        /// </summary>
        public static void Add(string path, Object asset)
        {
            GameObject prefab = asset as GameObject;
            if (prefab != null)
            {
                EngineLoop.TakeOutOfScene(prefab);
            }
            lock (loaded)
            {
                added[path] = asset;
            }
        }

        /// <summary>Forgets a loaded asset, so the next load reads it again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            lock (loaded)
            {
                foreach (string key in loaded.Where(pair => ReferenceEquals(pair.Value, assetToUnload)).Select(pair => pair.Key).ToList())
                {
                    loaded.Remove(key);
                }
            }
        }

        /// <summary>Forgets every loaded asset.</summary>
        public static void UnloadUnusedAssets()
        {
            lock (loaded)
            {
                loaded.Clear();
            }
        }

        private static IEnumerable<string> FilesAt(string path)
        {
            string full = Path.Combine(Root, path);
            string folder = Path.GetDirectoryName(full);
            if (folder == null || !Directory.Exists(folder))
            {
                return Enumerable.Empty<string>();
            }
            string name = Path.GetFileName(full);
            return Directory.GetFiles(folder)
                .Where(file => string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.Ordinal))
                .OrderBy(file => file, StringComparer.Ordinal);
        }

        /// <summary>The asset read from one file, read once and kept.</summary>
        private static Object LoadFile(string file)
        {
            if (loaded.TryGetValue(file, out Object asset))
            {
                return asset;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            if (string.Equals(Path.GetExtension(file), ".png", StringComparison.OrdinalIgnoreCase))
            {
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(file)))
                {
                    return null;
                }
                asset = texture;
            }
            else
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            asset.name = name;
            loaded[file] = asset;
            return asset;
        }
    }
}
