using System.Collections.Generic;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// What the editor knows about the loaded level, set each time a level file is loaded.
    /// </summary>
    public static class EditorMetaData
    {
        public static float ChallengeTimer { get; set; }
        public static LevelXML.LevelType CurrentLevelType { get; set; }
        public static List<TrapDefines.TrapType> PlayerTrapTypes { get; set; }
    }
}
