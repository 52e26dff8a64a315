/*
 * Tests for UI widgets: the option selector driven by a pad and by clicks, button prompts that
 * follow the active input device, mobile scaling and the F4 canvas fade. Each helper builds its
 * widget under Root() and fills private fields by name through Set before activating the root, so
 * the component starts with its references in place. Input comes from attached InControl devices,
 * simulated key presses and direct pointer events, and Engine.Step and Engine.Run advance time
 * between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.lordelix.TIAD.UI;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static com.lordelix.TIAD.Example.Wiring;

namespace com.lordelix.TIAD.Tests {
	public class WidgetTests : EngineTest {
		/// <summary>
		/// Distinct sprites, so Assert.Same can tell which icon a prompt shows.
		/// </summary>
		readonly Sprite xbox = new Sprite(), ps = new Sprite(), key = new Sprite(), mouse0 = new Sprite(), mouse1 = new Sprite();

		static OptionSelector Selector(bool canSubmit) {
			Transform root = Root();
			var selector = Make<RectTransform>("Selector", root).gameObject.AddComponent<OptionSelector>();
			Set(selector, "text", Make<Text>("Text", selector.transform), "canSubmit", canSubmit);
			// Activated only after the fields are set, then given the three options A, B and C.
			root.gameObject.SetActive(true);
			selector.AddOptions(new List<string> { "A", "B", "C" });
			return selector;
		}

		[Fact]
		public void OptionSelectorTakesThePadAfterAFifthOfASecond() {
			var selector = Selector(true);
			var submitted = new List<int>();
			selector.onSubmitValue.AddListener(submitted.Add);
			var pad = new InputDevice("Xbox Controller");
			InputManager.AttachDevice(pad);
			EventSystem.current.SetSelectedGameObject(selector.gameObject);
			// A press at time 0 is ignored: the value stays 0 until 0.2 seconds have passed.
			Press(pad, InputControlType.DPadRight);
			Assert.Equal(0, selector.value);
			Engine.Run(0.2f);
			Press(pad, InputControlType.DPadRight);
			Assert.Equal("B", selector.GetComponentInChildren<Text>().text);
			Press(pad, InputControlType.LeftStickLeft);
			Assert.Equal(0, selector.value);
			Press(pad, InputControlType.Action1);
			// Stick left steps back from B to A, and Action1 submits that index 0.
			Assert.Equal(new[] { 0 }, submitted);
		}

		[Fact]
		public void OptionSelectorWrapsClampsAndStepsByClickPosition() {
			var selector = Selector(true);
			var changes = new List<int>();
			var submitted = new List<int>();
			selector.onValueChanged.AddListener(changes.Add);
			selector.onSubmitValue.AddListener(submitted.Add);
			Action<float> click = x => selector.OnPointerClick(new PointerEventData(EventSystem.current) { position = new Vector2(x, 0) });

			// From 0, a left click wraps to 2 and two right clicks give 0 and 1; the final 2 in
			// changes comes from setting value.
			click(-80);
			click(80);
			click(80);
			click(10);
			selector.OnSubmit(null);
			selector.value = 2;
			Assert.Equal(new[] { 2, 0, 1, 2 }, changes);
			// The middle click and the OnSubmit call together give a single submission, of 1.
			Assert.Equal(new[] { 1 }, submitted);
			Assert.Equal("C", selector.GetComponentInChildren<Text>().text);

			// Without canSubmit the middle steps by side.
			Set(selector, "canSubmit", false);
			click(10);
			click(-10);
			// With canSubmit off, a click right of centre steps 2 to 0 and one left of it steps 0
			// back to 2.
			Assert.Equal(new[] { 2, 0, 1, 2, 0, 2 }, changes);

			TextWriter error = Console.Error, log = new StringWriter();
			// Console.Error is swapped only around the bad assignment, so the "out of bounds"
			// message can be read.
			Console.SetError(log);
			selector.value = -3;
			Console.SetError(error);
			Assert.Contains("out of bounds", log.ToString());
			// -3 is clamped to 0 and the text follows with "A".
			Assert.Equal(0, selector.value);
			Assert.Equal("A", selector.GetComponentInChildren<Text>().text);

			// With no options, stepping forward keeps the first index.
			selector.ClearOptions();
			click(80);
			selector.OnSubmit(null);
			Assert.Equal(0, selector.value);
		}

		UIButtonPrompt Prompt(Transform root, bool alternate = false, KeyCode over = KeyCode.None, bool cycle = false) {
			var prompt = Make<UIButtonPrompt>("Prompt", root);
			// showAllCycle and showAllAttachedDevices both take cycle, so one flag turns on
			// cycling.
			return Set(prompt, "buttonImage", Make<Image>("Icon", prompt.transform), "keyText", Make<Text>("Key", prompt.transform), "xboxSprite", xbox, "psSprite", ps,
				"keyImage", key, "mouse0Image", mouse0, "mouse1Image", mouse1, "showAlternateKeyboard", alternate, "keyCodeOverride", over, "showAllCycle", cycle, "showAllAttachedDevices", cycle);
		}

		static Sprite Icon(UIButtonPrompt prompt) => prompt.GetComponentInChildren<Image>().sprite;

		static string Label(UIButtonPrompt prompt) => prompt.GetComponentInChildren<Text>().text;

		[Fact]
		public void ButtonPromptShowsTheKeyOrThePad() {
			Transform root = Root();
			UIButtonPrompt plain = Prompt(root), alternate = Prompt(root, true), right = Prompt(root, over: KeyCode.Mouse1),
				left = Prompt(root, true, KeyCode.Mouse0), enter = Prompt(root, true, KeyCode.Return), bare = Set(Prompt(root), "keyText", null);
			root.gameObject.SetActive(true);
			Engine.Step();
			// Even without a key label the prompt still shows the key sprite.
			Assert.Same(key, Icon(bare));
			// The alternate keyboard shows "Up" instead of "W", mouse overrides show no text, and
			// Return is labelled "Enter".
			Assert.Equal(new[] { "W", "Up", "", "", "Enter" }, new[] { Label(plain), Label(alternate), Label(right), Label(left), Label(enter) });
			Assert.Equal(new[] { key, key, mouse1, mouse0, key }, new[] { Icon(plain), Icon(alternate), Icon(right), Icon(left), Icon(enter) });

			InputManager.AttachDevice(new InputDevice("PlayStation 4 Controller"));
			Assert.Same(ps, Icon(plain));
			var pad = new InputDevice("Xbox One Controller");
			InputManager.AttachDevice(pad);
			// The pad attached last decides the icon: PlayStation first, then Xbox.
			Assert.Same(xbox, Icon(plain));

			// A key press shows the keys until that same pad is pressed again.
			Input.PressKey(KeyCode.R);
			Engine.Step();
			// After a key press and a read of the Ready action the keys show again, until that
			// same Xbox pad is pressed.
			GameInput.GetButtonActionDown(GameInput.ButtonAction.Ready);
			Assert.Same(key, Icon(plain));
			Press(pad, InputControlType.Action1);
			Assert.Same(xbox, Icon(plain));
		}

		[Fact]
		public void ButtonPromptCyclesDevicesInLocalMultiplayer() {
			Config.User.Server.LocalPlay = true;
			InputManager.AttachDevice(new InputDevice("PlayStation 4 Controller"));
			InputManager.AttachDevice(new InputDevice("Xbox One Controller"));
			Transform root = Root();
			var prompt = Prompt(root, cycle: true);
			root.gameObject.SetActive(true);
			Engine.Step();
			// Starts on the last attached pad; each 1.05 seconds covers one step, to the keys with
			// "W" and then to PlayStation.
			Assert.Same(xbox, Icon(prompt));
			Engine.Run(1.05f);
			Assert.Same(key, Icon(prompt));
			Assert.Equal("W", Label(prompt));
			Engine.Run(1.05f);
			Assert.Same(ps, Icon(prompt));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PlatformScalingEnlargesOnMobileOnly(bool mobile) {
			Transform root = Root();
			var rect = Make<RectTransform>("Panel", root);
			rect.sizeDelta = new Vector2(100, 50);
			rect.anchorMin = new Vector2(0.3f, 0.3f);
			rect.anchorMax = new Vector2(0.7f, 0.7f);
			var element = Make<LayoutElement>("Row", rect);
			element.minWidth = 10;
			element.preferredHeight = 20;
			var scaling = rect.gameObject.AddComponent<UIPlatformScaling>();
			Set(scaling, "rectScalar", new Vector2(1.25f, 2f), "layoutElementScalar", new Vector2(2f, 3f));
			Application.isMobilePlatform = mobile;
			try {
				root.gameObject.SetActive(true);
				Engine.Step();
			}
			finally {
				// Reset in finally; scaling has already run on activation, so the values read
				// afterwards keep it.
				Application.isMobilePlatform = false;
			}
			// f is 1 on mobile: size 100 x 50 becomes 125 x 100, anchors spread about their centre
			// from 0.3 to 0.25 and from 0.7 to 0.9, min width 10 becomes 20 and preferred height
			// 20 becomes 60.
			float f = mobile ? 1f : 0f;
			Near(100 + 25 * f, rect.sizeDelta.x);
			Near(50 + 50 * f, rect.sizeDelta.y);
			Near(0.3f - 0.05f * f, rect.anchorMin.x);
			Near(0.7f + 0.2f * f, rect.anchorMax.y);
			Near(10 + 10 * f, element.minWidth);
			Near(20 + 40 * f, element.preferredHeight);
		}

		[Fact]
		public void F4FadesTheCanvasOutAndIn() {
			Transform root = Root();
			var group = root.gameObject.AddComponent<CanvasGroup>();
			Set(root.gameObject.AddComponent<UICanvasDisable>(), "canvasGroup", group);
			root.gameObject.SetActive(true);
			Input.PressKey(KeyCode.F4);
			// 0.6 seconds are enough for each F4 press to finish fading to 0 and then back to 1.
			Engine.Run(0.6f);
			Assert.Equal(0f, group.alpha);
			Input.PressKey(KeyCode.F4);
			Engine.Run(0.6f);
			Assert.Equal(1f, group.alpha);
		}
	}
}
