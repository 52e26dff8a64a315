using System;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Data of the help pages' videos.
    /// </summary>
    public class HelpPageData
    {
        /// <summary>
        /// A subtitle, shown while the video's sound is between StartTime and EndTime (seconds
        /// within one loop). Text is a localisation key.
        /// </summary>
        [Serializable]
        public class VideoTitle
        {
            public float StartTime;
            public float EndTime;
            public string Text;
        }
    }
}
