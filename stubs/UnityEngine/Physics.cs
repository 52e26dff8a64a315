// Stand-in for the Unity engine: box colliders as world-aligned boxes, rigidbodies, raycasts and trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public class Collider : Component {
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		internal virtual Vector3 boxCenter => Vector3.zero;
		internal virtual Vector3 boxSize => Vector3.one;

		// The world box around the collider's box after the transform's rotation and scale.
		internal void WorldBox(out Vector3 min, out Vector3 max) {
			var t = transform;
			var r = t.rotation;
			var half = Vector3.Scale(boxSize, t.lossyScale) * 0.5f;
			// The box is not kept oriented as in Unity: a rotated collider becomes the
			// world-aligned box that encloses it, so raycasts and overlaps test that larger box.
			// For example, a unit cube turned 45° about y spans about 1.414 on x and z.
			Vector3 ax = r * new Vector3(half.x, 0, 0), ay = r * new Vector3(0, half.y, 0), az = r * new Vector3(0, 0, half.z);
			var extents = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			var centre = t.TransformPoint(boxCenter);
			min = centre - extents;
			max = centre + extents;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Vector3 boxCenter => center;
		internal override Vector3 boxSize => size;
	}

	// Falls under gravity and moves by its velocity; no collision response.
	public class Rigidbody : Component {
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 velocity { get; set; }

		public Vector3 position {
			get => transform.position;
			set => transform.position = value;
		}
	}

	public class Collision {
		public GameObject gameObject { get; internal set; }
	}

	public struct Ray {
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) {
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit {
		public Collider collider { get; set; }
		public float distance { get; set; }
	}

	public static class Physics {
		const float Gravity = 9.81f;
		// Pairs touching since an earlier frame; true for trigger pairs.
		static readonly Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

		internal static void Clear() => contacts.Clear();

		// Nearest hit; colliders that contain the ray's origin are not hit, as in Unity.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
			hitInfo = default;
			bool hit = false;
			foreach (var c in Colliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
				c.WorldBox(out var min, out var max);
				if (!Intersect(ray, min, max, out float d) || d > maxDistance || (hit && d >= hitInfo.distance)) continue;
				hit = true;
				hitInfo = new RaycastHit { collider = c, distance = d };
			}
			return hit;
		}

		static bool Intersect(Ray ray, Vector3 min, Vector3 max, out float distance) {
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			distance = 0;
			if (!Slab(ray.origin.x, ray.direction.x, min.x, max.x, ref near, ref far)
				|| !Slab(ray.origin.y, ray.direction.y, min.y, max.y, ref near, ref far)
				|| !Slab(ray.origin.z, ray.direction.z, min.z, max.z, ref near, ref far)) return false;
			if (near < 0) return false;
			distance = near;
			return true;
		}

		static bool Slab(float origin, float dir, float lo, float hi, ref float near, ref float far) {
			if (Math.Abs(dir) < 1e-8f) return origin >= lo && origin <= hi;
			float a = (lo - origin) / dir, b = (hi - origin) / dir;
			if (a > b) (a, b) = (b, a);
			near = Math.Max(near, a);
			far = Math.Min(far, b);
			return near <= far;
		}

		static List<Collider> Colliders() {
			var list = new List<Collider>();
			foreach (var go in Engine.objects)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components) if (c is Collider col && col.enabled && !col.destroyed) list.Add(col);
			return list;
		}

		// One physics step: move bodies, then send enter/exit messages for pairs that began or stopped overlapping.
		internal static void Simulate(float dt) {
			foreach (var go in Engine.objects) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.components) {
					if (!(c is Rigidbody body) || body.isKinematic) continue;
					if (body.useGravity) body.velocity += Vector3.down * (Gravity * dt);
					body.position += body.velocity * dt;
				}
			}
			var all = Colliders();
			var min = new Vector3[all.Count];
			var max = new Vector3[all.Count];
			var bodies = new Rigidbody[all.Count];
			for (int i = 0; i < all.Count; i++) {
				all[i].WorldBox(out min[i], out max[i]);
				bodies[i] = all[i].attachedRigidbody;
			}
			var touching = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Count; i++) {
				if (bodies[i] is null) continue;
				for (int j = 0; j < all.Count; j++) {
					// Kinematic bodies count like any other here, so a non-trigger pair with a
					// kinematic body still gets OnCollisionEnter, whereas Unity sends collision
					// messages only when a non-kinematic body is involved.
					if (j == i || (!(bodies[j] is null) && j < i) || ReferenceEquals(bodies[i], bodies[j])) continue;
					if (Overlap(min[i], max[i], min[j], max[j])) touching.Add(all[i].id < all[j].id ? (all[i], all[j]) : (all[j], all[i]));
				}
			}
			foreach (var pair in contacts.Keys.ToList()) {
				if (touching.Contains(pair)) continue;
				bool trigger = contacts[pair];
				contacts.Remove(pair);
				// Only enter messages and trigger exits are sent: unlike Unity, a separating
				// collision pair gets no OnCollisionExit, and no Stay message is ever sent.
				if (trigger) Notify(pair, "OnTriggerExit");
			}
			foreach (var pair in touching) {
				if (contacts.ContainsKey(pair)) continue;
				bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
				contacts[pair] = trigger;
				Notify(pair, trigger ? "OnTriggerEnter" : "OnCollisionEnter");
			}
		}

		static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax) {
			const float e = 1e-4f;
			return aMax.x > bMin.x + e && bMax.x > aMin.x + e && aMax.y > bMin.y + e && bMax.y > aMin.y + e
				&& aMax.z > bMin.z + e && bMax.z > aMin.z + e;
		}

		static void Notify((Collider, Collider) pair, string message) {
			Deliver(pair.Item1, pair.Item2, message);
			Deliver(pair.Item2, pair.Item1, message);
		}

		// To every script on the collider's object, and on its Rigidbody's object when that is another one.
		static void Deliver(Collider self, Collider other, string message) {
			if (!self) return;
			object arg = message == "OnCollisionEnter" ? new Collision { gameObject = other.gameObject } : (object)other;
			var body = self.attachedRigidbody;
			foreach (var go in body != null && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject }) {
				if (!go.live || !go.activeInHierarchy) continue;
				foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b && !b.destroyed) Engine.Send(b, message, arg);
			}
		}
	}
}
