// Stand-in for the Unity engine: keyboard and mouse-button input, pressed by the host for one frame or held.
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public static class Input {
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
		static string typed = "";

		public static string inputString { get; private set; } = "";
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKey(KeyCode key) => down.Contains(key) || held.Contains(key);

		// Host side: seen by the scripts during the next frame only.
		public static void PressKey(KeyCode key) => pressed.Add(key);
		public static void TypeString(string text) => typed += text;

		// Host side: down from the next frame until released.
		public static void HoldKey(KeyCode key) {
			held.Add(key);
			pressed.Add(key);
		}

		public static void ReleaseKey(KeyCode key) => held.Remove(key);

		internal static void NextFrame() {
			(down, pressed) = (pressed, down);
			pressed.Clear();
			inputString = typed;
			typed = "";
		}

		internal static void Clear() {
			pressed.Clear();
			down.Clear();
			held.Clear();
			typed = inputString = "";
		}
	}
}
