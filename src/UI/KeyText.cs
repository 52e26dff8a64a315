using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Short labels for keys, printed on the key sprite of a button prompt.
    /// </summary>
    public static class KeyText
    {
        public static string GetKeyText(KeyCode code)
        {
            switch (code)
            {
                case KeyCode.None:
                    return string.Empty;
                case KeyCode.Return:
                    return "Enter";
                case KeyCode.Escape:
                    return "Esc";
                case KeyCode.Backspace:
                    return "Back";
            }

            // Digits are named Alpha1, Keypad1 and so on; arrows UpArrow; modifiers LeftShift.
            string name = code.ToString();
            if (name.StartsWith("Alpha"))
            {
                return name.Substring(5);
            }
            if (name.StartsWith("Keypad"))
            {
                return "Num " + name.Substring(6);
            }
            if (name.EndsWith("Arrow"))
            {
                return name.Substring(0, name.Length - 5);
            }
            if (name.StartsWith("Left"))
            {
                return "L " + name.Substring(4);
            }
            if (name.StartsWith("Right"))
            {
                return "R " + name.Substring(5);
            }
            return name;
        }
    }
}
