// Stand-in for the Unity engine: the UI event system (UnityEngine.EventSystems).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData {
		// Screen position of the pointer.
		public Vector2 position { get; set; }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	// Base of the UI components. The engine calls these messages by name; subclasses override them.
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }

		public bool IsActive() {
			return enabled && gameObject.activeInHierarchy;
		}
	}

	// Keeps which object has the UI focus. The most recently enabled one is current.
	public class EventSystem : UIBehaviour {
		private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

		[NonSerialized]
		private GameObject selected;

		public static EventSystem current {
			get {
				enabledSystems.RemoveAll(s => s == null);
				return enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null;
			}
		}

		public GameObject currentSelectedGameObject {
			get { return selected; }
		}

		protected override void OnEnable() {
			base.OnEnable();
			enabledSystems.Add(this);
		}

		protected override void OnDisable() {
			enabledSystems.Remove(this);
			base.OnDisable();
		}

		// The old object is told it lost the focus before the new one is told it has it.
		public void SetSelectedGameObject(GameObject selected) {
			if (selected == this.selected) {
				return;
			}

			BaseEventData data = new BaseEventData(this);
			GameObject old = this.selected;
			this.selected = selected;
			ExecuteEvents.Execute<IDeselectHandler>(old, data, (x, y) => x.OnDeselect(y));
			ExecuteEvents.Execute<ISelectHandler>(selected, data, (x, y) => x.OnSelect(y));
		}
	}

	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		// Calls the function on every component of an active object that implements T, skipping
		// disabled behaviours. True if any was called.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			if (target == null || !target.activeInHierarchy) {
				return false;
			}

			bool handled = false;
			foreach (Component component in target.GetComponents<Component>()) {
				if (!(component is T handler) || (component is Behaviour behaviour && !behaviour.enabled)) {
					continue;
				}

				functor(handler, eventData);
				handled = true;
			}
			return handled;
		}
	}
}
