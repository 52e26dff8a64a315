using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
	/// <summary>
	/// This class is used to trigger a help page via a particular button in Unity
	/// </summary>
	public class OpenHelpButton : MonoBehaviour {
		[SerializeField]
		private HelpPage helpPage = null;

		/// <summary>
		/// Needs a Button on the same object.
		/// </summary>
		public void Start() {
			GetComponent<Button>().onClick.AddListener(OnButtonPressed);
		}

		private void OnButtonPressed() {
			helpPage.SetShowingHelp(true);
		}
	}
}
