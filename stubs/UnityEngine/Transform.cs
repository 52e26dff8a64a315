// Stand-in for the Unity engine: Transform and RectTransform, the object hierarchy with local and world poses.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal virtual void CopyFrom(Transform t) {
			localPosition = t.localPosition;
			localRotation = t.localRotation;
			localScale = t.localScale;
		}

		public Transform parent {
			get => parentT;
			set => SetParent(value, true);
		}

		public void SetParent(Transform newParent) => SetParent(newParent, true);

		public void SetParent(Transform newParent, bool worldPositionStays) {
			if (newParent == parentT) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = go.activeInHierarchy;
			parentT?.children.Remove(this);
			parentT = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				var ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.ActiveChanged(go, wasActive);
		}

		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Vector3 position {
			get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
			set {
				if (parentT == null) { localPosition = value; return; }
				var s = parentT.lossyScale;
				var p = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
				localPosition = new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
			}
		}

		public Quaternion rotation {
			get => parentT == null ? localRotation : parentT.rotation * localRotation;
			set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}

		public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

		public Vector3 eulerAngles {
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 localEulerAngles {
			get => localRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		public Vector3 right => rotation * Vector3.right;

		public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

		/// <summary>
		/// This is internal here, while Unity's Transform.TransformPoint is public, so game scripts
		/// cannot call it through this stub.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
			position += relativeTo == Space.World ? translation : rotation * translation;

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);

		public void SetSiblingIndex(int index) {
			if (parentT == null) return;
			var list = parentT.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		// Enumerates a snapshot of the children, so the loop body may re-parent them.
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	// Anchored position is kept as the local x/y; rect is the size around the centre (layout is not computed).
	public sealed class RectTransform : Transform {
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

		public Vector2 anchoredPosition {
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}

		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

		internal override void CopyFrom(Transform t) {
			base.CopyFrom(t);
			if (t is RectTransform r) {
				anchorMin = r.anchorMin;
				anchorMax = r.anchorMax;
				sizeDelta = r.sizeDelta;
			}
		}
	}

	public static class RectTransformUtility {
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
			// With a camera this gives the point's x and y in the camera's local space, with no
			// perspective projection and no pixel units, unlike Unity, which returns screen
			// pixels.
			if (cam == null) return worldPoint;
			return Quaternion.Inverse(cam.transform.rotation) * (worldPoint - cam.transform.position);
		}
	}
}
