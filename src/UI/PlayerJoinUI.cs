/*
 * Spawns the per-player lobby panels from templates and keeps the press-to-join prompt showing
 * while fewer than four players are active. ShowPlayerJoinUI opens a profile picker for a device,
 * with its callback, and ShowPlayerCustomiseUI opens a customise menu tied to a player's input map
 * and customisation.
 */
using InControl;
using UnityEngine;

namespace com.lordelix.TIAD.UI
{
    public class PlayerJoinUI : MonoBehaviour
    {
        [SerializeField] private PlayerJoiner playerJoiner;
        [SerializeField] private GameObject pressToJoin;
        [SerializeField] private PlayerSelectPanelUI playerPanelUI;
        [SerializeField] private LocalMultiplayerCustomiseUI customiseUI;

        private void Update()
        {
            pressToJoin.SetActive(playerJoiner.GetActivePlayerCount() < 4);
        }

        public void ShowPlayerJoinUI(InputDevice inputDevice, System.Func<InputDevice, int, bool> FinishedCallback)
        {
            var ui = ObjectExtensions.InstantiateTemplate(this, playerPanelUI);
            ui.Show(inputDevice, FinishedCallback);
        }

        public void ShowPlayerCustomiseUI(LocalPlayerInputs.InputMap map, CharacterCustomise charCustomise)
        {
            var ui = ObjectExtensions.InstantiateTemplate(this, customiseUI);
            // Attach runs right after instantiation, before the new menu's Start, which already
            // needs the customise object.
            ui.Attach(map, charCustomise);
        }
    }
}
