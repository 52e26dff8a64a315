/*
 * Holds the game's settings as static objects that ConfigLoader deserialises from XML the first
 * time they are read. Game and ChallengeLevels are read from Resources once and then cached. User
 * is reloaded whenever it is null or Application.persistentDataPath differs from the path recorded
 * at the last load. The nested classes are XmlSerializer shapes whose fields map to elements or
 * attributes, and ChallengeProgress also scores saved results against the shipped challenge
 * groups.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Settings. Game and ChallengeLevels ship under Resources/Config; User is loaded by
    /// ConfigLoader the first time it is read (again when persistentDataPath changes).
    /// </summary>
    public static class Config
    {
        public class GameSettings
        {
            /// <summary>
            /// XmlSerializer constructs these objects, so their initialisers run; an element
            /// missing from the XML leaves a fresh default object rather than null.
            /// </summary>
            public LevelSettings Level = new LevelSettings();
            public ScoreLimitSettings ScoreLimits = new ScoreLimitSettings();
        }

        public class LevelSettings
        {
            /// <summary>
            /// A level file to play every round; empty picks from the active levels.
            /// </summary>
            [XmlAttribute]
            public string LevelName = string.Empty;
        }

        public class ScoreLimitSettings
        {
            /// <summary>
            /// A missing attribute reads as 0. GameController compares against these with &gt;=, so
            /// with a RoundLimit of 5 the match ends after the fifth round's replay.
            /// </summary>
            [XmlAttribute] public int TargetScore;
            [XmlAttribute] public int RoundLimit;
            [XmlAttribute] public int MaximumFails;
            /// <summary>
            /// Bonus points (coins and awards) that earn one extra trap.
            /// </summary>
            [XmlAttribute] public int BonusPointsForTrap;
        }

        public class UserSettings
        {
            public UserGameSettings Game = new UserGameSettings();
            public KeySettings Keys = new KeySettings();
            public LocalPlayerSettings LocalPlayers = new LocalPlayerSettings();
            public MiscSettings Misc = new MiscSettings();
            public ServerSettings Server = new ServerSettings();
            public SpecialFlagSettings SpecialFlags = new SpecialFlagSettings();
            public ChallengeProgress ChallengeLevels = new ChallengeProgress();
        }

        public class UserGameSettings
        {
            /// <summary>
            /// Level files in the rotation.
            /// </summary>
            [XmlArrayItem("Level")]
            public List<string> ActiveLevels = new List<string>();
        }

        public class KeySettings
        {
            /// <summary>
            /// Each key is written as its KeyCode name. A missing attribute reads as KeyCode.None,
            /// which GameInput treats as no key bound.
            /// </summary>
            [XmlAttribute] public KeyCode ForwardKey;
            [XmlAttribute] public KeyCode ForwardKeyAlt;
            [XmlAttribute] public KeyCode BackwardKey;
            [XmlAttribute] public KeyCode BackwardKeyAlt;
            [XmlAttribute] public KeyCode LeftKey;
            [XmlAttribute] public KeyCode LeftKeyAlt;
            [XmlAttribute] public KeyCode RightKey;
            [XmlAttribute] public KeyCode RightKeyAlt;
            [XmlAttribute] public KeyCode CancelTrap;
            [XmlAttribute] public KeyCode CancelTrapAlt;
            [XmlAttribute] public KeyCode PlaceTrap;
            [XmlAttribute] public KeyCode PlaceTrapAlt;
            [XmlAttribute] public KeyCode ReadyUp;
            [XmlAttribute] public KeyCode ShowCustomise;
        }

        public class LocalPlayerSettings
        {
            /// <summary>
            /// With XmlElement, the Player elements sit directly under LocalPlayers with no
            /// wrapping element.
            /// </summary>
            [XmlElement("Player")]
            public List<LocalPlayerProfile> Players = new List<LocalPlayerProfile>();
        }

        public class LocalPlayerProfile
        {
            [XmlAttribute]
            public string PlayerName;
        }

        public class MiscSettings
        {
            [XmlAttribute] public bool TutorialsEnabled;
        }

        public class ServerSettings
        {
            [XmlAttribute] public bool LocalPlay;
        }

        public class SpecialFlagSettings
        {
            [XmlAttribute] public bool hasSeenCrownAward;
            [XmlAttribute] public bool hasSeenTrophyAward;
        }

        /// <summary>
        /// Saved results of challenge levels, by level name.
        /// </summary>
        public class ChallengeProgress
        {
            /// <summary>
            /// Find returns the first entry with a given name, so a later duplicate is never read.
            /// </summary>
            [XmlElement("Level")]
            public List<LevelCompletionData> Levels = new List<LevelCompletionData>();

            public LevelCompletionData GetLevelCompletionData(string levelName)
            {
                // Returns null when no entry has this name; GetTotalCollectedStarCount checks for
                // this.
                return Levels.Find(l => l.Name == levelName);
            }

            /// <summary>
            /// Three stars per level of the challenge groups: finished, all coins, within the time.
            /// Workshop levels and names no longer in the groups don't count.
            /// </summary>
            public int GetTotalCollectedStarCount()
            {
                int stars = 0;
                // ChallengeLevels here is Config's static group list, not the user's progress, so
                // the loop follows the shipped groups and looks each name up in the saved entries.
                foreach (var group in ChallengeLevels.Groups)
                {
                    foreach (var challengeLevel in group.Levels)
                    {
                        var level = GetLevelCompletionData(challengeLevel.Name);
                        if (level != null)
                        {
                            // Each flag adds one: a level finished with all coins but over the
                            // time limit gives 1 + 1 + 0 = 2.
                            stars += (level.Completed ? 1 : 0) + (level.CoinsChallenge ? 1 : 0) + (level.TimeChallenge ? 1 : 0);
                        }
                    }
                }
                return stars;
            }
        }

        public class LevelCompletionData
        {
            [XmlAttribute] public string Name;
            [XmlAttribute] public bool Completed;
            [XmlAttribute] public bool CoinsChallenge;
            [XmlAttribute] public bool TimeChallenge;
            [XmlAttribute] public float BestTime;
        }

        private static GameSettings game;
        private static ChallengeLevelsXML challengeLevels;
        /// <summary>
        /// These are internal so that ConfigLoader.LoadUserSettings can replace them; userPath is
        /// the persistentDataPath the current user object came from.
        /// </summary>
        internal static UserSettings user;
        internal static string userPath;

        public static GameSettings Game
        {
            // The null-coalescing assignment loads only on the first read. A missing resource or
            // bad XML throws on whichever access comes first.
            get { return game ?? (game = ConfigLoader.ReadResource<GameSettings>("Config/GameSettings")); }
        }

        public static ChallengeLevelsXML ChallengeLevels
        {
            get { return challengeLevels ?? (challengeLevels = ConfigLoader.ReadResource<ChallengeLevelsXML>("Config/ChallengeLevels")); }
        }

        public static UserSettings User
        {
            get
            {
                // A reload replaces the object, so edits not yet saved with
                // ConfigLoader.SaveUserSettings are lost to later readers.
                if (user == null || userPath != Application.persistentDataPath)
                {
                    ConfigLoader.LoadUserSettings();
                }
                return user;
            }
        }
    }
}
