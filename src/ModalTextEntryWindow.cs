/*
 * Runs a modal prompt that either collects typed text or asks an OK/Cancel question. Show or
 * ShowNoTextField opens it. Each stores the object to reselect afterwards, sets one completion
 * callback and clears the other, and stamps the opening time. While text entry is active, Update
 * reads the keyboard. The OK and Cancel buttons, and the Enter key, all close through Hide, which
 * returns the text or the OK flag to the caller and makes the menu canvas interactable again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
	public class ModalTextEntryWindow : MonoBehaviour {
		[SerializeField]
		private Text helpText = null;
		[SerializeField]
		private Button okButton = null;
		[SerializeField]
		private Button cancelButton = null;
		[SerializeField]
		private Text textInputField = null;
		[SerializeField]
		private CanvasGroup menuCanvasGroup = null;
		[SerializeField]
		private GameObject textFieldBox = null;

		private GameObject callingObject = null;
		private bool inputActive = false;
		private Action<string> callback = null;
		private Action<bool> okCallback = null;
		/// <summary>
		/// Holds the text as it was when Show ran. Cancel restores it, and so does OK when the
		/// field has been emptied.
		/// </summary>
		private string tempValue = string.Empty;
		private int characterLimit = 10;
		private float openingTime;

		public string CurrentValue {
			get { return textInputField.text; }
		}

		public bool IsShowing {
			get { return inputActive; }
		}

		void Start() {
			okButton.onClick.AddListener(OKButtonPressed);
			cancelButton.onClick.AddListener(CancelButtonPressed);
		}

		private void CancelButtonPressed() {
			textInputField.text = tempValue;
			Hide(false);
		}

		private void OKButtonPressed() {
			if (textInputField.text.Length == 0) {
				textInputField.text = tempValue;
			}

			Hide(true);
		}

		public void Show(string helpText, string startingText, int characterLimit, GameObject callingObject, Action<string> finishedCallback) {
			textFieldBox.SetActive(true);
			textInputField.text = startingText;
			gameObject.SetActive(true);
			// Reads the value back from the field, so tempValue matches what the Text actually
			// holds after startingText is assigned.
			tempValue = textInputField.text;
			this.helpText.text = LocalisationManager.GetLocalisedString(helpText);
			menuCanvasGroup.interactable = false;
			this.callingObject = callingObject;
			this.characterLimit = characterLimit;

			inputActive = true;
			callback = finishedCallback;
			okCallback = null;
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(okButton.gameObject);
			openingTime = Time.time;
		}

		public void ShowNoTextField(string helpText, GameObject callingObject, Action<bool> okCallback) {
			this.helpText.text = LocalisationManager.GetLocalisedString(helpText);
			textFieldBox.SetActive(false);
			gameObject.SetActive(true);
			callback = null;
			this.okCallback = okCallback;
			this.callingObject = callingObject;
			inputActive = false;
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cancelButton.gameObject);
			openingTime = Time.time;
		}

		/// <summary>
		/// Functions that hide the ModalTextEntryWindow must be located in this class
		/// This is because of the usual problem with reshowing the window and input processing order
		/// </summary>
		/// <param name="ok"></param>
		public void Hide(bool ok = true) {
			// A Hide that arrives less than 0.25 seconds after opening is dropped and the window
			// stays up. If the window opened at 3.0, a call at 3.1 does nothing and a call at 3.3
			// closes it.
			if (Time.time - openingTime < 0.25f) {
				return;
			}

			gameObject.SetActive(false);
			menuCanvasGroup.interactable = true;
			inputActive = false;

			// Hands selection back to the object passed to Show or ShowNoTextField.
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(callingObject);

			// The text callback receives the field's current contents. This may be the restored
			// tempValue if Cancel was pressed.
			if (callback != null) {
				callback(textInputField.text);
			}

			if (okCallback != null) {
				okCallback(ok);
			}
		}

		void Update() {
			// Only windows opened by Show accept typing, because ShowNoTextField leaves
			// inputActive false.
			if (inputActive) {
				foreach (char c in Input.inputString) {
					// Backspace removes the last character and is ignored when the field is
					// already empty.
					if (c == "\b"[0]) {
						if (textInputField.text.Length != 0) {
							textInputField.text = textInputField.text.Substring(0, textInputField.text.Length - 1);
						}
					}
					else if (c == "\n"[0] || c == "\r"[0]) {
						// OK Button pressed
						OKButtonPressed();
					}
					else {
						// The first printable character replaces the literal "New Player" text
						// instead of appending to it.
						if (textInputField.text.Equals("New Player")) {
							textInputField.text = string.Empty;
						}

						// Extra characters are dropped once the limit is reached. With a limit of
						// 10 and 10 characters already present, further keys do nothing.
						if (textInputField.text.Length < characterLimit) {
							textInputField.text += c;
						}
					}
				}
			}
		}

	}
}
