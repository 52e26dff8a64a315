using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The hat table from Resources/Hats: the normal hats first, then the hats earned through
    /// achievements. Meshes load from Resources/Hats by the hat's name.
    /// </summary>
    public class HatDefines
    {
        public class HatData
        {
            public Mesh hatMesh;
            /// <summary>
            /// The hat has a second, detail-coloured material.
            /// </summary>
            public bool hasDetailTexture;
        }

        private static HatDefines defines;

        private readonly List<HatData> hats = new List<HatData>();
        private readonly int normalHatCount;

        public static HatDefines GetDefines()
        {
            return defines ?? (defines = new HatDefines());
        }

        private HatDefines()
        {
            XElement root = XDocument.Parse(Resources.Load<TextAsset>("Hats").text).Root;
            AddHats(root.Element("Normal"));
            normalHatCount = hats.Count;
            AddHats(root.Element("Achievement"));
        }

        private void AddHats(XElement list)
        {
            foreach (XElement e in list.Elements())
            {
                string name = (string)e.Attribute("Name");
                hats.Add(new HatData { hatMesh = Resources.Load<Mesh>("Hats/" + name), hasDetailTexture = (bool)e.Attribute("Detail") });
            }
        }

        public HatData GetHat(int index)
        {
            return index >= 0 && index < hats.Count ? hats[index] : null;
        }

        /// <summary>
        /// Hats anyone may wear, used for random picks.
        /// </summary>
        public int GetHatCount()
        {
            return normalHatCount;
        }

        public int GetHatCountWithAchievementHats()
        {
            return hats.Count;
        }
    }
}
