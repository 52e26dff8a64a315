// Stand-in for the Unity engine: Object, with Instantiate, Destroy and the null checks on destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public class Object {
		static int lastId;
		internal readonly int id = ++lastId;
		internal bool destroyed, pendingDestroy;

		public virtual string name { get; set; } = "";

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

		public override string ToString() => name + " (" + GetType().Name + ")";

		internal virtual Object CloneAsset() => (Object)MemberwiseClone();

		public static T Instantiate<T>(T original) where T : Object {
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			var t = (original as GameObject)?.transform ?? (original as Component)?.transform;
			if (t != null) return Instantiate(original, t.position, t.rotation);
			// An object outside a hierarchy is copied with MemberwiseClone, so its lists and other
			// references are shared with the original. Unity's Instantiate copies the serialized
			// data.
			var copy = original.CloneAsset();
			copy.destroyed = copy.pendingDestroy = false;
			copy.name = original.name + "(Clone)";
			return (T)copy;
		}

		// For the Photon stand-in: placed before Awake, like Unity's Instantiate(original, position, rotation).
		internal static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Cloner.Clone(original as GameObject ?? (original as Component).gameObject, map, position, rotation);
			return (T)map[original];
		}

		// Destroyed at the end of the frame.
		public static void Destroy(Object obj) {
			if (!obj || obj.pendingDestroy) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead."); return; }
			obj.pendingDestroy = true;
			Engine.pendingDestroy.Add(obj);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy assets unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) {
			if (!obj) return;
			Engine.DestroyNow(obj);
			Engine.Prune();
		}

		public static T FindObjectOfType<T>() where T : Object {
			var all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			var found = new List<T>();
			foreach (var go in Engine.objects) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (go is T g) found.Add(g);
				foreach (var c in go.components) if (c is T t && !c.destroyed) found.Add(t);
			}
			return found.ToArray();
		}
	}

	public class ScriptableObject : Object {
		/// <summary>
		/// Unlike Unity's CreateInstance, this calls neither Awake nor OnEnable on the new object.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}

	// Copies a GameObject hierarchy the way Instantiate does: references into the copied hierarchy are
	// pointed at the copies, [Serializable] data and arrays/lists are copied, unserialized fields keep their initial values.
	internal static class Cloner {
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		public static GameObject Clone(GameObject src, Dictionary<object, object> map, Vector3 position, Quaternion rotation) {
			var pairs = new List<Component>();
			var root = Build(src, map, pairs);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = position;
			root.transform.localRotation = rotation;
			foreach (var c in pairs) CopyFields(c, map[c], typeof(Component), map);
			Engine.Register(root);
			return root;
		}

		static GameObject Build(GameObject src, Dictionary<object, object> map, List<Component> pairs) {
			var go = new GameObject(src.name, false) { activeSelf = src.activeSelf, tag = src.tag, layer = src.layer };
			map[src] = go;
			if (src.transform.GetType() != typeof(Transform)) go.AddComponent(src.transform.GetType());
			go.transform.CopyFrom(src.transform);
			map[src.transform] = go.transform;
			foreach (var c in src.components) {
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.go = go;
				go.components.Add(copy);
				map[c] = copy;
				pairs.Add(c);
			}
			foreach (var child in src.transform.children) {
				var cgo = Build(child.gameObject, map, pairs);
				cgo.transform.parentT = go.transform;
				go.transform.children.Add(cgo.transform);
			}
			return go;
		}

		static FieldInfo[] Fields(Type type, Type stop) {
			lock (fieldCache) {
				if (fieldCache.TryGetValue(type, out var fs)) return fs;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != stop && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialized(f)) list.Add(f);
				return fieldCache[type] = list.ToArray();
			}
		}

		// The engine's own components keep all their state; scripts' public or [SerializeField] fields are
		// copied, never [NonSerialized], readonly or dictionary ones.
		static bool Serialized(FieldInfo f) {
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly
				&& !typeof(IDictionary).IsAssignableFrom(f.FieldType);
		}

		static void CopyFields(object src, object dst, Type stop, Dictionary<object, object> map) {
			foreach (var f in Fields(src.GetType(), stop)) f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		static object Remap(object v, Dictionary<object, object> map) {
			// Null values and delegates pass through unchanged here. Unity's serializer does not
			// copy delegates, and it gives a null serializable class field a new instance.
			if (v == null || v is string || v is Delegate) return v;
			if (v is Object) return map.TryGetValue(v, out var c) ? c : v;
			var type = v.GetType();
			if (type.IsPrimitive || type.IsEnum) return v;
			if (v is Array a && a.Rank == 1) {
				var copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var e in (IList)v) copy.Add(Remap(e, map));
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System")) {
				// A [Serializable] object reached twice is copied once and then shared here. Unity
				// serializes such class fields inline, so each reference gets its own copy.
				if (!type.IsValueType && map.TryGetValue(v, out var done)) return done;
				bool hasCtor = !type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
				object copy = hasCtor ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				if (!type.IsValueType) map[v] = copy;
				CopyFields(v, copy, typeof(object), map);
				return copy;
			}
			return v;
		}
	}
}
