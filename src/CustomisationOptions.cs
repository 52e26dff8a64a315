/*
 * Loads the accessory and skin colour tables from the Colours text asset the first time Values is
 * read, then serves colours by index. Each list keeps the order of its XML children, so a stored
 * index picks the same colour as long as the file's order is unchanged.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The colour tables from Resources/Colours: accessory colours (hats, clothes, a player's
    /// trap colour) and skin tones, each an index into its list.
    /// </summary>
    public class CustomisationOptions
    {
        private static CustomisationOptions values;

        private readonly List<Color> accessoryColours;
        private readonly List<Color> skinColours;

        public static CustomisationOptions Values
        {
            get { return values ?? (values = new CustomisationOptions()); }
        }

        private CustomisationOptions()
        {
            // A missing asset, or a missing Accessory or Skin element, throws here during the
            // first access to Values.
            XElement root = XDocument.Parse(Resources.Load<TextAsset>("Colours").text).Root;
            accessoryColours = ReadColours(root.Element("Accessory"));
            skinColours = ReadColours(root.Element("Skin"));
        }

        /// <summary>
        /// Each child holds a hex colour, e.g. &lt;Colour&gt;FF8000&lt;/Colour&gt;.
        /// </summary>
        private static List<Color> ReadColours(XElement list)
        {
            var colours = new List<Color>();
            foreach (XElement e in list.Elements())
            {
                int rgb = int.Parse(e.Value, NumberStyles.HexNumber);
                // Red, green and blue are the high, middle and low bytes: FF8000 gives 255/255,
                // 128/255 and 0/255, at full alpha.
                colours.Add(new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f));
            }
            return colours;
        }

        public Color GetAccessoryColour(int index)
        {
            // An index outside 0 to count − 1 throws; callers can bound it with
            // GetAccessoryColourCount.
            return accessoryColours[index];
        }

        public int GetAccessoryColourCount()
        {
            return accessoryColours.Count;
        }

        public Color GetSkinColour(int index)
        {
            return skinColours[index];
        }

        public int GetSkinColourCount()
        {
            return skinColours.Count;
        }
    }
}
