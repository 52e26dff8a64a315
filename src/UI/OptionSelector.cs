/*
 * Provides a button that cycles through a list of string options, shows the current one in a Text
 * and raises onValueChanged with its index. A click right or left of the pivot steps forward or
 * back. When canSubmit is set, a central band submits instead. A Submit event steps forward. While
 * the selector is selected and highlighted, the d-pad or left stick steps and Action1 submits.
 * AddOptions has to supply the list before any stepping, because every step reads options.Count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InControl;

namespace com.lordelix.TIAD.UI {
	/// <summary>
	///     A Selectable that allows you to alternate between different options. Main things to hook into are
	///     the onValueChanged delegate and setting up the options using AddOptions.
	/// </summary>
	public class OptionSelector : Button, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler {
		[Serializable]
		public class OnValueChangedEvent : UnityEvent<int> { }

		[Serializable]
		public class OnSubmitValue : UnityEvent<int> { }

		[SerializeField]
		private Text text;

		[SerializeField]
		private bool canSubmit = false;

		[SerializeField]
		private float submitWidth = 100f;

		public OnValueChangedEvent onValueChanged = new OnValueChangedEvent();

		// Events

		public OnSubmitValue onSubmitValue = new OnSubmitValue();

		private List<string> options;
		private int currentlySelectedIndex;

		private TwoAxisInputControl filteredDirection;
		private float highlightedTime = 0;

		/// <summary>
		/// Assigning the current index does nothing. A new index logs an error if it is out of
		/// range, is clamped into 0..Count-1, shows that option and raises onValueChanged. With 3
		/// options, assigning 5 logs and then selects index 2.
		/// </summary>
		public int value {
			get { return currentlySelectedIndex; }
			set {
				if (value != currentlySelectedIndex) {
					if (value < 0 || value >= options.Count) {
						Debug.LogError("OptionsSelector value out of bounds");
					}

					value = Mathf.Clamp(value, 0, options.Count - 1);

					currentlySelectedIndex = value;

					if (options != null && text != null) {
						if (options.Count > 0) {
							text.text = options[currentlySelectedIndex];
						}
					}

					if (onValueChanged != null) {
						if (options.Count > 0) {
							onValueChanged.Invoke(value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Wraps from the first option to the last, so index 0 of 4 options goes to 3.
		/// </summary>
		private void PreviousButtonClicked() {
			int wantedIndex = currentlySelectedIndex - 1;
			if (wantedIndex < 0) {
				wantedIndex = options.Count - 1;
			}

			value = wantedIndex;
		}

		private void NextButtonClicked() {
			if (options.Count == 0) {
				return;
			}
			// Wraps past the last option back to 0, so index 3 of 4 gives (3+1) % 4 = 0.
			int wantedIndex = currentlySelectedIndex + 1;
			wantedIndex %= options.Count;

			value = wantedIndex;
		}

		private void SubmitButtonClicked() {
			onSubmitValue.Invoke(currentlySelectedIndex);
		}

		public override void OnPointerClick(PointerEventData eventData) {
			base.OnPointerClick(eventData);

			// Work out where the 'submit' buttons are, if there are any (assume both)
			RectTransform rectTransform = GetComponent<RectTransform>();
			// Converts the pivot's world position to screen space with a null camera, as is done
			// for a screen-space overlay canvas. Delta is the click's offset from that point.
			Vector2 rectTransformPosition = RectTransformUtility.WorldToScreenPoint(null, rectTransform.position);
			Vector2 delta = eventData.position - rectTransformPosition;

			if (canSubmit) {
				// With the default submitWidth of 100, an offset of +60 steps forward, -60 steps
				// back and +30 submits.
				if (delta.x > submitWidth * 0.5f) { NextButtonClicked(); }
				else if (delta.x < submitWidth * -0.5f) { PreviousButtonClicked(); }
				else { SubmitButtonClicked(); }
			}
			else {
				// A click exactly on the pivot's x counts as a left click and steps back.
				if (delta.x > 0) { NextButtonClicked(); }
				else { PreviousButtonClicked(); }
			}
		}

		public override void OnSubmit(BaseEventData eventData) {
			base.OnSubmit(eventData);

			NextButtonClicked();
		}

		public void AddOptions(List<string> options) {
			this.options = options;

			if (text != null) {
				// Keeps the current index if it is still in range. Otherwise the shown text is
				// left unchanged.
				if (options.Count > 0 && currentlySelectedIndex < options.Count) {
					text.text = options[currentlySelectedIndex];
				}
			}
		}

		/// <summary>
		/// Empties the same List instance that was passed to AddOptions, so the caller's list is
		/// emptied too.
		/// </summary>
		public void ClearOptions() {
			if (options != null) {
				currentlySelectedIndex = 0;
				options.Clear();
				// The index is already 0 here, so this assignment is a no-op and raises no event.
				value = 0;
			}
		}

		protected override void Awake() {
			base.Awake();

			filteredDirection = new TwoAxisInputControl();
			// Stick directions only count as pressed past 0.8 deflection.
			filteredDirection.StateThreshold = 0.8f;
		}

		public void Update() {
			// highlightedTime accumulates only while this selector is both highlighted and the
			// EventSystem's selected object. Otherwise it resets to zero.
			if (currentSelectionState == SelectionState.Highlighted && EventSystem.current.currentSelectedGameObject == gameObject) {
				highlightedTime += Time.deltaTime;

				InputDevice inputDev = InputManager.ActiveDevice;

				if (inputDev != null) {
					filteredDirection.Filter(inputDev.LeftStick, Time.deltaTime);

					// Allow a little time to pass so that we're not flicking between options
					if (highlightedTime > 0.2f) {
						// WasPressed is true only on the frame a press begins, so holding a
						// direction steps just once.
						if (inputDev.DPadLeft.WasPressed || filteredDirection.Left.WasPressed) {
							PreviousButtonClicked();
						}
						else if (inputDev.DPadRight.WasPressed || filteredDirection.Right.WasPressed) {
							NextButtonClicked();
						}
					}

					// Submit through Action1 ignores the 0.2 second delay that applies to
					// stepping.
					if (canSubmit && inputDev.Action1.WasPressed) {
						SubmitButtonClicked();
					}
				}
			}
			else {
				highlightedTime = 0;
			}
		}

		/// <summary>
		/// Replaces the shown text without changing the index. The next change of value overwrites
		/// it.
		/// </summary>
		public void OverrideText(string newText) {
			text.text = newText;
		}
	}
}
