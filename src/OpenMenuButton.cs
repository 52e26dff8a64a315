using UnityEngine;
using UnityEngine.UI;
using com.lordelix.TIAD.UI;
using DG.Tweening;

namespace com.lordelix.TIAD {
	/// <summary>
	/// This class is used to trigger a menu page via a particular button in Unity
	/// </summary>
	public class OpenMenuButton : BaseMenuButton {
		[SerializeField]
		protected BaseMenu menu = null;

		private bool highlighted = false;
		private Color startingColour;

		public override void Start() {
			base.Start();

			if (menu != null) {
				menu.AttachButton(this);
			}

			startingColour = GetComponent<Image>().color;
		}

		public override void OnButtonPressed() {
			base.OnButtonPressed();

			Transform localTransform = GetComponent<Transform>();

			// A highlighted button is already held at 1.06 by SetActive, so the pulse only plays
			// otherwise. The pulse grows for 0.2 s, waits 0.25 s, then shrinks back.
			if (!highlighted) {
				localTransform.DOScale(1.06f, 0.2f).OnComplete(() => {
					localTransform.DOScale(1f, 0.2f).SetDelay(0.25f);
				});
			}

			MenuManager.Instance.SwitchToMenu(menu, null, null);
		}

		/// <summary>
		/// Sets whether to make this button act as if highlighted or not
		/// Used to combat issues with the EventSystem going to sleep and dropping
		/// active status away from buttons and dimming the colour palette, etc
		/// </summary>
		/// <param name="active"></param>
		public void SetActive(bool active) {
			// Only a change in state starts new tweens, so repeated calls do not restart them.
			if (active != highlighted) {
				GetComponent<SelectableAnimation>().ForceHighlight = active;

				highlighted = active;
				Transform localTransform = GetComponent<Transform>();

				// Removes running scale tweens, such as a click pulse, without completing them, so
				// they do not fight the new scale.
				DOTween.Kill(localTransform, false);
				localTransform.DOScale(active ? 1.06f : 1f, 0.2f);

				Shadow localShadow = GetComponent<Shadow>();
				DOTween.To(
					() => { return localShadow.effectColor; },
					x => { localShadow.effectColor = x; },
					active ? ColourPaletteStyle.GetColour(ColourPaletteStyle.Style.AccentShadowHighlight) : ColourPaletteStyle.GetColour(ColourPaletteStyle.Style.AccentShadow),
					0.2f
				).SetDelay(0.1f);

				Image localImage = GetComponent<Image>();
				localImage.DOColor(
					active ? ColourPaletteStyle.GetColour(ColourPaletteStyle.Style.ButtonHighlightColour) : startingColour,
					0.2f
				).SetDelay(0.1f);
			}
		}
	}
}
