/*
 * Loads trap definitions lazily from the TrapDefines XML text asset on the first lookup, with one
 * TrapData per element of the root, keyed by its Type attribute. Each element's attributes fill
 * the fields of a TrapData built at runtime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The trap types and their definitions from Resources/TrapDefines.
    /// </summary>
    public static class TrapDefines
    {
        /// <summary>
        /// Values index statistics and placement rules, so add new types at the end.
        /// </summary>
        public enum TrapType
        {
            Coin,
            Bomb,
            Mine,
            Hammer,
            Pit,
            Lava,
            TimedPit,
            TimedSpikes,
            SecretPlatform,
            Shield,
            Slow,
            Speed,
            BouncePath
        }

        /// <summary>
        /// Types only levels place; players never get them.
        /// </summary>
        public static readonly List<TrapType> NonUserTraps = new List<TrapType> { TrapType.Coin };

        private static Dictionary<TrapType, TrapData> traps;

        public static TrapData GetTrapData(TrapType type)
        {
            if (traps == null)
            {
                LoadDefines();
            }
            // Throws KeyNotFoundException for a type that has no element in the XML.
            return traps[type];
        }

        private static void LoadDefines()
        {
            traps = new Dictionary<TrapType, TrapData>();
            foreach (XElement e in XDocument.Parse(Resources.Load<TextAsset>("TrapDefines").text).Root.Elements())
            {
                var data = ScriptableObject.CreateInstance<TrapData>();
                // Enum.Parse throws on a name that does not match a TrapType.
                data.type = Enum.Parse<TrapType>((string)e.Attribute("Type"));
                data.name = data.type.ToString();
                data.TrapName = (string)e.Attribute("Name");
                // The invariant culture reads "0.5" the same way whatever the machine's locale is.
                data.YPos = float.Parse((string)e.Attribute("YPos"), CultureInfo.InvariantCulture);
                // The explicit bool conversion throws if the Hidden attribute is missing or is not
                // true or false.
                data.Hidden = (bool)e.Attribute("Hidden");
                data.TrapPlacement = Enum.Parse<TrapData.PlacementType>((string)e.Attribute("Placement"));
                data.PrefabName = (string)e.Attribute("Prefab");
                // A second element with the same Type makes Add throw.
                traps.Add(data.type, data);
            }
        }
    }
}
