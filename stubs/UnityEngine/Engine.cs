// Stand-in for the Unity engine: the frame loop driven by the host, the life-cycle messages, Time, Application and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		// Raised once a frame after the scripts' Update and coroutines, before deferred destroys.
		public static event Action FrameUpdate;
		public static event Action Resetting;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static int frame;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), (MethodInfo, bool)> messages = new Dictionary<(Type, string), (MethodInfo, bool)>();
		static string pendingScene;
		static bool inFrame;

		public static void RegisterScene(string name, Action build) => scenes[name] = build;

		public static void Run(float seconds) {
			int frames = (int)Math.Ceiling(seconds * 60f - 0.001f);
			for (int i = 0; i < frames; i++) Step();
		}

		public static void Step(float seconds = 1f / 60f) {
			frame++;
			Time.deltaTime = Time.unscaledDeltaTime = seconds;
			Time.now += seconds;
			Input.NextFrame();
			inFrame = true;
			try {
				var behaviours = new List<MonoBehaviour>();
				foreach (var go in objects)
					foreach (var c in go.components) if (c is MonoBehaviour b) behaviours.Add(b);
				foreach (var b in behaviours) {
					if (b.started || !Runs(b)) continue;
					b.started = true;
					if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
				}
				// Only Start and Update are sent during a step. This stub never sends FixedUpdate
				// or LateUpdate, which Unity also calls: LateUpdate each frame and FixedUpdate on
				// its fixed timestep.
				foreach (var b in behaviours) if (b.started && Runs(b)) Send(b, "Update");
				foreach (var c in coroutines.ToArray()) {
					if (c.done) continue;
					if (!c.owner || !c.owner.go.live || !c.owner.go.activeInHierarchy) c.done = true;
					else if (c.frame != frame && c.Ready) c.Advance();
				}
				coroutines.RemoveAll(c => c.done);
				// Physics runs once per step, after Update and the coroutines, using the whole
				// frame time. Unity steps physics on a fixed timestep before Update.
				Physics.Simulate(seconds);
				FrameUpdate?.Invoke();
				FlushDestroys();
				var scene = pendingScene;
				pendingScene = null;
				inFrame = false;
				if (scene != null) LoadScene(scene);
			} finally { inFrame = false; }
		}

		public static void Reset() {
			foreach (var go in objects) {
				foreach (var c in go.components) c.destroyed = true;
				go.destroyed = true;
			}
			objects.Clear(); coroutines.Clear(); pendingDestroy.Clear(); scenes.Clear();
			pendingScene = null;
			frame = 0;
			Time.now = Time.deltaTime = Time.unscaledDeltaTime = 0;
			Random.InitState(0);
			Resources.Clear(); Input.Clear(); Physics.Clear();
			Resetting?.Invoke();
		}

		static bool Runs(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.go.live && b.go.activeInHierarchy;

		// Unity messages are found by name on the runtime type or its bases, private ones included.
		internal static object Send(MonoBehaviour b, string message, object arg = null) {
			var key = (b.GetType(), message);
			if (!messages.TryGetValue(key, out var found)) {
				for (var t = key.Item1; t != typeof(MonoBehaviour) && found.Item1 == null; t = t.BaseType)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == message && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) {
							found = (m, m.GetParameters().Length == 1);
							break;
						}
				messages[key] = found;
			}
			if (found.Item1 == null) return null;
			return found.Item1.Invoke(b, BindingFlags.DoNotWrapExceptions, null, found.Item2 ? new[] { arg } : null, null);
		}

		internal static void Register(GameObject root) {
			MarkLive(root);
			if (root.activeInHierarchy) Activate(root);
		}

		static void MarkLive(GameObject go) {
			go.live = true;
			objects.Add(go);
			foreach (var child in go.transform.children) MarkLive(child.gameObject);
		}

		// A registered prefab leaves the scene: no more messages, not found, not unloaded.
		internal static void MakeAsset(GameObject go) {
			go.live = false;
			objects.Remove(go);
			foreach (var c in go.components) if (c is MonoBehaviour b) b.StopAllCoroutines();
			foreach (var child in go.transform.children) MakeAsset(child.gameObject);
		}

		internal static void ActiveChanged(GameObject go, bool wasActive) {
			if (!go.live) return;
			bool now = go.activeInHierarchy;
			if (now && !wasActive) Activate(go);
			else if (!now && wasActive) Deactivate(go);
		}

		static void Activate(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				if (!go.activeInHierarchy) return;
				Awaken(c);
			}
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf && go.activeInHierarchy) Activate(child.gameObject);
		}

		internal static void Awaken(Component c) {
			if (c.destroyed) return;
			if (!(c is MonoBehaviour b)) {
				c.awoken = true;
				if (c is ParticleSystem ps && ps.playOnAwake) ps.Play();
				return;
			}
			if (!b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && !b.destroyed && b.go.activeInHierarchy) Enable(b);
		}

		static void Enable(MonoBehaviour b) {
			if (b.enableSent) return;
			b.enableSent = true;
			Send(b, "OnEnable");
		}

		static void Disable(MonoBehaviour b) {
			if (!b.enableSent) return;
			b.enableSent = false;
			Send(b, "OnDisable");
		}

		static void Deactivate(GameObject go) {
			foreach (var c in go.components.ToArray()) {
				if (!(c is MonoBehaviour b)) continue;
				b.StopAllCoroutines();
				Disable(b);
			}
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) Deactivate(child.gameObject);
		}

		internal static void EnabledChanged(Behaviour behaviour) {
			if (!(behaviour is MonoBehaviour b)) return;
			if (b.enabled) Enable(b);
			else Disable(b);
		}

		internal static void DestroyNow(Object o) {
			if (o.destroyed) return;
			if (o is GameObject go) {
				if (go.live && go.activeInHierarchy) Deactivate(go);
				Kill(go);
				go.transform.parentT?.children.Remove(go.transform);
			} else if (o is Component c) {
				if (c is MonoBehaviour b) {
					b.StopAllCoroutines();
					Disable(b);
					if (b.awoken && b.go.live) Send(b, "OnDestroy");
				}
				c.destroyed = true;
				c.go.components.Remove(c);
			} else {
				o.destroyed = true;
			}
		}

		static void Kill(GameObject go) {
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour b && b.awoken && go.live && !b.destroyed) Send(b, "OnDestroy");
			foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject);
			foreach (var c in go.components) c.destroyed = true;
			go.destroyed = true;
		}

		internal static void Prune() => objects.RemoveAll(g => g.destroyed);

		static void FlushDestroys() {
			while (pendingDestroy.Count > 0) {
				var batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in batch) DestroyNow(o);
			}
			Prune();
		}

		// At the end of the frame when called inside one, else at once.
		internal static void LoadScene(string name) {
			if (!scenes.TryGetValue(name, out var build)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			if (inFrame) {
				pendingScene = name;
				return;
			}
			foreach (var go in objects.ToArray()) if (go.transform.parentT == null) DestroyNow(go);
			FlushDestroys();
			build();
		}
	}

	public static class Time {
		internal static double now;
		public static float time => (float)now;
		/// <summary>
		/// There is no timeScale here: a step sets deltaTime and unscaledDeltaTime to the same
		/// value. Unity scales deltaTime by Time.timeScale.
		/// </summary>
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
	}

	public static class Application {
		/// <summary>
		/// In Unity, persistentDataPath and isMobilePlatform are read-only and come from the
		/// platform. Here the path defaults to a folder under the system temp directory and is
		/// created on every read, and the host can set both values.
		/// </summary>
		static string dataPath = Path.Combine(Path.GetTempPath(), "persistent-data");
		public static bool isMobilePlatform { get; set; }

		public static string persistentDataPath {
			get {
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set => dataPath = value;
		}
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
		/// <summary>
		/// The context object is dropped here; Unity uses it to point the editor at the object the
		/// message came from.
		/// </summary>
		public static void LogError(object message, Object context) => LogError(message);
	}
}
