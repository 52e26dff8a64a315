// Stand-in for the Unity engine: renderers, meshes, materials, textures, cameras, canvases, animators, particles, gizmos.
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled { get; set; } = true;
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public Material[] materials { get; set; } = { new Material() };

		public Material material {
			get => materials.Length > 0 ? materials[0] : null;
			set {
				if (materials.Length == 0) materials = new Material[1];
				materials[0] = value;
			}
		}

		public Material sharedMaterial {
			get => material;
			set => material = value;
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

	public class Animator : Behaviour {
		// Every trigger set, oldest first.
		public List<string> triggersSet { get; } = new List<string>();
		public void SetTrigger(string name) => triggersSet.Add(name);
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
