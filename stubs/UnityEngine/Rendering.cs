// Stand-in for the Unity engine: renderers, meshes, materials, textures, cameras, canvases, animators and their clips, particles, gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		[NonSerialized] bool ownMaterial;

		public bool enabled { get; set; } = true;
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public Material[] materials { get; set; } = { new Material() };

		// The first read gives this renderer its own copy of the shared material, as in Unity.
		public Material material {
			get {
				if (!ownMaterial && materials.Length > 0) {
					materials[0] = new Material(materials[0]);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set {
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		public Material sharedMaterial {
			get => materials.Length > 0 ? materials[0] : null;
			set {
				if (materials.Length == 0) materials = new Material[1];
				materials[0] = value;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component {
		public Mesh mesh { get; set; }

		public Mesh sharedMesh {
			get => mesh;
			set => mesh = value;
		}
	}

	public class Mesh : Object {
		// How many meshes the last CombineMeshes joined.
		public int combinedCount { get; private set; }
		public void CombineMeshes(CombineInstance[] combine) => combinedCount = combine.Length;
	}

	public struct CombineInstance {
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Material : Object {
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color> { ["_Color"] = Color.white };

		public Material() { }

		public Material(Material source) {
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
		}

		internal override Object CloneAsset() => new Material(this);

		public Color color {
			get => GetColor("_Color");
			set => SetColor("_Color", value);
		}

		public void SetColor(string name, Color value) => colors[name] = value;
		public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.black;
	}

	public class Texture : Object { }

	public class Sprite : Object { }

	public class TextAsset : Object {
		public TextAsset(string text) { this.text = text; }
		public string text { get; } = "";
	}

	public class Camera : Behaviour {
		// The first enabled camera tagged MainCamera, else any enabled camera.
		public static Camera main {
			get {
				Camera any = null;
				foreach (var go in Engine.objects) {
					if (go.destroyed || !go.activeInHierarchy) continue;
					var cam = go.GetComponent<Camera>();
					if (cam == null || !cam.enabled) continue;
					if (go.tag == "MainCamera") return cam;
					any ??= cam;
				}
				return any;
			}
		}
	}

	public class Canvas : Behaviour {
		// Layout is not computed here, so there is nothing to bring up to date.
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
		public bool blocksRaycasts { get; set; } = true;
		public bool interactable { get; set; } = true;
	}

	// Plays the clip held for a trigger, advancing with the frames.
	public class Animator : Behaviour {
		static readonly List<Animator> playing = new List<Animator>();

		static Animator() {
			Engine.FrameUpdate += () => Array.ForEach(playing.ToArray(), a => a.Advance(Time.deltaTime));
			Engine.Resetting += playing.Clear;
		}

		AnimationClip clip;
		float time;

		// Every trigger set, oldest first.
		public List<string> triggersSet { get; } = new List<string>();
		// The clip each trigger plays, as the animator's controller asset holds them.
		public Dictionary<string, AnimationClip> clips { get; } = new Dictionary<string, AnimationClip>();

		public void SetTrigger(string name) {
			triggersSet.Add(name);
			if (clips.TryGetValue(name, out var next)) {
				clip = next;
				time = 0f;
				if (!playing.Contains(this)) playing.Add(this);
			}
		}

		// Sets the keyed properties for the new time and sends the events passed on the way.
		void Advance(float deltaTime) {
			if (!this || !gameObject.activeInHierarchy) {
				playing.Remove(this);
				return;
			}
			float from = time;
			time = Math.Min(time + deltaTime, clip.length);
			foreach (var (path, type, property, curve) in clip.curves)
				Set(Find(transform, path)?.gameObject.GetComponent(type), property, curve.Evaluate(time));
			foreach (var e in clip.events)
				if (e.time > from && e.time <= time)
					foreach (var b in GetComponents<MonoBehaviour>()) Engine.Send(b, e.functionName);
			if (time >= clip.length) playing.Remove(this);
		}

		static Transform Find(Transform t, string path) {
			foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
				t = t?.children.Find(c => c.name == name);
			return t;
		}

		// A property of the component by name; "localPosition.z" keys one axis; a bool is on from 0.5.
		static void Set(Component target, string property, float value) {
			if (target == null) return;
			var parts = property.Split('.');
			var info = target.GetType().GetProperty(parts[0]);
			object v = info.PropertyType == typeof(bool) ? value >= 0.5f : value;
			if (parts.Length > 1) {
				var old = (Vector3)info.GetValue(target);
				v = parts[1] == "x" ? new Vector3(value, old.y, old.z) : parts[1] == "y" ? new Vector3(old.x, value, old.z) : new Vector3(old.x, old.y, value);
			}
			info.SetValue(target, v);
		}
	}

	// Keyed component properties under the animator's object, and events sent by name to its scripts.
	public class AnimationClip : Object {
		internal readonly List<(string, Type, string, AnimationCurve)> curves = new List<(string, Type, string, AnimationCurve)>();
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

		public float length { get; private set; }

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) {
			curves.Add((relativePath, type, propertyName, curve));
			length = Math.Max(length, curve.keys[curve.keys.Length - 1].time);
		}

		public void AddEvent(AnimationEvent evt) {
			events.Add(evt);
			length = Math.Max(length, evt.time);
		}
	}

	public class AnimationEvent {
		public float time { get; set; }
		public string functionName { get; set; }
	}

	public struct Keyframe {
		public float time, value;
		public Keyframe(float time, float value) => (this.time, this.value) = (time, value);
	}

	// Linear between keys, held before the first and after the last.
	public class AnimationCurve {
		public Keyframe[] keys { get; }

		public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

		public float Evaluate(float time) {
			int i = Array.FindIndex(keys, k => k.time > time);
			if (i < 0) return keys[keys.Length - 1].value;
			if (i == 0) return keys[0].value;
			Keyframe a = keys[i - 1], b = keys[i];
			return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
		}
	}

	public class ParticleSystem : Component {
		public bool playOnAwake { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public bool isPlaying { get; private set; }
		// The time the last Simulate call moved the system to.
		public float time { get; private set; }
		internal bool emissionEnabled = true;

		public EmissionModule emission => new EmissionModule(this);

		public void Play() => isPlaying = true;
		public void Simulate(float t) => time = t;

		public struct EmissionModule {
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled {
				get => system.emissionEnabled;
				set => system.emissionEnabled = value;
			}
		}
	}

	// Editor drawing: only the colour is kept.
	public static class Gizmos {
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
