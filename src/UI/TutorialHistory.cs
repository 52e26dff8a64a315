namespace com.lordelix.TIAD
{
    /// <summary>
    /// Saved tutorial views (Tutorials.xml): how often each tutorial was seen, indexed by
    /// TutorialSystem.TutorialEnum.
    /// </summary>
    public class TutorialHistory
    {
        public int[] ViewedTutorials = new int[System.Enum.GetNames(typeof(UI.TutorialSystem.TutorialEnum)).Length];
    }
}
