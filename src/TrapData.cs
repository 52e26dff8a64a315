using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// One trap type's definition, built by TrapDefines from Resources/TrapDefines. The prefab,
    /// icon and placement sound are looked up by the prefab's name each time they are read, so
    /// assets registered later are found.
    /// </summary>
    public class TrapData : ScriptableObject
    {
        public enum PlacementType
        {
            Floor,
            Walls
        }

        public TrapDefines.TrapType type;
        /// <summary>
        /// Localisation key of the trap's name.
        /// </summary>
        public string TrapName;
        /// <summary>
        /// Height the trap snaps to when spawned.
        /// </summary>
        public float YPos;
        /// <summary>
        /// Hidden traps are not shown to the other players.
        /// </summary>
        public bool Hidden;
        public PlacementType TrapPlacement;
        public string PrefabName;

        public GameObject Prefab
        {
            get { return Resources.Load<GameObject>(PrefabName); }
        }

        public Sprite Icon
        {
            get { return Resources.Load<Sprite>("Images/Traps/" + PrefabName); }
        }

        public AudioClip PlacementSound
        {
            get { return Resources.Load<AudioClip>("Sounds/Traps/" + PrefabName); }
        }
    }
}
