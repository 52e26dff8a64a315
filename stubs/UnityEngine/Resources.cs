// Stand-in for the Unity engine: Resources (registered assets, text files, blank art) and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public static class Resources {
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// A registered GameObject leaves the scene and becomes a prefab: only its clones run.
		public static void Register(string path, Object asset) {
			var go = asset as GameObject ?? (asset as Component)?.gameObject;
			if (go != null && go.live) {
				go.transform.SetParent(null, true);
				Engine.MakeAsset(go);
			}
			assets[path] = asset;
		}

		internal static void Clear() => assets.Clear();

		public static T Load<T>(string path) where T : Object {
			if (assets.TryGetValue(path, out var asset)) {
				if (asset is T found) return found;
				var go = asset as GameObject ?? (asset as Component)?.gameObject;
				if (go != null) return typeof(T) == typeof(GameObject) ? go as T : go.GetComponent<T>();
			}
			if (typeof(T).IsAssignableFrom(typeof(TextAsset))) {
				foreach (var ext in new[] { "", ".xml", ".txt" }) {
					var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
					if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
			}
			var blank = Blank(typeof(T), path);
			if (blank != null) assets[path] = blank;
			return blank as T;
		}

		// Art that was not made here loads as a blank stand-in, never as a failure.
		static Object Blank(Type type, string path) {
			string name = Path.GetFileName(path);
			if (type == typeof(MovieTexture)) return new MovieTexture { name = name, audioClip = new AudioClip { name = name } };
			if (type == typeof(Texture) || type == typeof(Sprite) || type == typeof(AudioClip) || type == typeof(Material) || type == typeof(Mesh))
			{
				var art = (Object)Activator.CreateInstance(type);
				art.name = name;
				return art;
			}
			if (type == typeof(ParticleSystem)) {
				var go = new GameObject(name, false);
				return go.AddComponent<ParticleSystem>();
			}
			return null;
		}
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		// The current scene's objects are destroyed and the registered builder runs, at the end of the frame.
		public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
	}
}
