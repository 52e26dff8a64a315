using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// A level file as XmlSerializer reads it. TileData holds one digit per tile (a
    /// LevelGeneration.Tile value), one line per row.
    /// </summary>
    public class LevelXML
    {
        public enum LevelType
        {
            Normal,
            Challenge
        }

        /// <summary>
        /// A trap placed by the level itself, spawned through a TrapInstantiator.
        /// </summary>
        public class Trap
        {
            public TrapDefines.TrapType TrapType;
            public Vector3 Position;
            public Vector3 EulerRotation;
        }

        public string LevelName;
        public string LevelAuthor;
        public LevelType Type;
        public bool Playable;
        public LevelGeneration.TileSet TileSet;
        public string TileData;
        public float ChallengeTimelimit;
        public List<TrapDefines.TrapType> ChallengeTraps = new List<TrapDefines.TrapType>();
        public List<Trap> Traps = new List<Trap>();
    }
}
