/*
 * Sets an Image to the prompt for one game input action. With no controller, it shows a
 * mouse-button or key sprite, with a key label for keys; otherwise it shows a PlayStation or Xbox
 * sprite chosen by device name. The device comes from an attached player input map if one is set,
 * otherwise from InControl's active device. Device-change events from the input map, InControl and
 * GameInput all lead to UpdateButton. While the show-all cycle runs in local multiplayer, those
 * events are ignored, and Update instead steps through devices or player maps once a second
 * through SwitchTarget.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using com.lordelix.TIAD.UI;


namespace com.lordelix.TIAD.UI
{
	/// <summary>
	/// Should be attached to a gameobject above a button / controller sprite
	/// shows the playstation / xbox prompt image for selected game input actions
	/// </summary> 
	public class UIButtonPrompt : MonoBehaviour 
	{
	    [SerializeField] private GameInput.ButtonAction targetAction;
	    [SerializeField] private Image buttonImage;
	    [SerializeField] private Sprite xboxSprite;
	    [SerializeField] private Sprite psSprite;

		[SerializeField] private Sprite keyImage;
		[SerializeField] private Sprite mouse0Image;
		[SerializeField] private Sprite mouse1Image;
		
		[SerializeField] private Text keyText;
		
		[SerializeField] private bool showAlternateKeyboard;
		
		[SerializeField] private bool showAllCycle;
		[SerializeField] private bool showAllAttachedDevices = false;
		
		// Pass in to override the value used
		[SerializeField] private KeyCode keyCodeOverride;
	    
	    [SerializeField] private bool showKeyboard = true;
	    
	    private LocalPlayerInputs.InputMap attachedInputMap;
		
		private float timer;
		
		/// <summary>
		/// Position in the cycle, kept across enables, so each enable moves on from where it
		/// stopped.
		/// </summary>
		private int previousIndex = 0;
		
		/// <summary>
		/// Cycling happens only in local multiplayer, even when showAllCycle is set.
		/// </summary>
		private bool DoingShowAllCycle
		{
			get
			{
				return showAllCycle && GameController.IsLocalMultiplayer;
			}
		}

	    /// <summary>
	    /// Moves the device-change subscription from the old map to the new one, so at most one map
	    /// notifies this prompt, then refreshes the image.
	    /// </summary>
	    public LocalPlayerInputs.InputMap AttachedPlayerInputMap
	    {
	        set
	        {
	            if (attachedInputMap != null)
	            {
	                attachedInputMap.OnDeviceChanged -= InputDeviceChanged;
	            }
	            attachedInputMap = value;

                if (attachedInputMap != null)
                {
                    attachedInputMap.OnDeviceChanged += InputDeviceChanged;
                }

                UpdateButton();
	        }
	    }

		private void Start()
		{
	        InputManager.OnActiveDeviceChanged += OnActiveInputDeviceChanged;
	        GameInput.OnInputDeviceChanged += OnSwitchedToPad;
	        
	        // When a map is attached, its setter has already refreshed the image.
	        if (attachedInputMap == null)
	        {
	            UpdateButton();
	        }
		}
		
		private void OnDestroy()
		{
			InputManager.OnActiveDeviceChanged -= OnActiveInputDeviceChanged;
			GameInput.OnInputDeviceChanged -= OnSwitchedToPad;
			if (attachedInputMap != null)
			{
				attachedInputMap.OnDeviceChanged -= InputDeviceChanged;
			}
		}

	    private void InputDeviceChanged()
	    {
	        if(!DoingShowAllCycle)
	        {
	            UpdateButton();
	        }
	    }

        private void OnSwitchedToPad(bool usingPad)
        {
	        if(!DoingShowAllCycle)
	        {
	            UpdateButton();
	        }
        }
        
        private void OnActiveInputDeviceChanged(InputDevice newInputDevice)
        {
	        if(!DoingShowAllCycle)
	        {
	            UpdateButton();
	        }
        }

        /// <summary>
        /// An explicit device, or forceDevice with a null device, skips the lookup. A forced null
        /// draws the keyboard prompt, which is how the cycle shows the keyboard slot.
        /// </summary>
        private void UpdateButton(InputDevice device = null, bool forceDevice = false)
        {
            if (device == null && !forceDevice)
            {
                if (attachedInputMap != null)
                {
                    device = attachedInputMap.InputActions.Device;
                }
                else
                {
                    device = InputManager.ActiveDevice;
                    
                    // Outside local multiplayer the controller prompt shows only while GameInput
                    // reports a pad; otherwise null selects the keyboard prompt.
                    if(!GameController.IsLocalMultiplayer && !GameInput.UsingPad)
                    {
                        device = null;
                    }
                }
            }

			// just clear everything
			if(keyText != null)
			{
				keyText.text = string.Empty;
			}

            if (device == null)
            {
                KeyCode code = showAlternateKeyboard ? GameInput.GetAltKeyCodeForAction(targetAction) : GameInput.GetKeyCodeForAction(targetAction);
		
                        
                if(keyCodeOverride != KeyCode.None)
                {
                    code = keyCodeOverride;
                }

                if(code == KeyCode.Mouse0)
                {
                    buttonImage.sprite = mouse0Image;
                }
                else if(code == KeyCode.Mouse1)
                {
                    buttonImage.sprite = mouse1Image;
                }
                else
                {
					if(keyText != null)
					{
						keyText.text = KeyText.GetKeyText(code);
					}
                    
                    buttonImage.sprite = keyImage;
                }

                return;
            }

            // Any device whose name does not contain PlayStation gets the Xbox sprite.
            if (device.Name.Contains("PlayStation"))
            {
				buttonImage.sprite = psSprite;
            }
            else
            {
				buttonImage.sprite = xboxSprite;
            }
        }
		
		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor, filling the image
		/// from the same object.
		/// </summary>
		private void Reset()
		{
			buttonImage = GetComponent<Image>();
		}
		
		private void Update()
		{
			if(!DoingShowAllCycle)
			{
				return;
			}
			
			timer += Time.unscaledDeltaTime;
			
			// Unscaled time keeps the cycle running while the game is paused or slowed, at one
			// step per second.
			if(timer > 1)
			{
				SwitchTarget();
				
				timer = 0;
			}
		}

		private void OnEnable()
		{
			if(!DoingShowAllCycle)
			{
				return;
			}
			
			// Steps at once on enable so the prompt doesn't show its old image for a second.
			SwitchTarget();
			timer = 0;
		}

		private void SwitchTarget()
		{
			if(showAllAttachedDevices)
			{
				bool doKeyboard = !ExhibitMode.Enabled && showKeyboard;
				// The slots are every InControl device plus one trailing keyboard slot when
				// allowed. For example, 2 devices plus the keyboard give 3 slots, and from 0 the
				// index goes 1, 2 (keyboard), 0.
				int maxCount = InputManager.Devices.Count;
				
				if(doKeyboard)
				{
					maxCount++;
				}

				if(maxCount == 0)
				{
					return;
				}

				previousIndex++;
				previousIndex %= maxCount;
				
				if(previousIndex >= InputManager.Devices.Count)
				{
					UpdateButton(null, true);
				}
				else
				{
					UpdateButton(InputManager.Devices[previousIndex], true);
				}
			}
			else
			{
				// Maps are picked by counting through the collection in its enumeration order,
				// since it is walked rather than indexed.
				var allActiveInputMaps = LocalPlayerInputs.GetPlayerMap();
				
				if(allActiveInputMaps.Count > 0)
				{
					previousIndex++;
					previousIndex %= allActiveInputMaps.Count;
					
					int i = 0;
					
					foreach(var map in allActiveInputMaps)
					{
						if(i == previousIndex)
						{
							UpdateButton(map.Value.InputActions.Device, true);
							break;
						}
						i++;
					}
				}
			}
		}
	}
}
