using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Tag names used by the scene and the scripts.
    /// </summary>
    public static class Tags
    {
        public const string Player = "Player";
        public const string NPC = "NPC";
        public const string Trap = "Trap";
        public const string Projectile = "Projectile";
        public const string TrapInstantiators = "TrapInstantiators";

        private const string Limb = "Limb";
        private const string Hat = "Hat";

        // Players and NPCs both count as characters.
        public static bool IsCharacter(GameObject obj)
        {
            return obj.tag == Player || obj.tag == NPC;
        }

        public static bool IsNPC(GameObject obj)
        {
            return obj.tag == NPC;
        }

        // A limb cut off a character.
        public static bool IsLimb(GameObject obj)
        {
            return obj.tag == Limb;
        }

        public static bool IsHat(GameObject obj)
        {
            return obj.tag == Hat;
        }
    }
}
