// Stand-in for the Unity engine: GameObject, with its components, active state, tag and layer.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool live;
		bool active = true;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene) {
			this.name = name;
			transform = new Transform { go = this };
			components.Add(transform);
			if (inScene) Engine.Register(this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag here. Unity throws when a tag missing from its tag list
		/// is set or searched for, whereas FindGameObjectsWithTag below just returns an empty
		/// array.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public bool activeSelf {
			get => active;
			internal set => active = value;
		}

		public bool activeInHierarchy => active && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type) {
			if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.type) == null) AddComponent(req.type);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (live && activeInHierarchy) Engine.Awaken(c);
			return c;
		}

		// A UI object's Transform becomes a RectTransform, keeping its place in the hierarchy.
		Transform ReplaceTransform(Type type) {
			if (type.IsInstanceOfType(transform)) return transform;
			var old = transform;
			var t = (Transform)Activator.CreateInstance(type, true);
			t.go = this;
			t.CopyFrom(old);
			t.parentT = old.parentT;
			if (t.parentT != null) t.parentT.children[t.parentT.children.IndexOf(old)] = t;
			t.children.AddRange(old.children);
			foreach (var child in t.children) child.parentT = t;
			components[0] = transform = t;
			old.destroyed = true;
			return t;
		}

		public Component GetComponent(Type type) {
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public T GetComponent<T>() {
			foreach (var c in components) if (c is T t && !c.destroyed) return t;
			return default;
		}

		public T[] GetComponents<T>() {
			var list = new List<T>();
			foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
			return list.ToArray();
		}

		// The object itself always counts; below it only active children are searched unless asked.
		public T GetComponentInChildren<T>(bool includeInactive = false) {
			var all = new List<T>();
			Collect(this, all, includeInactive, true);
			return all.Count > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var all = new List<T>();
			Collect(this, all, includeInactive, false);
			return all.ToArray();
		}

		static bool Collect<T>(GameObject go, List<T> into, bool includeInactive, bool firstOnly) {
			foreach (var c in go.components) {
				if (c is T t && !c.destroyed) {
					into.Add(t);
					if (firstOnly) return true;
				}
			}
			foreach (var child in go.transform.children)
				if ((includeInactive || child.gameObject.activeSelf) && Collect(child.gameObject, into, includeInactive, firstOnly)) return true;
			return false;
		}

		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parentT) {
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) {
			var found = new List<GameObject>();
			foreach (var go in Engine.objects) if (!go.destroyed && go.tag == tag && go.activeInHierarchy) found.Add(go);
			return found.ToArray();
		}
	}
}
