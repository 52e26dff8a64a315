using System;
using System.Collections;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Switches between the menu screens: one menu is shown at a time.
    /// </summary>
    public class MenuManager : MonoBehaviour
    {
        // The menu shown when the scene starts.
        [SerializeField]
        private BaseMenu startingMenu;

        private BaseMenu currentMenu;

        public static MenuManager Instance { get; private set; }

        /// <summary>
        /// Set before returning to the menus so the challenge menu opens on this level's group.
        /// The challenge menu clears it.
        /// </summary>
        public static ChallengeLevelsXML.Level JumpToChallengeLevel { get; set; }

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            SwitchToMenu(startingMenu, null, null);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void PlayButtonAudio()
        {
            UISoundsManager.Instance.PlaySound(UISoundsManager.SoundType.Confirm);
        }

        /// <summary>
        /// Hides the current menu and shows the given one, both sliding at once. onClosed runs
        /// when the old menu is gone, onOpened when the new one is in place; either may be null.
        /// The slides run here because a hidden menu is deactivated, which would stop them.
        /// </summary>
        public void SwitchToMenu(BaseMenu menu, Action onClosed, Action onOpened)
        {
            BaseMenu previous = currentMenu;
            currentMenu = menu;

            if (previous != null && previous != menu)
            {
                StartCoroutine(Slide(previous.Hide(), onClosed));
            }
            else if (onClosed != null)
            {
                onClosed();
            }

            if (menu != null)
            {
                StartCoroutine(Slide(menu.Show(), onOpened));
            }
        }

        private IEnumerator Slide(IEnumerator slide, Action done)
        {
            yield return slide;
            if (done != null)
            {
                done();
            }
        }
    }
}
