using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The challenge configuration: groups of levels, each level unlocked by a number of stars.
    /// </summary>
    public class ChallengeLevelsXML
    {
        public class Group
        {
            /// <summary>
            /// Localisation key of the group's name.
            /// </summary>
            [XmlAttribute]
            public string Label;

            [XmlElement("Level")]
            public List<Level> Levels = new List<Level>();
        }

        public class Level
        {
            /// <summary>
            /// Shown name, and the key of the level's saved progress.
            /// </summary>
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public string File { get; set; }

            /// <summary>
            /// Stars needed to unlock; 0 or less never locks, -1 marks a workshop level.
            /// </summary>
            [XmlAttribute]
            public int StarRequirement { get; set; }

            [XmlIgnore]
            public bool WorkshopLevel { get; set; }
        }

        [XmlElement("Group")]
        public List<Group> Groups = new List<Group>();
    }
}
