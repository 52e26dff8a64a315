// Stand-in for the Unity engine: the UI components (UnityEngine.UI). Nothing is drawn; they keep their state.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour {
		private static Material defaultMaterial;

		[SerializeField]
		private Material customMaterial;

		[field: SerializeField] public Color color { get; set; } = Color.white;

		// Without a material of its own a graphic uses the shared default one.
		public Material material {
			get {
				if (customMaterial != null) {
					return customMaterial;
				}
				if (defaultMaterial == null) {
					defaultMaterial = new Material { name = "Default UI Material" };
				}
				return defaultMaterial;
			}
			set { customMaterial = value; }
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic {
		[field: SerializeField] public string text { get; set; } = "";
		[field: SerializeField] public int fontSize { get; set; } = 14;
	}

	public class Image : MaskableGraphic {
		[field: SerializeField] public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic {
		[field: SerializeField] public Texture texture { get; set; }
	}

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect {
		[field: SerializeField] public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
	}

	// Sizes a layout gives this element; -1 means unset.
	public class LayoutElement : UIBehaviour {
		[field: SerializeField] public float minWidth { get; set; } = -1f;
		[field: SerializeField] public float minHeight { get; set; } = -1f;
		[field: SerializeField] public float preferredWidth { get; set; } = -1f;
		[field: SerializeField] public float preferredHeight { get; set; } = -1f;
	}

	public class ScrollRect : UIBehaviour {
		// 0 is the bottom of the content, 1 the top.
		[field: SerializeField] public float verticalNormalizedPosition { get; set; }
	}

	// Follows the UI focus and the pointer. A selected selectable shows as Highlighted, as in older Unity.
	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler {
		protected enum SelectionState { Normal, Highlighted, Disabled }

		[field: SerializeField] public bool interactable { get; set; } = true;

		[NonSerialized]
		private bool hasSelection;
		[NonSerialized]
		private bool pointerInside;

		protected SelectionState currentSelectionState {
			get {
				if (!IsInteractable()) {
					return SelectionState.Disabled;
				}
				return hasSelection || pointerInside ? SelectionState.Highlighted : SelectionState.Normal;
			}
		}

		// False when this or a parent CanvasGroup is not interactable.
		public bool IsInteractable() {
			if (!interactable) {
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent) {
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && !group.interactable) {
					return false;
				}
			}
			return true;
		}

		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }
		public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; }
		public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; }

		protected override void OnEnable() {
			base.OnEnable();
			EventSystem system = EventSystem.current;
			hasSelection = system != null && system.currentSelectedGameObject == gameObject;
		}

		protected override void OnDisable() {
			hasSelection = false;
			pointerInside = false;
			base.OnDisable();
		}
	}

	// A click or a submit on an active, interactable button invokes onClick.
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }

		private void Press() {
			if (IsActive() && IsInteractable()) {
				onClick.Invoke();
			}
		}
	}
}
