// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset, AssetBundle and its requests): data files come from src/Resources
// (copied beside the build output); a missing prefab or art asset is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void ClearCache()
		{
			cache.Clear();
		}

		internal static string FindFile(string path)
		{
			string full = Path.Combine(StandInEngine.ResourcesPath, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			return Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault()
				?? (File.Exists(full) ? full : null);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			Object found;
			if (cache.TryGetValue(key, out found) && found)
				return found;
			string file = FindFile(path);
			string name = Path.GetFileName(path);
			if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
				found = file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
			else
			{
				found = StandInEngine.CreatePlaceholder(type == typeof(Object) ? typeof(GameObject) : type, name);
				Component c = found as Component;
				if (c != null)
					found = c;
			}
			if (found != null)
				cache[key] = found;
			return found;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this(new byte[0])
		{
		}

		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text))
		{
		}

		internal TextAsset(byte[] data)
		{
			this.data = data;
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(data); }
		}
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public Object mainAsset
		{
			get { return LoadAsset(name, typeof(GameObject)); }
		}

		public T LoadAsset<T>(string assetName) where T : Object
		{
			return LoadAsset(assetName, typeof(T)) as T;
		}

		public Object LoadAsset(string assetName, Type type)
		{
			string key = type.FullName + ":" + assetName;
			Object asset;
			if (!assets.TryGetValue(key, out asset))
				assets[key] = asset = StandInEngine.CreatePlaceholder(type, assetName);
			return asset;
		}

		public string[] GetAllAssetNames()
		{
			return assets.Keys.Select(k => k.Substring(k.IndexOf(':') + 1)).Distinct().ToArray();
		}

		public string[] GetAllScenePaths()
		{
			return new string[0];
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// The argument is ignored and nothing loaded from the bundle is destroyed, whereas
			// Unity, given true, also destroys the objects loaded from it.
			destroyed = true;
		}

		internal static AssetBundle FromFile(string path)
		{
			return File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest(FromFile(path));
			// The request is done at once in this stub, while Unity finishes it in a later frame.
			request.isDone = true;
			return request;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		readonly AssetBundle bundle;

		internal AssetBundleCreateRequest(AssetBundle bundle)
		{
			this.bundle = bundle;
		}

		public AssetBundle assetBundle
		{
			get { return bundle; }
		}
	}

	public class AssetBundleManifest : Object
	{
		public string[] GetAllAssetBundles()
		{
			return new string[0];
		}

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			return new Hash128();
		}
	}
}
