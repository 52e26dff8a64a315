using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The menu colour palette, so buttons and shadows share one set of colours.
    /// </summary>
    public static class ColourPaletteStyle
    {
        public enum Style
        {
            AccentShadow,
            AccentShadowHighlight,
            ButtonHighlightColour
        }

        public static Color GetColour(Style style)
        {
            switch (style)
            {
                case Style.AccentShadowHighlight:
                    return new Color(0.95f, 0.55f, 0.1f, 1f);
                case Style.ButtonHighlightColour:
                    return new Color(1f, 0.85f, 0.3f, 1f);
                default:
                    return new Color(0.15f, 0.1f, 0.25f, 0.5f);
            }
        }
    }
}
