// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (with coroutines).
using System;
using System.Collections;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject go;
		internal bool awoken, started, enableSent;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component {
		bool isEnabled = true;

		public bool enabled {
			get => isEnabled;
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				if (awoken && go.live && go.activeInHierarchy) Engine.EnabledChanged(this);
			}
		}
	}

	/// <summary>
	/// Only coroutines are here; Unity's MonoBehaviour also has Invoke, print and the string
	/// overloads of StartCoroutine.
	/// </summary>
	public class MonoBehaviour : Behaviour {
		// The first step runs at once, as in Unity; the rest runs with the frame loop.
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null && ReferenceEquals(routine.owner, this)) routine.done = true;
		}

		public void StopAllCoroutines() {
			foreach (var c in Engine.coroutines) if (ReferenceEquals(c.owner, this)) c.done = true;
		}
	}
}
