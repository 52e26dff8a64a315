// Stand-in for the portrait renderer (a character model drawn by its own camera into a texture):
// nothing is drawn; it keeps the texture it hands out and the look it was given, and logs them.
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// One portrait of CharacterPortraitManager's pool. Busy from StartRendering to StopRendering.
    /// </summary>
    public class CharacterPortrait : MonoBehaviour
    {
        public bool IsRendering { get; private set; }

        // The look applied last: colour indices and hat, as in CharacterCustomise.
        public int BodyColor { get; private set; }
        public int HatColor { get; private set; }
        public int HatType { get; private set; }

        /// <summary>
        /// Takes the portrait from the pool and returns the (blank) texture it renders into,
        /// named after its size.
        /// </summary>
        public Texture StartRendering(int width, int height)
        {
            IsRendering = true;
            Debug.Log("[CharacterPortrait] " + name + " renders at " + width + "x" + height);
            return new Texture { name = name + " " + width + "x" + height };
        }

        public void ApplyCustomisations(CharacterCustomise customise)
        {
            BodyColor = customise.BodyColor;
            HatColor = customise.HatColor;
            HatType = customise.HatType;
            Debug.Log("[CharacterPortrait] " + name + " dressed as " + customise.gameObject.name);
        }

        // Gives the portrait back to the pool.
        public void StopRendering()
        {
            IsRendering = false;
            Debug.Log("[CharacterPortrait] " + name + " released");
        }
    }
}
