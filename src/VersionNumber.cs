/*
 * Holds the program's version as a single compile-time string constant.
 */
namespace com.lordelix.TIAD
{
    public static class VersionNumber
    {
        public const string Current = "1.0.0";
    }
}
