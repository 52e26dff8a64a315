/*
 * Runs one local player's lobby customisation menu: a scrolling list of eight options, moved
 * through with up and down, changed with left and right, and acted on with confirm for the last
 * two. Attach must run before Start, because Start calls Hide, and Hide uses customise. The
 * ShowCharacterCustomise button toggles the menu: Show blocks that character's ready state and its
 * movement input, and Hide restores both. Changes are sent through the customise object's Cmd
 * request methods, and the colour bar shows the value currently held for the selected colour
 * option.
 */
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    public class LocalMultiplayerCustomiseUI : MonoBehaviour
    {
        /// <summary>
        /// These fields show a window of options; field 1 is the selected row.
        /// </summary>
        [SerializeField]
        private Text[] nameFields;

        [SerializeField] private RectTransform container;
        [SerializeField] private RectTransform listContainer;

        [SerializeField] private PlayerJoiner playerJoiner;

        [SerializeField] private GameObject[] arrows;
        [SerializeField] private UIButtonPrompt prompt;
        [SerializeField] private Image colourBar;

        /// <summary>
        /// The order is tied to selectedIndex: 0 is hat, 1 to 5 are colours, 6 is randomise and 7
        /// is remove, and ChangeHighlighted, UpdateColourBar and Update test these numbers.
        /// </summary>
        private string[] optionNames =
        {
            LocalisationManager.GetLocalisedString("local_mp_customise_hat"),
            LocalisationManager.GetLocalisedString("local_mp_customise_hat_colour"),
            LocalisationManager.GetLocalisedString("local_mp_customise_hat_detail_colour"),
            LocalisationManager.GetLocalisedString("local_mp_customise_skin_tone"),
            LocalisationManager.GetLocalisedString("local_mp_customise_top_colour"),
            LocalisationManager.GetLocalisedString("local_mp_customise_leg_colour"),
            LocalisationManager.GetLocalisedString("local_mp_customise_random"),
            LocalisationManager.GetLocalisedString("local_mp_remove_player")
        };

        private LocalPlayerInputs.InputMap inputMap;
        private CharacterCustomise customise;

        private PlayerInfoPanel attachedPlayerPanel;
        private int selectedIndex;
        /// <summary>
        /// The container's y position when shown; when hidden, the list's height is subtracted so
        /// only a strip stays visible.
        /// </summary>
        private float offset = 96f;
        private bool showing;

        /// <summary>
        /// Turns the left stick into discrete presses once it passes the 0.8 threshold.
        /// </summary>
        private TwoAxisInputControl filteredDirection;

        private void Awake()
        {
            filteredDirection = new TwoAxisInputControl();
            filteredDirection.StateThreshold = 0.8f;
        }

        private void Start()
        {
            // The panel starts fully below its parent. Hide then kills the 0.5 s tween and
            // replaces it with a 0.15 s slide to the same hidden position.
            container.anchoredPosition = new Vector2(0, -container.rect.height);

            container.DOAnchorPos(new Vector2(0, -listContainer.rect.height + offset), 0.5f);

            Canvas.ForceUpdateCanvases();
            Hide();
        }

        /// <summary>
        /// PlayerJoinUI calls this right after instantiating the menu, which is before its Start.
        /// </summary>
        public void Attach(LocalPlayerInputs.InputMap map, CharacterCustomise customise)
        {
            this.inputMap = map;
            this.customise = customise;
            prompt.AttachedPlayerInputMap = map;
        }

        public void Show()
        {
            ExecuteEvents.Execute<ILobbyReadyEventHandler>(GameController.Instance.gameObject, null, (x, y) => { x.SetReadyDisabled(customise.gameObject, true); } );
            // Show always reopens on the hat row, which has arrows but no colour bar.
            selectedIndex = 0;
            foreach (var arrow in arrows) { arrow.SetActive(true); }
            colourBar.gameObject.SetActive(false);
            showing = true;
            container.DOKill();
            // Earlier slides are killed so a quick toggle does not leave two tweens fighting over
            // the position.
            container.DOAnchorPos(new Vector2(0, offset), 0.35f);
            // Character input is turned off so the stick moves through the menu, not the player.
            ExecuteEvents.Execute<ICharacterEnableInputHandler>(customise.gameObject, null, (x, y) => {x.EnableInput(false); } );
            UpdateTexts();
        }

        private void Hide()
        {
            ExecuteEvents.Execute<ILobbyReadyEventHandler>(GameController.Instance.gameObject, null, (x, y) => { x.SetReadyDisabled(customise.gameObject, false); } );
            showing = false;
            container.DOKill();
            container.DOAnchorPos(new Vector2(0, -listContainer.rect.height + offset), 0.15f);
            ExecuteEvents.Execute<ICharacterEnableInputHandler>(customise.gameObject, null, (x, y) => {x.EnableInput(true); });
        }

        private void UpdateTexts()
        {
            for (int i = 0; i < nameFields.Length; ++i)
            {
                // Field i shows option selectedIndex + i - 1. Example with three fields and
                // selectedIndex 0: field 0 is blank, field 1 is the hat and field 2 is hat colour.
                var idx = selectedIndex + (i - 1);
                if (idx < 0 || idx >= optionNames.Length) { nameFields[i].text = string.Empty; }
                else { nameFields[i].text = optionNames[idx];}
            }
        }

        private void CorrectPosition()
        {
            if (attachedPlayerPanel == null)
            {
                attachedPlayerPanel = PlayerInfoPanel.GetPlayerPanelForPlayer(customise.gameObject);
            }
            if (attachedPlayerPanel != null)
            {
                // Keeps the menu directly after the player's info panel among its siblings; if no
                // panel is found, the order is left alone.
                var panelID = attachedPlayerPanel.transform.GetSiblingIndex();
                var ourID = panelID + 1;
                this.transform.SetSiblingIndex(ourID);
            }
        }

        private void Update()
        {
            // While controls are inactive, even the toggle button is ignored.
            if (!GameInput.ControlsActive) { return; }
            CorrectPosition();
            if (GameInput.GetInControlActionDown(GameInput.ButtonAction.ShowCharacterCustomise, inputMap.InputActions))
            {
                if (showing) { Hide(); }
                else { Show(); }
            }

            if (!showing) { return; }

            var paramsDirty = false;

            if (inputMap.InputActions.Device != null) { filteredDirection.Filter(inputMap.InputActions.Device.LeftStick, Time.deltaTime); }
            // Up wins if Up and Down are both pressed in the same frame.
            if (inputMap.InputActions.Up.WasPressed || filteredDirection.Up.WasPressed)
            {
                selectedIndex--;
                paramsDirty = true;
            }
            else if (inputMap.InputActions.Down.WasPressed || filteredDirection.Down.WasPressed)
            {
                selectedIndex++;
                paramsDirty = true;
            }

            // Left, right and confirm see the index before this frame's clamp, so at -1 or 8 they
            // do nothing.
            if (inputMap.InputActions.Right.WasPressed || filteredDirection.Right.WasPressed)
            {
                ChangeHighlighted(true);
            }
            if (inputMap.InputActions.Left.WasPressed || filteredDirection.Left.WasPressed)
            {
                ChangeHighlighted(false);
            }

            if (inputMap.InputActions.ConfirmAction.WasPressed)
            {
                if (selectedIndex == 6)
                {
                    RandomisePlayer();
                } else if (selectedIndex == 7)
                {
                    RemovePlayer();
                }
            }

            if (paramsDirty)
            {
                // The list clamps rather than wraps, so the hat row and the remove row are its
                // ends.
                selectedIndex = Mathf.Clamp(selectedIndex, 0, optionNames.Length - 1);
                foreach(var arrow in arrows)
                {
                    // Arrows are hidden on the two action rows, and the colour bar shows only on
                    // rows 1 to 5.
                    arrow.SetActive(selectedIndex != 6 && selectedIndex != 7);
                }
                colourBar.gameObject.SetActive(selectedIndex != 0 && selectedIndex != 6 && selectedIndex != 7);

                UpdateColourBar(selectedIndex);
            }
            
            UpdateTexts();
        }

        private void UpdateColourBar(int selectedIndex)
        {
            // Rows 0, 6 and 7 leave the bar's colour unchanged, because it is hidden for them.
            switch (selectedIndex)
            {
                case 1:
                    colourBar.color = CustomisationOptions.Values.GetAccessoryColour(customise.HatColor);
                    break;
                case 2:
                    colourBar.color = CustomisationOptions.Values.GetAccessoryColour(customise.HatDetailColor);
                    break;
                case 3:
                    colourBar.color = CustomisationOptions.Values.GetSkinColour(customise.SkinColor);
                    break;
                case 4:
                    colourBar.color = CustomisationOptions.Values.GetAccessoryColour(customise.BodyColor);
                    break;
                case 5:
                    colourBar.color = CustomisationOptions.Values.GetAccessoryColour(customise.LegColor);
                    break;
            }
        }

        private void ChangeHighlighted(bool forwards)
        {
            // Hat cycling wraps over the count that includes achievement hats, while
            // RandomisePlayer picks only from GetHatCount.
            if (selectedIndex == 0)
            {
                customise.CmdRequestHatTypeChange(UpdateValue(forwards, customise.HatType, HatDefines.GetDefines().GetHatCountWithAchievementHats()));
            }

            if (selectedIndex == 1)
            {
                customise.CmdRequestHatColourChange(UpdateValue(forwards, customise.HatColor, CustomisationOptions.Values.GetAccessoryColourCount()));
            }
            if (selectedIndex == 2)
            {
                customise.CmdRequestHatDetailColourChange(UpdateValue(forwards, customise.HatDetailColor, CustomisationOptions.Values.GetAccessoryColourCount()));
            }
            if (selectedIndex == 3)
            {
                customise.CmdRequestSkinValueChange(UpdateValue(forwards, customise.SkinColor, CustomisationOptions.Values.GetSkinColourCount()));
            }
            if (selectedIndex == 4)
            {
                customise.CmdRequestBodyValueChange(UpdateValue(forwards, customise.BodyColor, CustomisationOptions.Values.GetAccessoryColourCount()));
            }
            if (selectedIndex == 5)
            {
                customise.CmdRequestLegValueChange(UpdateValue(forwards, customise.LegColor, CustomisationOptions.Values.GetAccessoryColourCount()));
            }
            UpdateColourBar(selectedIndex);
        }

        private int UpdateValue(bool forwards, int current, int count)
        {
            // Wraps at both ends. Example with count 5: 4 forwards gives 5, which becomes 0; 0
            // backwards gives -1, which becomes 4.
            current = forwards ? current + 1 : current - 1;
            if (current >= count) { current = 0; }
            if (current < 0) { current = count - 1; }
            return current;
        }

        public void RemovePlayer()
        {
            // The joiner finds the player through the device in the input map, and then this menu
            // object is destroyed.
            playerJoiner.RemovePlayer(inputMap.InputActions.Device);
            Destroy(gameObject);
        }

        public void RandomisePlayer()
        {
            // Sends one random request for each attribute, each index drawn from 0 to count - 1.
            customise.CmdRequestHatTypeChange(UnityEngine.Random.Range(0, HatDefines.GetDefines().GetHatCount()));
            customise.CmdRequestHatColourChange(UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount()));
            customise.CmdRequestHatDetailColourChange(UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount()));
            customise.CmdRequestBodyValueChange(UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount()));
            customise.CmdRequestLegValueChange(UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount()));
            customise.CmdRequestSkinValueChange(UnityEngine.Random.Range(0, CustomisationOptions.Values.GetSkinColourCount()));
        }

    }
}
