using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// English texts from Resources/Localisation, one "key=text" per line. An unknown key gives
    /// the key itself, so a missing text shows where it is missing.
    /// </summary>
    public static class LocalisationManager
    {
        private static Dictionary<string, string> strings;

        public static string GetLocalisedString(string key)
        {
            if (strings == null)
            {
                strings = new Dictionary<string, string>();
                foreach (string line in Resources.Load<TextAsset>("Localisation").text.Split('\n'))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                    {
                        strings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                    }
                }
            }

            string text;
            return key != null && strings.TryGetValue(key, out text) ? text : key;
        }
    }
}
